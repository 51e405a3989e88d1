// Stand-in, not part of the product: a simulated Vigilohm IM400 and the host settings around it.
// It answers the plug-in's requests from its register map, settings and identification objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MELSALIO.DataAcquisition.Udf.Plugins;

namespace MELSALIO.DataAcquisition.HostStandIn
{
    public class SimulatedIM400
    {
        public Dictionary<int, short> Registers { get; } = new Dictionary<int, short>();
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public SortedDictionary<byte, string> Identification { get; } = new SortedDictionary<byte, string>();
        public Dictionary<int, ulong> Cookies { get; } = new Dictionary<int, ulong>();
        private int _pings;

        /// <summary>
        /// Reads a device file: "address = value, value ..." (holding registers from that address),
        /// "id objectId = text" (identification object) or "name = text" (host setting); '#' starts a comment line.
        /// </summary>
        public static SimulatedIM400 Load(string path)
        {
            var device = new SimulatedIM400();
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                int equals = line.IndexOf('=');
                string name = line.Substring(0, equals).Trim();
                string value = line.Substring(equals + 1).Trim();
                if (char.IsDigit(name[0]))
                {
                    int address = ParseNumber(name);
                    foreach (var item in value.Split(','))
                    {
                        device.Registers[address++] = unchecked((short)ParseNumber(item.Trim()));
                    }
                }
                else if (name.StartsWith("id ", StringComparison.Ordinal))
                {
                    device.Identification[(byte)ParseNumber(name.Substring(3).Trim())] = value;
                }
                else
                {
                    device.Settings[name] = value;
                }
            }
            return device;
        }

        public string Setting(string name)
        {
            string value;
            return Settings.TryGetValue(name, out value) ? value : string.Empty;
        }

        public ResultToPlugin Answer(RequestFromPlugin request)
        {
            var read = request as RequestFromPluginModbusRead;
            if (read != null)
            {
                var values = new List<short>();
                foreach (var block in read.Blocks)
                {
                    for (int i = 0; i < block.NumberOfRegisters; i++)
                    {
                        short value;
                        Registers.TryGetValue(block.StartAddress + i, out value);
                        values.Add(value);
                    }
                }
                return new ResultToPluginRegisters(CompletionStatus.Okay, values.ToArray());
            }
            var write = request as RequestFromPluginModbusWrite;
            if (write != null)
            {
                for (int i = 0; i < write.Values.Length; i++)
                {
                    Registers[write.Address + i] = write.Values[i];
                }
                return new ResultToPluginJustStatus(CompletionStatus.Okay);
            }
            var verbatim = request as RequestFromPluginModbusVerbatim;
            if (verbatim != null && verbatim.Bytes.Length == 4 && verbatim.Bytes[0] == 43 && verbatim.Bytes[1] == 14)
            {
                return new ResultToPluginBytes(CompletionStatus.Okay, ReadDeviceIdentification(verbatim.Bytes[2], verbatim.Bytes[3]));
            }
            var query = request as RequestFromPluginInfoQuery;
            if (query != null)
            {
                return new ResultToPluginStrings(CompletionStatus.Okay,
                    query.Queries.Select(q => Setting(q.Substring(q.IndexOf(' ') + 1))).ToArray());
            }
            var logInfo = request as RequestFromPluginLogInfo;
            if (logInfo != null)
            {
                return new ResultToPluginCookies(CompletionStatus.Okay,
                    logInfo.CookieIds.Where(Cookies.ContainsKey).ToDictionary(id => id, id => Cookies[id]));
            }
            if (request.TokenId == StatementExchangeUnit.SerializationClassTokenId.RequestFromPluginPingPayload)
            {
                return new ResultToPluginString(CompletionStatus.Okay, "[" + ++_pings + "]");
            }
            return new ResultToPluginJustStatus(CompletionStatus.NotSupportedRequest);
        }

        /// <summary>
        /// Keeps the cookie of the last log record of each cookie ID, as the host does.
        /// </summary>
        public void KeepCookies(ResultFromPlugin result)
        {
            var poll = result as ResultFromPluginLogPoll;
            foreach (var record in poll?.Records ?? new ResultFromPluginRecord[0])
            {
                Cookies[record.CookieId] = record.Cookie;
            }
        }

        private byte[] ReadDeviceIdentification(byte readDeviceIdCode, byte objectId)
        {
            // Code 4 gives only the object asked for, any other code every object from objectId
            // up. Modbus limits codes 1 to 3 to their category and answers an unknown object with
            // an exception, where this stub gives an empty list.
            var objects = Identification.Where(o => readDeviceIdCode == 4 ? o.Key == objectId : o.Key >= objectId).ToList();
            // More Follows is always 0, so every object goes in one response, unlike a Modbus
            // server, which splits a list too long for one PDU.
            var pdu = new List<byte> { 43, 14, readDeviceIdCode, 0x81, 0, 0, (byte)objects.Count };
            foreach (var o in objects)
            {
                byte[] text = Encoding.ASCII.GetBytes(o.Value);
                pdu.Add(o.Key);
                pdu.Add((byte)text.Length);
                pdu.AddRange(text);
            }
            return pdu.ToArray();
        }

        private static int ParseNumber(string text)
        {
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
