namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Base for every unit on the plugin connection. The header is a ushort token, then a short
    /// statement id, then the subclass fields.
    /// </summary>
    public abstract class StatementExchangeUnit
    {
        /// <summary>
        /// These numbers are the wire tokens. Renumbering one makes peers using the existing
        /// numbers decode a different class.
        /// </summary>
        public enum SerializationClassTokenId : ushort
        {
            RequestToPluginReadValue = 1,
            RequestToPluginReadTime = 2,
            RequestToPluginReadLabel = 3,
            RequestToPluginSynchronizeClock = 4,
            RequestToPluginWriteValue = 5,
            RequestToPluginWriteString = 6,
            RequestToPluginInitializeLog = 7,
            RequestToPluginGetNumberOfRecords = 8,
            RequestToPluginPollLog = 9,
            RequestToPluginUnstructured = 10,
            RequestToPluginConfigurationChanged = 11,
            RequestToPluginPing = 12,
            RequestToPluginDeviceIdentification = 13,

            RequestSetFromPlugin = 20,
            RequestFromPluginModbusRead = 21,
            RequestFromPluginPingPayload = 22,
            RequestFromPluginModbusVerbatim = 23,
            RequestFromPluginModbusFileRead = 24,
            RequestFromPluginInfoQuery = 25,
            RequestFromPluginModbusWrite = 26,
            RequestFromPluginLogInfo = 27,
            RequestFromPluginUnstructured = 28,
            RequestFromPluginNativeRead = 29,
            RequestFromPluginModbusBinaryRead = 30,
            RequestFromPluginModbusBinaryWrite = 31,

            ResultSetToPlugin = 40,
            ResultToPluginJustStatus = 41,
            ResultToPluginRegisters = 42,
            ResultToPluginBytes = 43,
            ResultToPluginString = 44,
            ResultToPluginStrings = 45,
            ResultToPluginCookies = 46,
            ResultToPluginUnstructured = 47,
            ResultToPluginNativeValues = 48,
            ResultToPluginBinary = 49,

            ResultFromPluginJustStatus = 60,
            ResultFromPluginDouble = 61,
            ResultBooleanId = 62,
            ResultStringId = 63,
            ResultTimestampId = 64,
            ResultBytesId = 65,
            ResultUnstructuredId = 66,
            ResultLogPollId = 67,

            LogRecordVoid = 80,
            LogRecordDataSamples = 81,
            LogRecordEvent = 82,
            LogRecordWaveform = 83,

            SystemLogRecord = 100
        }

        public SerializationClassTokenId TokenId { get; set; }

        public short StatementId { get; set; }

        protected StatementExchangeUnit(SerializationClassTokenId tokenId, short statementId)
        {
            TokenId = tokenId;
            StatementId = statementId;
        }

        protected StatementExchangeUnit(BinaryReader binaryReader)
        {
            // The token is not read here. Deserialize reads it to choose the class and assigns
            // TokenId afterwards.
            StatementId = binaryReader.ReadInt16();
        }

        public virtual void Serialize(BinaryWriter binaryWriter)
        {
            binaryWriter.Write((ushort)TokenId);
            binaryWriter.Write(StatementId);
        }

        public static StatementExchangeUnit Deserialize(BinaryReader binaryReader)
        {
            StatementExchangeUnit result = null;
            var tokenId = (SerializationClassTokenId)binaryReader.ReadUInt16();

            // Tokens with no case here, such as the ResultToPlugin ones read by
            // ResultToPlugin.Deserialize, give null.
            switch (tokenId)
            {
                case SerializationClassTokenId.RequestToPluginReadValue: result = new RequestToPluginReadValue(binaryReader); break;
                case SerializationClassTokenId.RequestToPluginReadTime: result = new RequestToPluginReadTime(binaryReader); break;
                case SerializationClassTokenId.RequestToPluginReadLabel: result = new RequestToPluginReadLabel(binaryReader); break;
                case SerializationClassTokenId.RequestToPluginSynchronizeClock: result = new RequestToPluginSynchronizeClock(binaryReader); break;
                case SerializationClassTokenId.RequestToPluginWriteValue: result = new RequestToPluginWriteValue(binaryReader); break;
                case SerializationClassTokenId.RequestToPluginWriteString: result = new RequestToPluginWriteString(binaryReader); break;
                case SerializationClassTokenId.RequestToPluginInitializeLog: result = new RequestToPluginInitializeLog(binaryReader); break;
                case SerializationClassTokenId.RequestToPluginGetNumberOfRecords: result = new RequestToPluginGetNumberOfRecords(binaryReader); break;
                case SerializationClassTokenId.RequestToPluginPollLog: result = new RequestToPluginPollLog(binaryReader); break;
                case SerializationClassTokenId.RequestToPluginUnstructured: result = new RequestToPluginUnstructured(binaryReader); break;
                case SerializationClassTokenId.RequestToPluginConfigurationChanged: result = new RequestToPluginConfigurationChanged(binaryReader); break;
                case SerializationClassTokenId.RequestToPluginPing: result = new RequestToPluginPing(binaryReader); break;
                case SerializationClassTokenId.RequestToPluginDeviceIdentification: result = new RequestToPluginDeviceIdentification(binaryReader); break;
                case SerializationClassTokenId.RequestSetFromPlugin: result = new RequestSetFromPlugin(binaryReader); break;
                case SerializationClassTokenId.ResultSetToPlugin: result = new ResultSetToPlugin(binaryReader); break;
                case SerializationClassTokenId.ResultFromPluginJustStatus: result = new ResultFromPluginJustStatus(binaryReader); break;
                case SerializationClassTokenId.ResultFromPluginDouble: result = new ResultFromPluginDouble(binaryReader); break;
                case SerializationClassTokenId.ResultBooleanId: result = new ResultFromPluginBoolean(binaryReader); break;
                case SerializationClassTokenId.ResultStringId: result = new ResultFromPluginString(binaryReader); break;
                case SerializationClassTokenId.ResultTimestampId: result = new ResultFromPluginTimestamp(binaryReader); break;
                case SerializationClassTokenId.ResultBytesId: result = new ResultFromPluginBytes(binaryReader); break;
                case SerializationClassTokenId.ResultUnstructuredId: result = new ResultFromPluginUnstructured(binaryReader); break;
                case SerializationClassTokenId.ResultLogPollId: result = new ResultFromPluginLogPoll(binaryReader); break;
                case SerializationClassTokenId.SystemLogRecord:
                    // The record is read inline, in this wire order: statement id, message,
                    // unix-time double, severity byte, int32 device id.
                    var statementId = binaryReader.ReadInt16();
                    var message = binaryReader.ReadString();
                    var timestamp = Utilities.UnixTimeToDateTime(binaryReader.ReadDouble());
                    var severity = (SystemLog.Severity)binaryReader.ReadByte();
                    var deviceId = binaryReader.ReadInt32();
                    result = new SystemLog.Record(severity, message, deviceId) { StatementId = statementId, Timestamp = timestamp };
                    break;
            }

            if (result != null)
            {
                // Reading constructors do not set TokenId, so it is filled in here.
                result.TokenId = tokenId;
            }

            return result;
        }

        public abstract string ToDiagnosticString();

        /// <summary>
        /// Reads a base-128 integer: each byte gives 7 bits, lowest group first, and a set top bit
        /// means another byte follows. Example: 0xAC 0x02 gives 0x2C + (2 &lt;&lt; 7) = 300.
        /// </summary>
        public static int Read7BitEncodedInt(BinaryReader binaryReader)
        {
            var result = 0;
            var shift = 0;
            byte part;
            do
            {
                // At most five bytes are accepted (shifts 0 to 28). The fifth byte's upper bits
                // overflow the int, so the result can be negative.
                if (shift == 35)
                {
                    throw new FormatException("Bad 7-bit encoded integer.");
                }

                // Throws EndOfStreamException if the stream ends inside the number.
                part = binaryReader.ReadByte();
                result |= (part & 0x7F) << shift;
                shift += 7;
            }
            while ((part & 0x80) != 0);

            return result;
        }

        public static void Write7BitEncodedInt(BinaryWriter binaryWriter, int value)
        {
            // The value is treated as unsigned so negative values encode all 32 bits. Example: -1
            // becomes FF FF FF FF 0F and reads back as -1.
            var rest = (uint)value;
            while (rest >= 0x80)
            {
                // The byte cast keeps the low 8 bits, and OR 0x80 marks that more bytes follow.
                binaryWriter.Write((byte)(rest | 0x80));
                rest >>= 7;
            }

            binaryWriter.Write((byte)rest);
        }

        public static Timestamp ReadTimestamp(BinaryReader binaryReader)
        {
            // Wire order is a unix-time double, then an int32 quality, matching WriteTimestamp.
            var unixTime = binaryReader.ReadDouble();
            var quality = binaryReader.ReadInt32();
            return new Timestamp(unixTime, quality);
        }

        public static void WriteTimestamp(BinaryWriter binaryWriter, Timestamp timestamp)
        {
            binaryWriter.Write(Utilities.DateTimeToUnixTime(timestamp.Value));
            // A missing quality is written as 0.
            binaryWriter.Write(timestamp.Quality == null ? 0 : timestamp.Quality.Value);
        }

        public static void AppendDiagnosticsString(Timestamp timestamp, StringBuilder stringBuilder)
        {
            // Invariant culture keeps the text the same on every machine. Quality prints in hex,
            // with a missing value shown as 0.
            stringBuilder.Append(timestamp.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            stringBuilder.Append('/');
            stringBuilder.Append((timestamp.Quality == null ? 0 : timestamp.Quality.Value).ToString("X", CultureInfo.InvariantCulture));
        }
    }
}
