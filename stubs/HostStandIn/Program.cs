// Stand-in, not part of the product: a console host that starts a plug-in the way the
// data-acquisition host does and sends it one request per line of standard input.
using System;
using MELSALIO.DataAcquisition.Udf.Plugins;

namespace MELSALIO.DataAcquisition.HostStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono HostStandIn.exe <plug-in assembly> <device file> < requests");
                return 2;
            }
            var device = SimulatedIM400.Load(args[1]);
            using (var host = new HostExchange(args[0], device, Console.Out))
            {
                Console.WriteLine(host.StartAnswer);
                if (host.Transmitter == null)
                {
                    return 1;
                }
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    Console.WriteLine(line);
                    try
                    {
                        host.Request(Parse(line, device));
                    }
                    catch (FormatException ex)
                    {
                        Console.WriteLine("? " + ex.Message);
                    }
                }
                host.Stop();
            }
            return 0;
        }

        /// <summary>
        /// One request a line: "verb tag", or "verb number tag" for write, ping and config (config takes no tag).
        /// </summary>
        private static RequestToPlugin Parse(string line, SimulatedIM400 device)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string verb = words[0];
            string tag = words.Length > 1 ? words[1] : string.Empty;
            string[] numberAndTag = tag.Split(new[] { ' ' }, 2);
            double number = 0;
            if (verb == "write" || verb == "ping" || verb == "config")
            {
                number = double.Parse(numberAndTag[0], System.Globalization.CultureInfo.InvariantCulture);
                tag = numberAndTag.Length > 1 ? numberAndTag[1] : string.Empty;
            }
            switch (verb)
            {
                case "read": return new RequestToPluginReadValue(1, tag);
                case "time": return new RequestToPluginReadTime(1, tag);
                case "write": return new RequestToPluginWriteValue(1, tag, number, null, null);
                case "sync":
                    return new RequestToPluginSynchronizeClock(1, tag, device.Setting("TimesyncInfo.TimeZoneId"),
                        bool.Parse(device.Setting("TimesyncInfo.InLocalTime")), bool.Parse(device.Setting("TimesyncInfo.WithDst")),
                        bool.Parse(device.Setting("TimesyncInfo.DoNotExecute")), null, null);
                case "initlog": return new RequestToPluginInitializeLog(1, tag);
                case "poll": return new RequestToPluginPollLog(1, tag, 60, false);
                case "count": return new RequestToPluginGetNumberOfRecords(1, tag);
                case "ping": return new RequestToPluginPing(1, tag, number);
                case "ident": return new RequestToPluginDeviceIdentification(1, tag);
                case "config": return new RequestToPluginConfigurationChanged(1, (uint)number);
                default: throw new FormatException("Unknown request: " + line);
            }
        }
    }
}
