using System;
using System.Collections.Generic;
using System.Threading;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Base class for plugin factories. A plugin assembly holds one public subclass,
    /// which the plugin agency creates and hands every message from the host.
    /// </summary>
    public abstract class DeviceFactory
    {
        #region private fields
        /// <summary>
        /// Static, so the signal and transmitter are shared by every factory in the process.
        /// </summary>
        private static readonly ManualResetEvent s_shutdownSignal = new ManualResetEvent(false);
        private static Transmitter s_transmitter;
        private readonly Dictionary<int, Device> _devices = new Dictionary<int, Device>();
        #endregion
        #region properties
        /// <summary>
        /// The framework version that both the host and the plugin support.
        /// </summary>
        public static int AgreedFrameworkVersion { get; private set; }
        /// <summary>
        /// Set once the host asked the plugin to stop.
        /// </summary>
        public static bool IsShutdown { get; private set; }
        /// <summary>
        /// Signaled once the host asked the plugin to stop.
        /// </summary>
        public static WaitHandle ShutdownSignal
        {
            get { return s_shutdownSignal; }
        }
        /// <summary>
        /// The newest framework version that the plugin supports.
        /// </summary>
        protected abstract int SupportedFrameworkVersion { get; }
        #endregion
        #region public methods
        /// <summary>
        /// Called once per device ID, on the first message for the device.
        /// </summary>
        /// <param name="deviceId">Device ID from UDF</param>
        /// <returns>The plugin device that serves the device ID</returns>
        public abstract Device GetNewDeviceObject(int deviceId);
        #endregion
        #region package internal methods
        internal static void WriteToSystemLog(SystemLog.Severity severity, string message, int deviceId)
        {
            var record = new SystemLog.Record(severity, message, deviceId);
            // Needs Start to have run first; before that s_transmitter is null.
            s_transmitter.SendMessage(new Message((short)AgreedFrameworkVersion, deviceId, 0, 0,
                new StatementExchangeUnit[] { record }));
        }
        internal void Start(PluginInfo hostInfo, Transmitter transmitter)
        {
            // Uses the older of the two versions: a host at 5 and a plugin at 3 agree on 3.
            AgreedFrameworkVersion = Math.Min(hostInfo.FrameworkVersion, SupportedFrameworkVersion);
            s_transmitter = transmitter;
            IsShutdown = false;
            // Reset so that starting again after a Shutdown clears the earlier stop signal.
            s_shutdownSignal.Reset();
        }
        /// <summary>
        /// Hands a message from the host to its device, created on its first message.
        /// </summary>
        internal void ProcessMessage(byte[] bytes)
        {
            int deviceId = Message.GetDeviceId(bytes);
            Device device;
            // The device is stored only after Initialize returns, so if creation or initialization
            // throws, the next message for that ID tries again.
            if (!_devices.TryGetValue(deviceId, out device))
            {
                device = GetNewDeviceObject(deviceId);
                device.Initialize(s_transmitter);
                _devices[deviceId] = device;
            }
            device.ProcessMessage(bytes);
        }
        /// <summary>
        /// Called once the host sent the stop message or closed its pipe.
        /// </summary>
        internal void Shutdown()
        {
            // The flag is set before the signal, so a thread woken by the signal already sees
            // IsShutdown as true.
            IsShutdown = true;
            s_shutdownSignal.Set();
            foreach (Device device in _devices.Values)
            {
                device.Dispose();
            }
            // After clearing, a later message for a known ID creates and initializes a new device.
            _devices.Clear();
        }
        #endregion
    }
}
