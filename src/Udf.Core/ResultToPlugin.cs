/*
 * Base for results sent to a plugin, each carrying a token id that names its concrete class and a
 * completion status. Serialize writes the token and then the status as ushorts. Deserialize reads
 * the token and chooses the subclass, whose reader constructor reads the status through this class
 * before its own payload. Reader constructors never see the token, so Deserialize assigns TokenId
 * after construction; this lets a deserialized result serialize again with the same token.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.IO;

    public abstract class ResultToPlugin
    {
        public StatementExchangeUnit.SerializationClassTokenId TokenId { get; set; }

        public CompletionStatus Status { get; set; }

        public bool IsOkay
        {
            get
            {
                return Status == CompletionStatus.Okay;
            }
        }

        protected ResultToPlugin(StatementExchangeUnit.SerializationClassTokenId tokenId, CompletionStatus status)
        {
            TokenId = tokenId;
            Status = status;
        }

        /// <summary>
        /// Reads only the status, because Deserialize has already consumed the token and fills
        /// TokenId in afterwards.
        /// </summary>
        protected ResultToPlugin(BinaryReader binaryReader)
        {
            Status = (CompletionStatus)binaryReader.ReadUInt16();
        }

        /// <summary>
        /// Subclasses call this first and then append their payload, so the token and status always
        /// lead.
        /// </summary>
        public virtual void Serialize(BinaryWriter binaryWriter)
        {
            binaryWriter.Write((ushort)this.TokenId);
            binaryWriter.Write((ushort)this.Status);
        }

        /// <summary>
        /// Maps each known token to its reader constructor. A token not listed leaves result null,
        /// and null is returned without reading anything past the token. A new result type needs a
        /// case here as well as a token value, or it will deserialize as null.
        /// </summary>
        public static ResultToPlugin Deserialize(BinaryReader binaryReader)
        {
            ResultToPlugin result = null;
            var tokenId = (StatementExchangeUnit.SerializationClassTokenId)binaryReader.ReadUInt16();

            switch (tokenId)
            {
                case StatementExchangeUnit.SerializationClassTokenId.ResultToPluginJustStatus:
                    result = new ResultToPluginJustStatus(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.ResultToPluginRegisters:
                    result = new ResultToPluginRegisters(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.ResultToPluginBytes:
                    result = new ResultToPluginBytes(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.ResultToPluginString:
                    result = new ResultToPluginString(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.ResultToPluginStrings:
                    result = new ResultToPluginStrings(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.ResultToPluginCookies:
                    result = new ResultToPluginCookies(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.ResultToPluginUnstructured:
                    result = new ResultToPluginUnstructured(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.ResultToPluginNativeValues:
                    result = new ResultToPluginNativeValues(binaryReader);
                    break;
                case StatementExchangeUnit.SerializationClassTokenId.ResultToPluginBinary:
                    result = new ResultToPluginBinary(binaryReader);
                    break;
            }

            if (result != null)
            {
                result.TokenId = tokenId;
            }

            return result;
        }

        /// <summary>
        /// Subclasses wrap this status name in their own tagged text.
        /// </summary>
        public virtual string ToDiagnosticString()
        {
            return Status.ToString();
        }

        public string PrettyPrint()
        {
            return ToDiagnosticString();
        }
    }
}
