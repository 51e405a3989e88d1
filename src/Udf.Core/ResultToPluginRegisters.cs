/*
 * A result sent to a plugin carrying 16-bit register values. After the token and status they are
 * written as a ushort count followed by each value as two bytes, and read back in that order.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.IO;
    using System.Text;

    public class ResultToPluginRegisters : ResultToPlugin
    {
        public short[] Value { get; set; }

        public ResultToPluginRegisters(CompletionStatus status, short[] value)
            : base(StatementExchangeUnit.SerializationClassTokenId.ResultToPluginRegisters, status)
        {
            Value = value;
        }

        internal ResultToPluginRegisters(BinaryReader binaryReader)
            : base(binaryReader)
        {
            var count = binaryReader.ReadUInt16();
            Value = new short[count];

            for (int i = 0; i < count; i++)
            {
                Value[i] = binaryReader.ReadInt16();
            }
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);

            // Null is written as count 0 and reads back as an empty array. The ushort count means
            // at most 65535 values round-trip.
            var count = (ushort)(Value == null ? 0 : Value.Length);
            binaryWriter.Write(count);

            for (int i = 0; i < count; i++)
            {
                binaryWriter.Write(Value[i]);
            }
        }

        /// <summary>
        /// Produces text such as {=rgs Okay 1 -2 300}, listing every value with no truncation.
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append("=rgs");
            diag.Append(' ');

            var count = (ushort)(Value == null ? 0 : Value.Length);
            diag.Append(base.ToDiagnosticString());

            for (var i = 0; i < count; i++)
            {
                diag.Append(' ');
                diag.Append(Value[i]);
            }

            diag.Append('}');

            return diag.ToString();
        }
    }
}
