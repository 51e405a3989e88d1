/*
 * A plugin result with only a completion status and no payload, so serialization is left entirely
 * to the base class and only the diagnostic text is specialised.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.IO;
    using System.Text;

    public class ResultFromPluginJustStatus : ResultFromPlugin
    {
        public ResultFromPluginJustStatus(CompletionStatus status)
            : base(SerializationClassTokenId.ResultFromPluginJustStatus, status)
        {
        }

        internal ResultFromPluginJustStatus(BinaryReader binaryReader)
            : base(binaryReader)
        {
        }

        /// <summary>
        /// Produces text such as {12 =Sts Okay}: the statement id, the tag and the status name.
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append(StatementId);
            diag.Append(' ');
            diag.Append("=Sts");
            diag.Append(' ');
            diag.Append(base.ToDiagnosticString());
            diag.Append('}');

            return diag.ToString();
        }
    }
}
