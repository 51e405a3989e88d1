/*
 * Describes a write of a run of bits to a Modbus register class starting at an address, and moves
 * it over a binary stream. Both public constructors build a fresh BitArray from the caller's bits
 * before passing it to the internal constructor, so later changes by the caller do not reach the
 * request. Serialize writes the register class as one byte, the start address, the bit count and
 * then the packed bit bytes. The reader constructor reads the same sequence back.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.Collections;
    using System.IO;
    using System.Linq;
    using System.Text;
    using static StatementExchangeUnit;

    public class RequestFromPluginModbusBinaryWrite : RequestFromPlugin
    {
        public ModbusPrimaryDataType RegisterClass { get; set; }

        public ushort StartAddress { get; set; }

        public BitArray Bits { get; private set; }

        public RequestFromPluginModbusBinaryWrite(ModbusPrimaryDataType registerClass, ushort startAddress, BitArray bits)
            : this(new BitArray(bits), registerClass, startAddress)
        {
        }

        public RequestFromPluginModbusBinaryWrite(ModbusPrimaryDataType registerClass, ushort startAddress, params bool[] bits)
            : this(new BitArray(bits), registerClass, startAddress)
        {
        }

        /// <summary>
        /// Stores the BitArray as given, without copying. Its parameter order, with bits first,
        /// keeps its signature apart from the public BitArray overload.
        /// </summary>
        internal RequestFromPluginModbusBinaryWrite(BitArray bits, ModbusPrimaryDataType registerClass, ushort startAddress)
            : base(SerializationClassTokenId.RequestFromPluginModbusBinaryWrite)
        {
            RegisterClass = registerClass;
            StartAddress = startAddress;
            Bits = bits;
        }

        internal RequestFromPluginModbusBinaryWrite(BinaryReader binaryReader)
        {
            // The register class travels as a single byte, matching the byte cast in Serialize.
            RegisterClass = (ModbusPrimaryDataType)binaryReader.ReadByte();
            StartAddress = binaryReader.ReadUInt16();
            var length = Read7BitEncodedInt(binaryReader);
            var bytes = binaryReader.ReadBytes(BitArrayExtension.BytesRequired(length));

            // A BitArray built from bytes holds eight bits per byte, so Length is set back to the
            // sent count to drop the padding bits. For example, if 2 bytes arrive for a count of
            // 10, the 16 bits are trimmed to 10.
            this.Bits = new BitArray(bytes);
            this.Bits.Length = length;
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);

            binaryWriter.Write((byte)RegisterClass);
            binaryWriter.Write(StartAddress);
            // The bit count goes before the bytes because the reader needs it to decide how many
            // bytes to take.
            Write7BitEncodedInt(binaryWriter, Bits.Length);

            var bytes = Bits.ToBytes(false).ToArray();
            binaryWriter.Write(bytes);
        }

        /// <summary>
        /// Prints the register class byte, the start address and the bit count, then the bits from
        /// the highest index down. For example, bits {true,false,false} with index 0 set print as
        /// 3:001.
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append("?wmb");
            diag.Append(' ');
            diag.Append((byte)RegisterClass);
            diag.Append(' ');
            diag.Append(StartAddress);

            var length = Bits.Length;

            diag.Append(string.Format(" {0}:", length));

            for (var i = 0; i < Bits.Length; i++)
            {
                diag.Append(Bits[length - i - 1] ? "1" : "0");

                // After the 256th digit it appends ... and stops if more bits remain, so exactly
                // 256 bits print in full.
                if (i >= 255 && i < length - 1)
                {
                    diag.Append("...");
                    break;
                }
            }

            diag.Append('}');

            return diag.ToString();
        }

        private static bool IsSupported(ModbusPrimaryDataType registerClass)
        {
            return registerClass == ModbusPrimaryDataType.Coil ||
                   registerClass == ModbusPrimaryDataType.DiscreteInput;
        }
    }
}
