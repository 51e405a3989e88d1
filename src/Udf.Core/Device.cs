#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Base class for plugin devices.
    /// </summary>
    public abstract class Device : IDisposable
    {
        #region private fields
        /// <summary>
        /// Set only in Initialize, and only when no transmitter was given.
        /// </summary>
        private bool _testMode;
        private RecursiveBatchProcessor _batchProcessor;
        private int _deviceId;
        /// <summary>
        /// Volatile, so the unlocked first check in Initialize sees the flag only after the other
        /// thread's writes inside the lock.
        /// </summary>
        private volatile bool _isInitialized;
        private object _isInitializedLock = new object();
        private TagProcessorDefault _tagProcessorDefault = new TagProcessorDefault();
        private Dictionary<string, TagProcessor> _tagProcessors = new Dictionary<string, TagProcessor>();
        #endregion
        #region properties
        /// <summary>
        /// Provides accessor to time synchronization information.
        /// See <see cref="Timestamp"/>.
        /// </summary>
        public virtual TimesyncInfo TimesyncInfo { get; set; }
        /// <summary>
        /// This is a number of times that this plugin device configuration was
        /// updated. If the device was never configured for this run of UDF application,
        /// it equals <c>null</c>.
        /// </summary>
        internal uint? SetupCount { get; set; }
        /// <summary>
        /// This is a placeholder for the references to files-assets that plugin
        /// is using for its operation.
        /// </summary>
        internal TranslatorAssets TranslatorAssets { get; set; }
        #endregion

        #region protected constructor
        /// <summary>
        /// Initializes an instance of the <see cref="Device"/> class.
        /// </summary>
        /// <param name="deviceId">Plugin device ID</param>
        protected Device(int deviceId)
        {
            _deviceId = deviceId;
        }
        #endregion
        #region public methods        
        /// <summary>
        /// Allows UDF to perform pre transaction work. This are actions that have
        /// to be performed once before a series <see cref="ReadValue"/> and
        /// <see cref="WriteValue"/> reqests are postprocessed.
        /// </summary>
        /// <param name="transmitter">Is UDF transport that exchanges data with the device.
        /// When it is <c>null</c> the device runs in the test mode.</param>
        public void Initialize(Transmitter transmitter)
        {
            // Double-checked locking: the outer check skips the lock once initialized, and the
            // inner check keeps two racing threads from both creating a batch processor. Later
            // calls, even with a different transmitter, change nothing.
            if (!_isInitialized)
            {
                lock (_isInitializedLock)
                {
                    if (!_isInitialized)
                    {
                        // A null transmitter selects test mode, which leaves _batchProcessor null,
                        // so ProcessMessage must not be used on such a device.
                        if (transmitter != null)
                        {
                            _batchProcessor = new RecursiveBatchProcessor(this, _deviceId, transmitter);
                        }
                        else
                        {
                            _testMode = true;
                            // test mode
                        }
                        // Set last, so an unlocked reader never sees true before the processor or
                        // test flag is assigned.
                        _isInitialized = true;
                    }
                }
            }
        }
        public virtual void InitializeBatch()
        { }
        internal void WriteToSystemLog(SystemLog.Severity severity, string message)
		{
			DeviceFactory.WriteToSystemLog(severity, message, _deviceId);
		}
        internal void ProcessMessage(byte[] bytes)
        {
            _batchProcessor.ProcessMessage(bytes);
        }
        /// <summary>
        /// Valid only on a device initialized with a null transmitter; otherwise it throws
        /// InvalidOperationException.
        /// </summary>
        public ResultFromPlugin ProcessTestModeRequest(RequestToPlugin request,
            IDevice device)
        {
            if (!_testMode)
            {
                throw new InvalidOperationException("This method can only be called in the test mode.");
            }
            // InitializeBatch runs before every test request, as before each batch.
            InitializeBatch();
            TagProcessor processor = GetTagProcessor(request);
            return processor.ProcessRequest(device, request);
        }
        /// <summary>
        /// Returns a plugin-assigned object able to process UDF requests to plugins
        /// related to the specified tag.
        /// </summary>
        /// <param name="mtp">Request from UDF</param>
        /// <returns>The processor the object that should run <c>ProcessRequest(mtp)</c></returns>
        internal TagProcessor GetTagProcessor(RequestToPlugin mtp)
        {
            // Device identification gets a fresh processor on every request; it is never cached
            // and skips the steps below.
            if (mtp.TokenId == StatementExchangeUnit.SerializationClassTokenId.RequestToPluginDeviceIdentification)
            {
                return new TagProcessorDeviceIdentification(mtp.Tag, -1);
            }
            // Clock sync and configuration changes update device state first, then still go
            // through the normal per-tag processor lookup.
            if (mtp.TokenId == StatementExchangeUnit.SerializationClassTokenId.RequestToPluginSynchronizeClock)
            {
                // The as-cast yields null if the token id and type disagree, and
                // UpdateTimeSyncInfo then throws NullReferenceException.
                UpdateTimeSyncInfo(mtp as RequestToPluginSynchronizeClock);
            }
            else if (mtp.TokenId == StatementExchangeUnit.SerializationClassTokenId.RequestToPluginConfigurationChanged)
            {
                // Allow plugin to re-read its configuration assets
                TranslatorAssets = null;
                // Clearing the assets and recording the new count lets the plugin reload its
                // configuration on next use.
                SetupCount = ((RequestToPluginConfigurationChanged)mtp).SetupCount;
            }
            TagProcessor tagProcessor = null;
            // RequiresProcessor always returns true, so every request reaches the lookup.
            if (RequiresProcessor(mtp))
            {
                string tag = mtp.Tag;
                // The cache key is the tag alone, so whichever processor is created first for a
                // tag serves all later requests for it, ping or not.
                if (!_tagProcessors.TryGetValue(tag, out tagProcessor))
                {
                    tagProcessor = mtp.TokenId == StatementExchangeUnit.SerializationClassTokenId.RequestToPluginPing
                        ? new TagProcessorPing(tag)
                        : GetNewTagProcessor(tag);
                    // A null from the plugin falls back to the shared default processor, which is
                    // cached too, so GetNewTagProcessor is not asked again for that tag.
                    if (tagProcessor == null)
                    {
                        tagProcessor = _tagProcessorDefault;
                    }
                    _tagProcessors[tag] = tagProcessor;
                }
            }
            return tagProcessor;
        }
        #endregion
        #region private methods
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "mtp")]
        private static bool RequiresProcessor(StatementExchangeUnit mtp)
        {
            return true;
        }
        private void UpdateTimeSyncInfo(RequestToPluginSynchronizeClock request)
        {
            if (TimesyncInfo == null)
            {
                TimesyncInfo = new TimesyncInfo();
            }
            TimesyncInfo.Update(request.TimeZoneId, request.InLocalTime, request.WithDst,
                request.DoNotExecute);
        }
        #endregion
        #region abstract methods
        /// <summary>
        /// Called only once per tag by the UDF framework. The
        /// instance returned becomes bound to the specified tag. 
        /// </summary>
        /// <param name="tag">Tag name</param>
        /// <returns>The tag processor that will hold objects related to
        /// the specified tag</returns>
        protected abstract TagProcessor GetNewTagProcessor(string tag);
        #endregion
        #region IDisposable support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only the batch processor is released. The flag makes repeated Dispose calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_batchProcessor != null)
                    {
                        _batchProcessor.Dispose();
                    }
                }

                disposedValue = true;
            }
        }
        /// <summary>
        /// Stops threads and disposes devices.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // No finalizer is declared here; this only stops a subclass finalizer from running
            // after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
