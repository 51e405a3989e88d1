/*
 * Base for results a plugin returns. It adds a completion status to the exchange unit, written as
 * a ushort after the base fields and read back from the same place. IsOkay is true only for
 * CompletionStatus.Okay.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.IO;

    public abstract class ResultFromPlugin : StatementExchangeUnit
    {
        public CompletionStatus Status { get; set; }

        public bool IsOkay
        {
            get
            {
                return Status == CompletionStatus.Okay;
            }
        }

        /// <summary>
        /// Passes 0 as the second argument to the base constructor for every result built this way.
        /// </summary>
        protected ResultFromPlugin(SerializationClassTokenId tokenId, CompletionStatus status)
            : base(tokenId, 0)
        {
            Status = status;
        }

        protected ResultFromPlugin(BinaryReader binaryReader)
            : base(binaryReader)
        {
            // The status is read right after the base fields, mirroring the write order in
            // Serialize.
            Status = (CompletionStatus)binaryReader.ReadUInt16();
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);

            binaryWriter.Write((ushort)Status);
        }

        public override string ToDiagnosticString()
        {
            return Status.ToString();
        }
    }
}
