/*
 * A result sent to a plugin carrying one string. After the token and status it is written in
 * BinaryWriter's length-prefixed string format and read back with ReadString.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.IO;
    using System.Text;

    public class ResultToPluginString : ResultToPlugin
    {
        public string Value { get; set; }

        public ResultToPluginString(CompletionStatus status, string value)
            : base(StatementExchangeUnit.SerializationClassTokenId.ResultToPluginString, status)
        {
            Value = value;
        }

        internal ResultToPluginString(BinaryReader binaryReader)
            : base(binaryReader)
        {
            Value = binaryReader.ReadString();
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);
            // Null is written as an empty string, so it reads back as "" rather than null.
            binaryWriter.Write(Value == null ? string.Empty : this.Value);
        }

        /// <summary>
        /// Produces text such as {=str Okay abc}. Null shows as the word null, and a string over
        /// 256 characters is cut to its first 256 followed by ....
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append("=str");
            diag.Append(' ');
            diag.Append(base.ToDiagnosticString());
            diag.Append(' ');

            if (Value == null)
            {
                diag.Append("null");
            }
            else
            {
                if (Value.Length <= 256)
                {
                    diag.Append(Value);
                }
                else
                {
                    diag.Append(Value.Substring(0, 256));
                    diag.Append("...");
                }
            }

            diag.Append('}');

            return diag.ToString();
        }
    }
}
