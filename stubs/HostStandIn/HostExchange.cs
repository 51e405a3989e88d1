// Stand-in, not part of the product: the host's side of the exchange with a plug-in.
// It creates the two named pipes, starts the plug-in through PluginHost, sends requests for
// device 1 and answers the plug-in's device requests from the simulated IM400.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using MELSALIO.DataAcquisition.Udf.Plugins;
using MELSALIO.DataAcquisition.Udf.Plugins.SystemLog;

namespace MELSALIO.DataAcquisition.HostStandIn
{
    public class HostExchange : IDisposable
    {
        public const short FrameworkVersion = 2;
        public const int DeviceId = 1;
        private readonly NamedPipeServerStream _adaptorPipe;
        private readonly NamedPipeServerStream _pluginPipe;
        private readonly TextWriter _output;
        private long _sessionId;
        private bool _stopped;

        public string StartAnswer { get; }
        public Transmitter Transmitter { get; }
        public SimulatedIM400 Device { get; }
        public Func<RequestFromPlugin, ResultToPlugin> Answer { get; set; }
        public List<Record> LogRecords { get; } = new List<Record>();

        public HostExchange(string pluginAssemblyPath, SimulatedIM400 device, TextWriter output)
        {
            Device = device;
            Answer = device.Answer;
            _output = output;
            string name = Guid.NewGuid().ToString("N");
            var query = new PluginInfo
            {
                PluginAssemblyName = pluginAssemblyPath,
                AdaptorPipeName = "udf-adaptor-" + name,
                PluginPipeName = "udf-plugin-" + name,
                FrameworkVersion = FrameworkVersion
            };
            _adaptorPipe = new NamedPipeServerStream(query.AdaptorPipeName, PipeDirection.Out);
            _pluginPipe = new NamedPipeServerStream(query.PluginPipeName, PipeDirection.In);
            Task connected = Task.WhenAll(_adaptorPipe.WaitForConnectionAsync(), _pluginPipe.WaitForConnectionAsync());
            StartAnswer = PluginHost.Start(query.ToJson());
            if (PluginInfo.FromJson(StartAnswer).Status == "Okay")
            {
                connected.Wait();
                Transmitter = new Transmitter(_pluginPipe, _adaptorPipe);
            }
        }

        /// <summary>
        /// Sends the requests in one message and answers the plug-in until its final message, which it returns.
        /// </summary>
        public Message Request(params RequestToPlugin[] requests)
        {
            Transmitter.SendMessage(new Message(FrameworkVersion, DeviceId, ++_sessionId, 1, requests));
            while (true)
            {
                Message message = Message.Deserialize(Transmitter.ReceiveFrame());
                if (message.ExchangeId < 0)
                {
                    foreach (ResultFromPlugin result in message.Statements)
                    {
                        _output.WriteLine("= " + result.ToDiagnosticString());
                        Device.KeepCookies(result);
                    }
                    return message;
                }
                var answers = new List<StatementExchangeUnit>();
                foreach (var statement in message.Statements)
                {
                    var set = statement as RequestSetFromPlugin;
                    if (set != null)
                    {
                        var answer = new ResultSetToPlugin(set.StatementId, set.Requests.Select(Answer).ToArray());
                        _output.WriteLine("> " + set.ToDiagnosticString());
                        _output.WriteLine("< " + answer.ToDiagnosticString());
                        answers.Add(answer);
                    }
                    else if (statement is Record)
                    {
                        _output.WriteLine("! " + statement.ToDiagnosticString());
                        LogRecords.Add((Record)statement);
                    }
                }
                if (answers.Count > 0)
                {
                    Transmitter.SendMessage(new Message(FrameworkVersion, DeviceId, message.SessionId, message.ExchangeId, answers.ToArray()));
                }
            }
        }

        /// <summary>
        /// Sends the stop message and waits until the plug-in, which runs in this process, has shut down.
        /// </summary>
        public void Stop()
        {
            Transmitter.SendMessage(Message.GetStopMessage(FrameworkVersion));
            DeviceFactory.ShutdownSignal.WaitOne();
            _stopped = true;
        }

        public void Dispose()
        {
            if (Transmitter != null && !_stopped)
            {
                Stop();
            }
            _adaptorPipe.Dispose();
            _pluginPipe.Dispose();
        }
    }
}
