/*
 * Base class for plugins that answer translator requests for one tag. ProcessRequest is the entry
 * point the batch processor calls: it switches on the statement's token id, casts the statement to
 * the matching request type, takes out its parameters and calls the corresponding virtual handler.
 * Handlers receive an IDevice through which they can send further requests to the translator
 * during the call. Subclasses override the operations they support. By default, identification and
 * ping report NotSupportedRequest, configuration changes report Okay, and the remaining handlers
 * report NotSupportedGeneral.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public abstract class TagProcessor: IPlugin
    {
        /// <summary>
        /// The tag this processor serves, set by the constructor.
        /// </summary>
        protected string Tag { get; set; }
        /// <summary>
        /// Set by the batch processor to the id of the statement it queues for this processor.
        /// </summary>
        internal int EngagedStatementId { get; set; }


        protected TagProcessor(string tag)
        {
            Tag = tag;
        }


        /// <summary>
        /// When the batch processor calls this, device is that processor itself, so a handler's
        /// device.Send makes a round trip to the translator before this method returns.
        /// </summary>
        internal ResultFromPlugin ProcessRequest(IDevice device, StatementExchangeUnit request)
        {
            ResultFromPlugin result;

            // Each cast trusts the token id. A mismatch throws InvalidCastException, which
            // RecursiveBatchProcessor logs and turns into ErrorPluginInternal.
            switch (request.TokenId)
            {
                case StatementExchangeUnit.SerializationClassTokenId.RequestToPluginPollLog:                   var requestPollLog = (RequestToPluginPollLog)request;                   result = PollLog(device, requestPollLog.MaxNumberOfRecords, requestPollLog.DoDownload);                                                                                    break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestToPluginReadLabel:                 var requestReadLabel = (RequestToPluginReadLabel)request;               result = ReadLabel(device, requestReadLabel.Tag, requestReadLabel.DeviceName);                                                                             break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestToPluginReadValue:                                                                                                         result = ReadValue(device);                                                                                                                                                break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestToPluginReadTime:                                                                                                          result = ReadTime(device);                                                                                                                                                 break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestToPluginPing:                     var requestPing = (RequestToPluginPing)request;                         result = Ping(device, requestPing.NumberOfCallbacks);                                                                                                                      break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestToPluginDeviceIdentification:                                                                                              result = ReadDeviceIdentification(device);                                                                                                                                 break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestToPluginWriteValue:               var requestWriteValue = (RequestToPluginWriteValue)request;             result = WriteValue(device, requestWriteValue.Value, requestWriteValue.User, requestWriteValue.Password);                                                                                  break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestToPluginWriteString:              var requestWriteString = (RequestToPluginWriteString)request;           result = WriteString(device, requestWriteString.Value, requestWriteString.User, requestWriteString.Password);                                                                              break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestToPluginSynchronizeClock:         var requestSynchronizeClock = (RequestToPluginSynchronizeClock)request; result = SynchronizeClock(device, requestSynchronizeClock.TimeZoneId, requestSynchronizeClock.InLocalTime, requestSynchronizeClock.WithDst, requestSynchronizeClock.DoNotExecute, requestSynchronizeClock.User, requestSynchronizeClock.Password); break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestToPluginInitializeLog:                                                                                                     result = InitializeLogConfiguration(device);                                                                                                                               break;
                case StatementExchangeUnit.SerializationClassTokenId.RequestToPluginGetNumberOfRecords:                                                                                                result = GetNumberOfOutstandingRecords(device);                                                                                                                            break;
                // ConfigurationChanged returns nothing, so Okay is reported once the hook returns
                // without throwing.
                case StatementExchangeUnit.SerializationClassTokenId.RequestToPluginConfigurationChanged:                                                                                             ConfigurationChanged(device); result = new ResultFromPluginJustStatus(CompletionStatus.Okay);                                                                              break;
                // Unknown token ids get NotSupportedRequest instead of an exception.
                default:                                                                                                                                                                               result = new ResultFromPluginJustStatus(CompletionStatus.NotSupportedRequest);                                                                                             break;
            }
            return result;
        }


        /// <summary>
        /// Identification and Ping default to NotSupportedRequest, while the other handlers default
        /// to NotSupportedGeneral, so the two statuses stay distinct in the reply.
        /// </summary>
        public virtual ResultFromPlugin ReadDeviceIdentification(IDevice device)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupportedRequest);
        }

        public virtual ResultFromPlugin Ping(IDevice device, double numberOfCallbacks)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupportedRequest);
        }

        /// <summary>
        /// A subclass overrides only the reads and writes its tag supports; every other one answers
        /// NotSupportedGeneral.
        /// </summary>
        public virtual ResultFromPlugin ReadValue(IDevice device)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupportedGeneral);
        }

        public virtual ResultFromPlugin ReadTime(IDevice device)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupportedGeneral);
        }

        public virtual ResultFromPlugin ReadLabel(IDevice device, string tag, string deviceName)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupportedGeneral);
        }

        public virtual ResultFromPlugin WriteValue(IDevice device, double value, string user, string password)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupportedGeneral);
        }

        public virtual ResultFromPlugin WriteString(IDevice device, string value, string user, string password)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupportedGeneral);
        }

        /// <summary>
        /// All six settings arrive unchanged from the RequestToPluginSynchronizeClock statement.
        /// </summary>
        public virtual ResultFromPlugin SynchronizeClock(IDevice device, string timeZoneId, bool inLocalTime, bool withDst, bool doNotExecute, string user, string password)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupportedGeneral);
        }

        public virtual ResultFromPlugin InitializeLogConfiguration(IDevice device)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupportedGeneral);
        }

        /// <summary>
        /// maxNumberOfEntries comes from the request's MaxNumberOfRecords and doDownload from its
        /// DoDownload flag.
        /// </summary>
        public virtual ResultFromPlugin PollLog(IDevice device, int maxNumberOfEntries, bool doDownload)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupportedGeneral);
        }

        public virtual ResultFromPlugin GetNumberOfOutstandingRecords(IDevice device)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupportedGeneral);
        }

        /// <summary>
        /// Called when the configuration of this device has changed.
        /// Implementations should update their internal
        /// copy of needed configuration strings.
        /// </summary>
        public virtual void ConfigurationChanged(IDevice device)
        {
        }

        protected virtual bool SkipPoll()
        {
            return false;
        }
    }
}
