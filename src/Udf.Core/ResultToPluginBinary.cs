/*
 * A result sent to a plugin carrying a run of bits. After the token and status, the wire layout is
 * the bit count through Write7BitEncodedInt followed by the packed bit bytes. The reader trims the
 * rebuilt BitArray back to the sent count.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.Collections;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class ResultToPluginBinary : ResultToPlugin
    {
        public BitArray Bits { get; private set; }

        /// <summary>
        /// Copies the caller's BitArray, so later changes to it do not alter this result.
        /// </summary>
        public ResultToPluginBinary(CompletionStatus status, BitArray bits)
            : this(new BitArray(bits), status)
        {
        }

        /// <summary>
        /// Stores the given BitArray without copying.
        /// </summary>
        internal ResultToPluginBinary(BitArray bits, CompletionStatus status)
            : base(StatementExchangeUnit.SerializationClassTokenId.ResultToPluginBinary, status)
        {
            Bits = bits;
        }

        internal ResultToPluginBinary(BinaryReader binaryReader)
            : base(binaryReader)
        {
            var length = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
            var bytes = binaryReader.ReadBytes(BitArrayExtension.BytesRequired(length));

            // A BitArray from bytes holds eight bits per byte, so setting Length to the sent count
            // drops the padding. For example, 16 bits from 2 bytes are trimmed to 10 when the
            // count is 10.
            this.Bits = new BitArray(bytes);
            this.Bits.Length = length;
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);

            // The count is written first because the reader needs it to decide how many bytes to
            // take.
            var length = Bits?.Length ?? 0;
            StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, length);

            var bytes = Bits.ToBytes(false).ToArray();
            binaryWriter.Write(bytes);
        }

        /// <summary>
        /// Produces text such as {=bry Okay 3:001}, with the bits printed from the highest index
        /// down. After 256 digits it appends ... and stops if more bits remain.
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append("=bry");
            diag.Append(' ');

            var length = Bits?.Length ?? 0;
            diag.Append(base.ToDiagnosticString());

            diag.Append(string.Format(" {0}:", length));

            for (var i = 0; i < length; i++)
            {
                diag.Append(Bits[length - i - 1] ? "1" : "0");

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
