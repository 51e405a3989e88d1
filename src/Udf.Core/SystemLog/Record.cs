/*
 * Carries one system-log message with its timestamp, severity and device id; it writes these to a
 * BinaryWriter after the base class's own fields, or renders them as a compact diagnostic string.
 */
using System;
using System.IO;
using System.Text;

namespace MELSALIO.DataAcquisition.Udf.Plugins.SystemLog
{
    /// <summary>
    /// A record message for the proprietary log.
    /// </summary>
    public class Record : StatementExchangeUnit
    {
        #region -- Auto-implemented Public Properties --

        public string Message { get; private set; }

        public DateTime Timestamp { get; set; }

        public Severity Severity { get; private set; }

        public int DeviceId { get; private set; }

        #endregion

        public Record(Severity severity, string message, int deviceId)
            : base(
                  SerializationClassTokenId.SystemLogRecord,
                  0)
        {
            Message = message;
            Timestamp = DateTime.UtcNow;
            Severity = severity;
            DeviceId = deviceId;
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);
            // A null Message is written as an empty string so the field is always present, which
            // means a reader cannot tell null from empty.
            binaryWriter.Write(Message == null ? string.Empty : Message);
            // The timestamp goes out as a double of Unix seconds, kept to milliseconds, e.g. 1.5
            // seconds after the epoch writes 1.5.
            double unixTime = Utilities.DateTimeToUnixTime(Timestamp);
            binaryWriter.Write(unixTime);
            // Severity is narrowed to one byte, and all its values, 0 through 5, fit.
            binaryWriter.Write((byte)Severity);
            binaryWriter.Write(DeviceId);
        }

        public override string ToDiagnosticString()
        {
            var builder = new StringBuilder();

            builder.Append("{~SLR '");
            builder.Append(Message);
            builder.Append("' ");
            builder.Append(Timestamp.ToString(System.Globalization.CultureInfo.InvariantCulture));
            builder.Append(' ');
            builder.Append(Severity);
            builder.Append(' ');
            builder.Append(DeviceId);
            builder.Append('}');

            return builder.ToString();
        }
    }
}
