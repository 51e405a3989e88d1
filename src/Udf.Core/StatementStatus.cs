namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// This class assists in cancellation of outstanding requests in
    /// case of multiple simultaniously arriving requests to read the
    /// same value.
    /// </summary>
    internal class StatementStatus
    {
        /// <summary>
        /// Pairs the tag processor with the message sent to the plugin for one request.
        /// </summary>
        public TagProcessor Processor { get; set; }
        public StatementExchangeUnit MessageToPlugin { get; set; }
        /// <summary>
        /// The constructor leaves this null; it stays null until a reply is assigned.
        /// </summary>
        public StatementExchangeUnit MessageFromPlugin { get; set; }

        #region constructors
        public StatementStatus(TagProcessor tagProcessor, StatementExchangeUnit mtp)
        {
            Processor = tagProcessor;
            MessageToPlugin = mtp;
        }
        #endregion
    }
}
