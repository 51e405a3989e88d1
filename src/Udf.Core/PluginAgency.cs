using System;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// One started plugin: its factory, and the two pipes to the host that it is connected to.
    /// </summary>
    internal class PluginAgency
    {
        #region private fields
        private readonly NamedPipeClientStream _adaptorPipe;
        private readonly NamedPipeClientStream _pluginPipe;
        private readonly Transmitter _transmitter;
        #endregion
        #region properties
        public DeviceFactory Factory { get; private set; }
        #endregion
        #region constructor
        /// <summary>
        /// Loads the plugin assembly, creates its factory and connects to the host's pipes.
        /// </summary>
        /// <param name="pluginInfo">The plugin information from the host</param>
        public PluginAgency(PluginInfo pluginInfo)
        {
            Assembly assembly = Assembly.LoadFrom(pluginInfo.PluginAssemblyName);
            // Takes the first exported, non-abstract DeviceFactory subclass. If the assembly
            // exports several, the order of GetExportedTypes decides which one is used.
            Type factoryType = assembly.GetExportedTypes()
                .FirstOrDefault(type => type.IsSubclassOf(typeof(DeviceFactory)) && !type.IsAbstract);
            if (factoryType == null)
            {
                throw new InvalidOperationException(pluginInfo.PluginAssemblyName + " holds no DeviceFactory.");
            }
            Factory = (DeviceFactory)Activator.CreateInstance(factoryType);
            // The adaptor pipe only carries messages from the host and the plugin pipe only
            // carries messages to it. Both names come from the host.
            _adaptorPipe = new NamedPipeClientStream(".", pluginInfo.AdaptorPipeName, PipeDirection.In);
            _pluginPipe = new NamedPipeClientStream(".", pluginInfo.PluginPipeName, PipeDirection.Out);
            // Connect without a timeout blocks until the host's server end of each pipe is
            // available.
            _adaptorPipe.Connect();
            _pluginPipe.Connect();
            _transmitter = new Transmitter(_adaptorPipe, _pluginPipe);
            // The factory is started only after both pipes are connected, so it can use the
            // transmitter from the start.
            Factory.Start(pluginInfo, _transmitter);
        }
        #endregion
        #region public methods
        /// <summary>
        /// Reads the host's messages on a background thread until the stop message or the end of the stream.
        /// </summary>
        /// <param name="stopped">Called when the agency has stopped</param>
        public void Start(Action stopped)
        {
            var thread = new Thread(() =>
            {
                byte[] frame;
                // The loop ends on end of stream (null) or on the stop message. The stop message
                // is never passed to the factory.
                while ((frame = _transmitter.ReceiveFrame()) != null && !Message.IsStopMessage(frame))
                {
                    Factory.ProcessMessage(frame);
                }
                // The factory shuts down while the pipes are still open. The pipes are disposed
                // afterwards.
                Factory.Shutdown();
                _adaptorPipe.Dispose();
                _pluginPipe.Dispose();
                stopped();
            });
            // A background thread does not keep the process alive.
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion
    }
}
