/*
 * A result sent to a plugin carrying opaque bytes, with the same wire layout as the byte-array
 * result. After the token and status come a length through Write7BitEncodedInt and then the bytes.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.IO;
    using System.Text;

    internal class ResultToPluginUnstructured : ResultToPlugin
    {
        public byte[] Value { get; set; }

        public ResultToPluginUnstructured(CompletionStatus status, byte[] value)
            : base(StatementExchangeUnit.SerializationClassTokenId.ResultToPluginUnstructured, status)
        {
            Value = value;
        }

        internal ResultToPluginUnstructured(BinaryReader binaryReader)
            : base(binaryReader)
        {
            var length = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
            // ReadBytes returns fewer bytes than asked if the stream ends early, so Value can be
            // shorter than the sent length.
            Value = binaryReader.ReadBytes(length);
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);

            // Null is written as length 0 with no bytes, and reads back as an empty array.
            var length = Value == null ? 0 : Value.Length;

            StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, length);
            if (Value != null)
            {
                binaryWriter.Write(Value);
            }
        }

        /// <summary>
        /// Produces text such as {=uns Okay 7 8 9}. After the 256th byte it appends ... and stops
        /// if more bytes remain.
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append("=uns");
            diag.Append(' ');

            var length = Value == null ? 0 : Value.Length;
            diag.Append(base.ToDiagnosticString());

            for (var i = 0; i < length; i++)
            {
                diag.Append(' ');
                diag.Append(Value[i]);
                if (i >= 255 && i < length - 1)
                {
                    diag.Append("...");
                    break;
                }
            }

            diag.Append('}');

            return diag.ToString();
        }
    }
}
