/*
 * Wraps an opaque byte array sent by a plugin. It is written as a length through
 * Write7BitEncodedInt followed by the raw bytes, and read back the same way.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.IO;
    using System.Text;
    using static StatementExchangeUnit;

    internal class RequestFromPluginUnstructured : RequestFromPlugin
    {
        public byte[] Value { get; set; }

        public RequestFromPluginUnstructured(byte[] value)
            : base(SerializationClassTokenId.RequestFromPluginUnstructured)
        {

            // Null is replaced with an empty array, so a request built with null still serializes
            // as a zero length.
            Value = value ?? new byte[0];
        }

        internal RequestFromPluginUnstructured(BinaryReader binaryReader)
        {
            var length = Read7BitEncodedInt(binaryReader);
            // BinaryReader.ReadBytes returns fewer bytes than asked if the stream ends early, so
            // Value may be shorter than the sent length.
            this.Value = binaryReader.ReadBytes(length);
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);

            Write7BitEncodedInt(binaryWriter, Value.Length);
            binaryWriter.Write(Value);
        }

        /// <summary>
        /// Lists each byte as a decimal number after the tag. After the 256th byte it appends ...
        /// and stops if more bytes remain.
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append("?uns");

            var length = Value == null ? 0 : Value.Length;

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
