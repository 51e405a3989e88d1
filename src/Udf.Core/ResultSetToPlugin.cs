/*
 * Groups the results for one statement that are sent to a plugin. Serialize writes the base
 * fields, a ushort count and then each ResultToPlugin, which writes its own token id first. The
 * reader constructor hands each element to ResultToPlugin.Deserialize, which picks the subclass
 * from that token.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.IO;
    using System.Text;

    public class ResultSetToPlugin : StatementExchangeUnit
    {
        public ResultToPlugin[] Responses { get; set; }

        public ResultSetToPlugin(short statementId, ResultToPlugin[] responses)
            : base(SerializationClassTokenId.ResultSetToPlugin, statementId)
        {
            Responses = responses;
        }

        internal ResultSetToPlugin(BinaryReader binaryReader)
            : base(binaryReader)
        {
            // The count is a ushort on both sides, so at most 65535 responses round-trip.
            var count = binaryReader.ReadUInt16();
            this.Responses = new ResultToPlugin[count];

            for (var i = 0; i < count; i++)
            {
                // An unrecognised token makes Deserialize return null, which is stored as a null
                // element.
                this.Responses[i] = ResultToPlugin.Deserialize(binaryReader);
            }
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);
            binaryWriter.Write((ushort)this.Responses.Length);

            foreach (var response in Responses)
            {
                response.Serialize(binaryWriter);
            }
        }

        /// <summary>
        /// Produces text such as {12 [{=sts Okay},{=rgs Okay 1 2}]}, joining each response's own
        /// text with commas.
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append(StatementId);
            diag.Append(' ');
            diag.Append('[');

            for (var i = 0; i < Responses.Length; i++)
            {
                diag.Append(Responses[i].ToDiagnosticString());
                if (i < Responses.Length - 1)
                {
                    diag.Append(',');
                }
            }

            diag.Append(']');
            diag.Append('}');

            return diag.ToString();
        }
    }
}
