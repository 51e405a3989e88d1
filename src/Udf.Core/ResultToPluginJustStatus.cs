/*
 * A result sent to a plugin that carries only its completion status; the base class writes and
 * reads the token and status.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.IO;
    using System.Text;

    public class ResultToPluginJustStatus : ResultToPlugin
    {
        public ResultToPluginJustStatus(CompletionStatus status)
            : base(StatementExchangeUnit.SerializationClassTokenId.ResultToPluginJustStatus, status)
        {
        }

        internal ResultToPluginJustStatus(BinaryReader binaryReader)
            : base(binaryReader)
        {
        }

        /// <summary>
        /// Produces text such as {=sts Okay}.
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append("=sts");
            diag.Append(' ');
            diag.Append(base.ToDiagnosticString());
            diag.Append('}');

            return diag.ToString();
        }
    }
}
