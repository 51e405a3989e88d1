/*
 * A plugin result carrying one double next to its completion status. Serialize appends the value
 * as an 8-byte double after the status, and the reader constructor reads it from the same
 * position.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.Globalization;
    using System.IO;
    using System.Text;

    public class ResultFromPluginDouble : ResultFromPlugin
    {
        public double Value { get; set; }

        public ResultFromPluginDouble(CompletionStatus status, double value)
            : base(SerializationClassTokenId.ResultFromPluginDouble, status)
        {
            Value = value;
        }

        /// <summary>
        /// Shortcut for a successful result: the status is Okay.
        /// </summary>
        public ResultFromPluginDouble(double value)
            : this(CompletionStatus.Okay, value)
        {
            Value = value;
        }

        internal ResultFromPluginDouble(BinaryReader binaryReader)
            : base(binaryReader)
        {
            Value = binaryReader.ReadDouble();
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);
            binaryWriter.Write(Value);
        }

        /// <summary>
        /// Produces text such as {12 =Dbl Okay 2.5}: the statement id, the tag, the status name,
        /// then the value. The value uses invariant culture, so the decimal separator is a dot
        /// whatever the thread culture.
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append(StatementId);
            diag.Append(' ');
            diag.Append("=Dbl");
            diag.Append(' ');
            diag.Append(base.ToDiagnosticString());
            diag.Append(' ');
            diag.Append(Value.ToString(CultureInfo.InvariantCulture));
            diag.Append('}');

            return diag.ToString();
        }
    }
}
