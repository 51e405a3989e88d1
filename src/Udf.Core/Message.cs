/*
 * Builds and parses the binary frames exchanged with the translator, and recognises the stop
 * frame. Serialize(Message) writes a 24-byte little-endian header through a BinaryWriter, then the
 * statements, and finally patches the total length into the first four bytes. Deserialize reads
 * the same fields back in the same order and lets each StatementExchangeUnit read itself from the
 * shared reader. IsStopMessage(byte[]) and GetDeviceId read fixed offsets of a raw frame without
 * parsing it. ToDiagnosticString renders a parsed frame as one line of text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public class Message
    {
        /// <summary>
        /// Bytes 8 to 19 of a stop frame: DeviceId 0 as four zero bytes, then SessionId -1 as eight
        /// 0xFF bytes, both little-endian as BinaryWriter writes them.
        /// </summary>
        private static readonly byte[] c_stopSignalBytesMarker = { 0x00, 0x00, 0x00, 0x00,
                                                                   0xFF, 0xFF, 0xFF, 0xFF,
                                                                   0xFF, 0xFF, 0xFF, 0xFF, };

        /// <summary>
        /// Written right after the length prefix, but the reader skips it without checking it.
        /// </summary>
        private const ushort c_frameMarker        = 0xDDBC;

        private const long   c_stopSignalSessionMarker = -1;
        private const int    _minExpectedPacketSize    = 24;

        public short       FrameworkVersion  { get; set; }
        public int         DeviceId          { get; set; }
        public long        SessionId         { get; set; }
        public short       ExchangeId        { get; set; }

        public StatementExchangeUnit[] Statements { get; set; }


        public Message(short frameworkVersion,
                       int deviceId,
                       long sessionId,
                       short exchangeId,
                       StatementExchangeUnit[] statements)
        {
            FrameworkVersion = frameworkVersion;
            DeviceId         = deviceId;
            SessionId        = sessionId;
            ExchangeId       = exchangeId;
            Statements       = statements;
        }

        /// <summary>
        /// Intended for unit tests.
        /// </summary>
        public static Message GetStopMessage(short frameworkVersion)
        {
            // DeviceId 0, SessionId -1 and ExchangeId 0 are the three fields
            // IsStopMessage(Message) tests; the version and the empty statement array play no part
            // in that test.
            return new Message(frameworkVersion,
                               0,
                               c_stopSignalSessionMarker,
                               0,
                               new StatementExchangeUnit[] { });
        }

        /// <summary>
        /// Intended for unit tests.
        /// </summary>
        internal static bool IsStopMessage(Message message)
        {
            return message.DeviceId   == 0 &&
                   message.SessionId  == c_stopSignalSessionMarker &&
                   message.ExchangeId == 0;
        }

        /// <summary>
        /// Intended to be faster have minimal overhead for each received message. Thus it does not validate that bytes really containt a stop message.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static bool IsStopMessage(byte[] value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            // Needs at least 20 bytes so the window at offset 8 fits; shorter input is reported as
            // not a stop frame.
            if (value.Length < c_stopSignalBytesMarker.Length + 8)
                return false;

            // Compares only bytes 8 to 19, so ExchangeId and everything after it are ignored.
            for (int i = 0; i < c_stopSignalBytesMarker.Length; i++)
            {
                if (value[i + 8] != c_stopSignalBytesMarker[i])
                    return false;
            }
            return true;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static int GetDeviceId(byte[] value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // DeviceId sits at offset 8, after the 4-byte length, 2-byte marker and 2-byte
            // version, and is assembled little-endian. There is no length check, so an array
            // shorter than 12 bytes throws IndexOutOfRangeException.
            return value[8] | (value[9] << 8) | (value[10] << 16) | (value[11] << 24);
        }

        private void Serialize(BinaryWriter binaryWriter)
        {
            // Placeholder for the total length, filled in by Serialize(Message). The header layout
            // is 4 length + 2 marker + 2 version + 4 device + 8 session + 2 exchange + 2 count =
            // 24 bytes.
            binaryWriter.Write(0);               // length
            binaryWriter.Write(c_frameMarker);
            binaryWriter.Write(FrameworkVersion);
            binaryWriter.Write(DeviceId);
            binaryWriter.Write(SessionId);
            binaryWriter.Write(ExchangeId);
            // The 16-bit count tells Deserialize exactly how many statements follow the header.
            binaryWriter.Write((ushort)Statements.Length);

            foreach (var statement in Statements)
            {
                statement.Serialize(binaryWriter);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static Message Deserialize(byte[] value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            Message result;
            MemoryStream memoryStream = null;
            try
            {
                memoryStream = new MemoryStream(value);
                using (var binaryReader = new BinaryReader(memoryStream))
                {
                    // Ownership of the stream passes to the reader here; the finally block
                    // disposes the stream only if the reader's constructor threw.
                    memoryStream = null;
                    result       = Deserialize(binaryReader);
                }
            }
            finally
            {
                // IMPORTANT: Do not close memoryStream until binaryReader has been closed, otherwise we receive no indication of end of message.
                memoryStream?.Dispose();
            }
            return result;
        }

        internal static byte[] Serialize(Message value)
        {
            byte[] result;
            MemoryStream memoryStream = null;
            try
            {
                memoryStream = new MemoryStream();
                using (var binaryWriter = new BinaryWriter(memoryStream))
                {
                    memoryStream = null;
                    value.Serialize(binaryWriter);
                    result = (binaryWriter.BaseStream as MemoryStream).ToArray();
                }
            }
            finally
            {
                // IMPORTANT: Do not close memoryStream until binaryWriter has been closed, otherwise we receive no indication of end of message.
                memoryStream?.Dispose();
            }
            // The prefix counts the whole frame, including its own four bytes, in little-endian
            // order. A frame with no statements is 24 bytes long, so bytes 0 to 3 become 24, 0, 0,
            // 0.
            var messageSizeInBytes = result.Length;
            result[0] = (byte)messageSizeInBytes;
            result[1] = (byte)(messageSizeInBytes >> 8);
            result[2] = (byte)(messageSizeInBytes >> 16);
            result[3] = (byte)(messageSizeInBytes >> 24);
            return result;
        }

        private static Message Deserialize(BinaryReader binaryReader)
        {
            // Length and marker are consumed without validation; the remaining reads rely on
            // Serialize(BinaryWriter)'s field order, and truncated input ends in
            // EndOfStreamException.
            binaryReader.ReadInt32();           // length
            binaryReader.ReadUInt16();          // frame marker
            var version      = binaryReader.ReadInt16();
            var deviceId     = binaryReader.ReadInt32();
            var sessionId    = binaryReader.ReadInt64();
            var exchangeId   = binaryReader.ReadInt16();
            var count        = binaryReader.ReadInt16();

            var statements = new StatementExchangeUnit[count];
            for (var i = 0; i < count; i++)
            {
                // Each statement reads itself from the shared reader and leaves it positioned at
                // the next statement.
                statements[i] = StatementExchangeUnit.Deserialize(binaryReader);
            }
            return new Message(version, deviceId, sessionId, exchangeId, statements);
        }

        public static string ToDiagnosticString(byte[] value)
        {
            // Parses the whole frame first, so malformed bytes throw instead of producing a
            // partial string.
            return Deserialize(value).ToDiagnosticString();
        }

        public string ToDiagnosticString()
        {
            // Uses invariant formatting. The stop message built with version 3 renders as "0 3 -1
            // 0 []".
            var builder = new StringBuilder(FormattableString.Invariant($"{DeviceId} {FrameworkVersion} {SessionId} {ExchangeId} ["));
            for (var i = 0; i < Statements.Length; i++)
            {
                // Null entries print as !NULL! instead of throwing. Statements are separated by
                // single spaces, with none after the last one.
                builder.Append(Statements[i] == null ? "!NULL!" : Statements[i].ToDiagnosticString());
                if (i < Statements.Length - 1)
                    builder.Append(' ');
            }
            builder.Append(']');
            return builder.ToString();
        }
    }
}
