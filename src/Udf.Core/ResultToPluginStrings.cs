/*
 * A result sent to a plugin carrying an array of strings. After the token and status it writes a
 * ushort count and each string in BinaryWriter's length-prefixed format, and the reader reads them
 * back in the same order.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.IO;
    using System.Text;

    public class ResultToPluginStrings : ResultToPlugin
    {
        public string[] Value { get; set; }

        public ResultToPluginStrings(CompletionStatus status, string[] value)
            : base(StatementExchangeUnit.SerializationClassTokenId.ResultToPluginStrings, status)
        {

            // Null becomes an empty array, so Serialize and the diagnostic text can read
            // Value.Length for a result built here.
            Value = value == null ? new string[0] : value;
        }

        internal ResultToPluginStrings(BinaryReader binaryReader)
            : base(binaryReader)
        {
            var count = binaryReader.ReadUInt16();
            this.Value = new string[count];

            for (var i = 0; i < count; i++)
            {
                Value[i] = binaryReader.ReadString();
            }

        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);

            // The count is a ushort, so at most 65535 strings round-trip. Null elements are
            // written as empty strings and read back as "".
            binaryWriter.Write((ushort)Value.Length);

            for (var i = 0; i < Value.Length; i++)
            {
                binaryWriter.Write(Value[i] == null ? string.Empty : this.Value[i]);
            }
        }

        /// <summary>
        /// Produces text such as {=srs Okay ["a" null "b"]}. Each string is quoted, null is shown
        /// unquoted, and a string over 256 characters is cut to its first 256 followed by ....
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append("=srs");
            diag.Append(' ');
            diag.Append(base.ToDiagnosticString());
            diag.Append(' ');
            diag.Append('[');

            for (var i = 0; i < Value.Length; i++)
            {
                if (Value[i] == null)
                {
                    diag.Append("null");
                }
                else
                {
                    diag.Append('"');
                    if (Value[i].Length <= 256)
                    {
                        diag.Append(Value[i]);
                    }
                    else
                    {
                        diag.Append(Value[i].Substring(0, 256));
                        diag.Append("...");
                    }

                    diag.Append('"');
                }

                if (i < Value.Length - 1)
                {
                    diag.Append(' ');
                }
            }

            diag.Append(']');
            diag.Append('}');

            return diag.ToString();
        }
    }
}
