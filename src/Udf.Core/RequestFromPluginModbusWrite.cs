/*
 * Describes a write of 16-bit register values to a Modbus register class at a start address, and
 * moves it over a binary stream. After the base class's own fields, Serialize writes the class as
 * one byte, the address, a ushort count and each value as two bytes. The reader constructor reads
 * the same sequence back.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.IO;
    using System.Text;
    using static StatementExchangeUnit;

    public class RequestFromPluginModbusWrite : RequestFromPlugin
    {
        public ModbusPrimaryDataType RegisterClass { get; set; }

        public ushort Address { get; set; }

        public short[] Values { get; set; }

        public RequestFromPluginModbusWrite(ModbusPrimaryDataType registerClass, ushort startAddress, short[] values)
            : base(SerializationClassTokenId.RequestFromPluginModbusWrite)
        {
            RegisterClass = registerClass;
            Address = startAddress;
            Values = values;
        }

        internal RequestFromPluginModbusWrite(BinaryReader binaryReader)
        {
            RegisterClass = (ModbusPrimaryDataType)binaryReader.ReadByte();
            Address = binaryReader.ReadUInt16();
            // The count is a ushort on both sides, so Values must hold at most 65535 entries to
            // round-trip.
            var count = binaryReader.ReadUInt16();
            Values = new short[count];

            for (int i = 0; i < count; i++)
            {
                Values[i] = binaryReader.ReadInt16();
            }
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);

            binaryWriter.Write((byte)RegisterClass);
            binaryWriter.Write(Address);
            binaryWriter.Write((ushort)Values.Length);

            for (int i = 0; i < Values.Length; i++)
            {
                binaryWriter.Write(Values[i]);
            }
        }

        /// <summary>
        /// Produces text such as {?wmr &lt;class&gt; 100 1 -2}: the class byte, the address, then
        /// every value with no truncation.
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append("?wmr");
            diag.Append(' ');
            diag.Append((byte)RegisterClass);
            diag.Append(' ');
            diag.Append(Address);

            for (var i = 0; i < Values.Length; i++)
            {
                diag.Append(' ');
                diag.Append(Values[i]);
            }

            diag.Append('}');

            return diag.ToString();
        }
    }
}
