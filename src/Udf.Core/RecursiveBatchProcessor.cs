/*
 * Runs one device's batches with the translator and lets tag processors call back to the
 * translator while they handle a request. The first message of a batch starts a long-running task,
 * which records every request statement and processes the queued ones recursively. When a plugin
 * calls Send, its request set is parked and the next statement is engaged, so requests from
 * several statements leave in one message. SendCollectedMessagesFromPlugin packs the pending
 * results and requests, sends them and blocks on _dataArrivedSignal. ProcessFollowupMessage stores
 * the answers and sets that signal. The final reply ends the batch and clears _isEngaged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    internal class RecursiveBatchProcessor: IDevice, IDisposable
    {
        /// <summary>
        /// Keyed by statement id. Each entry holds the request or answer to hand to the plugin
        /// (MessageToPlugin) and the plugin's result or parked request set (MessageFromPlugin). It
        /// is null after a batch whose first message failed to parse.
        /// </summary>
        private IDictionary<int, StatementStatus> _statements;
        /// <summary>
        /// Follow-up messages must carry exactly this session and exchange id; the exchange id
        /// advances with every message sent mid-batch.
        /// </summary>
        private long _currentSessionId;
        private short _currentExchangeId;
        private readonly int _deviceId;
        /// <summary>
        /// Once set, no further statements are engaged and SendCollectedMessagesFromPlugin sends
        /// nothing more for the batch.
        /// </summary>
        private bool _exchangeError;
        /// <summary>
        /// Outcome of the latest exchange. Send gives this status to every request that received no
        /// answer.
        /// </summary>
        private CompletionStatus _status;

        /// <summary>
        /// Ids of statements that have a tag processor and are still waiting to run; new requests
        /// arriving in a follow-up are placed in front of them.
        /// </summary>
        private Queue<int> _statementIdsToEngage;
        /// <summary>
        /// Ids of statements whose ProcessRequest is currently on the call stack. The top entry is
        /// the statement that a Send call belongs to.
        /// </summary>
        private readonly Stack<int> _statementIdStack;
        private readonly System.Threading.ManualResetEvent _dataArrivedSignal;
        /// <summary>
        /// WaitAny on this array returns 0 when a follow-up has arrived and 1 on the global
        /// shutdown signal.
        /// </summary>
        private readonly System.Threading.WaitHandle[] _dataArrivedOrShutdown;

        private readonly Device           _parentDevice;
        private readonly Transmitter      _transmitter;

        /// <summary>
        /// Set when a batch starts and cleared by the final reply; it decides whether
        /// ProcessMessage starts a batch or treats the bytes as a follow-up.
        /// </summary>
        private bool _isEngaged;
        private bool _disposedValue;

        /// <summary>
        /// Time in milliseconds that a tag processor waits for the translator's answer to its device requests.
        /// </summary>
        internal static int ResponseTimeout { get; set; } = 60000;

        #region Initialization

        public RecursiveBatchProcessor(Device parentDevice, int deviceId, Transmitter transmitter)
        {
            _parentDevice     = parentDevice;
            _transmitter      = transmitter;
            _deviceId         = deviceId;
            _statementIdStack = new Stack<int>();

            _dataArrivedSignal    = new System.Threading.ManualResetEvent(false);
            _dataArrivedOrShutdown = new [] { _dataArrivedSignal, DeviceFactory.ShutdownSignal };
        }
        #endregion


        internal void ProcessMessage(byte[] bytes)
        {
            // _isEngaged is set synchronously before the task starts, so a message arriving while
            // the task is still starting is already handled as a follow-up.
            if (!_isEngaged)
            {
                _parentDevice?.InitializeBatch();
                ProcessInitialMessage(bytes);
            }
            else
                ProcessFollowupMessage(bytes);
        }

        private void ProcessInitialMessage(byte[] bytes)
        {
            _isEngaged = true;
            // Runs on its own long-running task because it blocks while waiting for translator
            // answers, and those answers can only be delivered through later ProcessMessage calls.
            System.Threading.Tasks.Task.Factory.StartNew(() => ProcessingTask(bytes),
                                                         System.Threading.CancellationToken.None,
                                                         System.Threading.Tasks.TaskCreationOptions.LongRunning | System.Threading.Tasks.TaskCreationOptions.PreferFairness,
                                                         System.Threading.Tasks.TaskScheduler.Default);
        }

        private void ProcessFollowupMessage(byte[] bytes)
        {
            // Captured before parsing, so the error reply below names the exchange being answered
            // even when the message itself is rejected.
            var sessionId  = _currentSessionId;
            var exchangeId = _currentExchangeId;
            try
            {
                var message = Message.Deserialize(bytes);
                // A mismatched session or exchange id marks the whole batch as failed rather than
                // being skipped.
                if (message.SessionId == sessionId && message.ExchangeId == exchangeId)
                {
                    if (!_exchangeError)
                    {
                        List<StatementExchangeUnit> statementsRequestFromPlugin = null;
                        foreach (StatementExchangeUnit statement in message.Statements)
                        {
                            // Request statements in a follow-up are new nested work. Anything else
                            // answers a statement already in _statements; an unknown id throws
                            // there and is caught as an exchange error.
                            if (statement is RequestToPlugin)
                            {
                                if (statementsRequestFromPlugin == null)
                                    statementsRequestFromPlugin = new List<StatementExchangeUnit>();
                                statementsRequestFromPlugin.Add(statement);
                            }
                            else
                            {
                                _statements[statement.StatementId].MessageToPlugin = statement;
                            }
                        }

                        if (statementsRequestFromPlugin != null)
                        {
                            var tmpQueueStatementId = _statementIdsToEngage;
                            // Rebuilds the queue with the new requests first and the earlier ids
                            // after them. For example, queue 5, 6 plus new request 9 becomes 9, 5,
                            // 6.
                            _statementIdsToEngage = new Queue<int>(_statementIdsToEngage.Count + statementsRequestFromPlugin.Count);
                            foreach (var statement in statementsRequestFromPlugin)
                            {
                                AddStatement(statement);
                            }
                            while (tmpQueueStatementId.Count > 0)
                                _statementIdsToEngage.Enqueue(tmpQueueStatementId.Dequeue());
                        }
                    }
                }
                else
                {
                    _exchangeError = true;
                }
            }
            catch
            {
                _exchangeError = true;
            }

            if (_exchangeError)
            {
                try
                {
                    // An empty message carrying the captured ids tells the translator that this
                    // exchange failed. A failure to send is swallowed because the error is already
                    // recorded.
                    var message = new Message((short)DeviceFactory.AgreedFrameworkVersion, _deviceId, sessionId, exchangeId, new StatementExchangeUnit[] { });
                    _transmitter.SendMessage(message);
                }
                catch { }
            }

            // Set in every case, so the task blocked in SendCollectedMessagesFromPlugin wakes up
            // and rechecks _exchangeError.
            _dataArrivedSignal.Set();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AddStatement(StatementExchangeUnit mtp)
        {
            var request = mtp as RequestToPlugin;
            if (request == null)
                throw new ArgumentException("Statement is not a request to plug-in");

            TagProcessor processor = null;
            try
            {
                // A lookup that throws is handled the same way as finding no processor.
                processor    = _parentDevice.GetTagProcessor(request);
            }
            catch { }

            // Only statements with a processor are queued. The others stay in _statements without
            // a result and are answered NotSupportedRequest in the final reply.
            if (processor != null)
            {
                _statementIdsToEngage.Enqueue(mtp.StatementId);
                processor.EngagedStatementId = mtp.StatementId;
            }
            // IDictionary.Add throws on a duplicate statement id, which ends the batch setup
            // early.
            _statements.Add(mtp.StatementId, new StatementStatus(processor, mtp));
        }


        private void ProcessingTask(byte[] bytes)
        {
            Message message = null;

            try
            {
                // Resets the per-batch state left over from the previous batch.
                _status = CompletionStatus.InProgress;
                _exchangeError = false;

                _statementIdStack.Clear();

                message = Message.Deserialize(bytes);
                _currentSessionId = message.SessionId;
                _currentExchangeId = message.ExchangeId;

                // A concurrent dictionary, because follow-up messages update entries from another
                // thread while this task walks them. Capacity is the initial statement count plus
                // 10.
                _statements = new ConcurrentDictionary<int, StatementStatus>(2, 10 + message.Statements.Length);
                _statementIdsToEngage = new Queue<int>(message.Statements.Length);

                foreach (var request in message.Statements)
                {
                    AddStatement(request);
                }

                // Starts the recursive chain; ProcessStatement engages every further queued
                // statement by itself.
                var id = GetNextStatementIdToEngage();
                if (id >= 0)
                    ProcessStatement(id);
            }
            catch (Exception)
            {
                // Only a parse failure clears the batch state. Failures after parsing keep the
                // statements, so the final reply can still report them.
                if (message == null)
                {
                    _currentSessionId = 0;
                    _currentExchangeId = 0;
                    _statements = null;
                    _statementIdsToEngage = null;
                }
            }
            finally
            {
                try
                {
                    // The final reply always runs, reporting every statement and ending the batch;
                    // its own exceptions are swallowed.
                    SendCollectedMessagesFromPlugin(true);
                }
                catch (Exception)
                {
                }
            }
        }


        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private void ProcessStatement(int statementId)
        {
            // Pushed so that Send, called from inside ProcessRequest, can find its statement with
            // Peek.
            _statementIdStack.Push(statementId);

            StatementStatus fullStatus = _statements[statementId];
            if (fullStatus.MessageToPlugin != null)
            {
                var message = fullStatus.MessageToPlugin;
                ResultFromPlugin response = null;
                try
                {
                    // The plugin may call Send here, which recurses into ProcessStatement for
                    // other queued statements before this call returns.
                    response = fullStatus.Processor.ProcessRequest(this, message);
                }
                catch (Exception ex)
                {
                    WriteToSystemLog(SystemLog.Severity.Error, $"Plugin threw exception when processing {message.ToDiagnosticString()}: {ex.Message}");
                }
                // An exception or a null reply becomes ErrorPluginInternal, so every engaged
                // statement ends with a result.
                if (response == null)
                    response = new ResultFromPluginJustStatus(CompletionStatus.ErrorPluginInternal);

                // Nested processing pushes and pops in pairs, so the id popped here is this
                // statement's own.
                var currentId = _statementIdStack.Pop();
                response.StatementId = (short)currentId;
                fullStatus.MessageFromPlugin = response;
            }

            // Engages the next queued statement before unwinding, so a plugin's Send returns only
            // after later statements have had the chance to add their requests to the same
            // exchange.
            var id = GetNextStatementIdToEngage();
            if (id >= 0)
            {
                ProcessStatement(id);
                return;
            }

            // With the queue empty, the outer statement still waiting in Send has parked requests.
            // They are sent now, and any new requests that arrived with the answer are engaged.
            if (_statementIdStack.Count != 0 && _statements[_statementIdStack.Peek()].MessageFromPlugin is RequestSetFromPlugin)
            {
                SendCollectedMessagesFromPlugin(false);

                id = GetNextStatementIdToEngage();
                if (id >= 0)
                    ProcessStatement(id);
            }
        }


        #region IDevice

        public TranslatorAssets GetTranslatorAssets()
        {
            // Cached on the parent device, so only the first successful call per device asks the
            // translator; a failed call caches nothing and the next call tries again.
            if (_parentDevice.TranslatorAssets != null)
                return _parentDevice.TranslatorAssets;

            // A single query with seven strings; the answers must come back in this order to match
            // the positional mapping below.
            var requests = new RequestFromPluginInfoQuery(new[] {
                "Get Asset.ConfigPath", "Get Asset.SystemPath", "Get Asset.TreeFileName", "Get Asset.MapFileName",
                "Get Asset.ExtensionFileName", "Get Asset.EventFileName", "Get Asset.PluginAssemblyName"
            });

            // Goes through Send, so this must run inside a ProcessRequest call while a statement
            // is on the stack.
            var result = Send(requests);
            if (result.Status != CompletionStatus.Okay)
                return null;

            var responses = result as ResultToPluginStrings;
            if (responses == null)
                return null;

            // Any answer count other than seven is rejected rather than partly filling the assets.
            if (responses.Value.Length != requests.Queries.Length)
                return null;

            _parentDevice.TranslatorAssets = new TranslatorAssets
            {
                ConfigPath          = responses.Value[0],
                SystemPath          = responses.Value[1],
                TreeFileName        = responses.Value[2],
                MapFileName         = responses.Value[3],
                ExtensionFileName   = responses.Value[4],
                EventFileName       = responses.Value[5],
                PluginAssemblyName  = responses.Value[6],
                DeviceId            = _deviceId.ToString()
            };

            return _parentDevice.TranslatorAssets;
        }

        public uint GetSetupCount()
        {
            uint result = 0;
            if (_parentDevice.SetupCount.HasValue)
                result = _parentDevice.SetupCount.Value;
            else
            {
                var requests = new RequestFromPluginInfoQuery(new[] { "GET SetupCount" });
                // Unlike GetTranslatorAssets, a failed query or an unparsable value caches 0, so
                // the translator is not asked again for this device.
                var response = Send(new RequestSetFromPlugin(new RequestFromPlugin[] { requests }));
                if (response.Responses[0].Status == CompletionStatus.Okay)
                    if (!uint.TryParse(((ResultToPluginStrings)response.Responses[0]).Value[0], out result))
                        result = 0;
                _parentDevice.SetupCount = result;
            }

            return result;
        }

        public TimesyncInfo GetTimesyncInfo()
        {
            var result = _parentDevice.TimesyncInfo;
            if (result == null)
            {
                result = new TimesyncInfo();

                var requests = new RequestFromPluginInfoQuery(new[] { "GET TimesyncInfo.TimeZoneId", "GET TimesyncInfo.InLocalTime", "GET TimesyncInfo.WithDst", "GET TimesyncInfo.DoNotExecute" });
                var response = Send(new RequestSetFromPlugin(new RequestFromPlugin[] { requests }));
                if (response.Responses[0].Status == CompletionStatus.Okay)
                {
                    // Assumes a string result with four entries. Each flag is true only for a
                    // case-insensitive match of "True".
                    var values = (ResultToPluginStrings)response.Responses[0];
                    result.Update(values.Value[0],
                                      values.Value[1].Equals(Boolean.TrueString, StringComparison.OrdinalIgnoreCase),
                                      values.Value[2].Equals(Boolean.TrueString, StringComparison.OrdinalIgnoreCase),
                                      values.Value[3].Equals(Boolean.TrueString, StringComparison.OrdinalIgnoreCase));
                }
                // The default TimesyncInfo is cached even when the query failed.
                _parentDevice.TimesyncInfo = result;
            }

            return result;
        }

        public void SetTimesyncInfo(TimesyncInfo info)
        {
            // Replaces the cached value, so later GetTimesyncInfo calls return it without asking
            // the translator.
            _parentDevice.TimesyncInfo = info;
        }

        public void WriteToSystemLog(SystemLog.Severity severity, string message)
        {
            _parentDevice.WriteToSystemLog(severity, message);
        }

        public Device Device { get { return _parentDevice; } }

        /// <summary>
        /// Meant to be called inside of ProcessRequest().
        /// </summary>
        public ResultSetToPlugin Send(RequestSetFromPlugin requestsFromPlugin)
        {
            // Sends the results and requests collected so far first, so this request set begins a
            // new exchange.
            if (requestsFromPlugin.StartWithSetImmediate)
                SendCollectedMessagesFromPlugin(false);

            var statementId       = _statementIdStack.Peek();
            requestsFromPlugin.StatementId  = (short)statementId;
            var fullStatus        = _statements[statementId];
            fullStatus.MessageFromPlugin    = requestsFromPlugin;
            // Cleared so that the answer written by ProcessFollowupMessage can be detected below.
            fullStatus.MessageToPlugin      = null;

            var nextStatementIdToEngage = -1;
            // Unless told to end the exchange at once, the next queued statement runs first so
            // that its requests can share this exchange.
            if (!requestsFromPlugin.EndWithSetImmediate)
                nextStatementIdToEngage = GetNextStatementIdToEngage();

            if (nextStatementIdToEngage >= 0)
            {
                ProcessStatement(nextStatementIdToEngage);
            }
            else
            {
                // Nothing left to engage: this sends the parked requests and waits for the answer.
                SendCollectedMessagesFromPlugin(false);

                nextStatementIdToEngage = GetNextStatementIdToEngage();
                if (nextStatementIdToEngage >= 0)
                {
                    ProcessStatement(nextStatementIdToEngage);
                }
            }

            // Reads the stack top again; once the nested processing has unwound, it is this
            // statement again.
            var currentStatementId = _statementIdStack.Peek();
            var responses          = _statements[currentStatementId].MessageToPlugin as ResultSetToPlugin;
            if (responses == null)
            {
                // Still no answer: flushing with expectResponse set forces a wait even if nothing
                // new is pending.
                SendCollectedMessagesFromPlugin(false, true);
                responses = _statements[currentStatementId].MessageToPlugin as ResultSetToPlugin;
            }

            var status = _status;
            // An answer whose count differs from the number of requests is discarded and replaced
            // by ErrorSystemInternal statuses.
            if (responses != null && responses.Responses.Length != requestsFromPlugin.Requests.Length)
            {
                status = CompletionStatus.ErrorSystemInternal;
                responses = null;
            }
            if (responses == null)
            {
                // Each request gets a status-only result carrying the exchange outcome, such as
                // CommStatusResponseNone after a timeout, so callers can still index responses by
                // request position.
                var count = requestsFromPlugin.Requests.Length;
                var statuses = new ResultToPlugin[count];
                for (var i = 0; i < count; i++)
                    statuses[i] = new ResultToPluginJustStatus(status);
                responses = new ResultSetToPlugin((short)currentStatementId, statuses);
            }

            return responses;
        }

        public ResultToPlugin[] Send(params RequestFromPlugin[] requestsFromPlugin)
        {
            var request = new RequestSetFromPlugin(requestsFromPlugin);
            var result = Send(request);
            return result.Responses;
        }

        /// <summary>
        /// Wraps a single request and returns its only result.
        /// </summary>
        public ResultToPlugin Send(RequestFromPlugin requestFromPlugin)
        {
            var request = new RequestSetFromPlugin(new[] { requestFromPlugin });
            var result = Send(request);
            return result.Responses[0];
        }

        public ResultToPlugin Send(bool startWithSetImmediate, bool endWithSetImmediate, RequestFromPlugin requestFromPlugin)
        {
            var request = new RequestSetFromPlugin(new[] { requestFromPlugin });
            request.StartWithSetImmediate = startWithSetImmediate;
            request.EndWithSetImmediate   = endWithSetImmediate;
            var result = Send(request);
            return result.Responses[0];
        }

        /// <summary>
        /// Both flags are set, so the exchange is flushed before and after and these requests never
        /// share a message with other statements' requests.
        /// </summary>
        public ResultToPlugin[] SendImmediate(params RequestFromPlugin[] requestsFromPlugin)
        {
            var request = new RequestSetFromPlugin(requestsFromPlugin);
            request.StartWithSetImmediate = true;
            request.EndWithSetImmediate   = true;
            var result = Send(request);
            return result.Responses;
        }

        public ResultToPlugin SendImmediate(RequestFromPlugin requestFromPlugin)
        {
            return Send(true, true, requestFromPlugin);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Core of recursive tag processor is extremely sensitive to changes. The method is still readable. Leaving it alone until next refactoring.")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal void SendCollectedMessagesFromPlugin(bool finalReply, bool expectResponse = false)
        {
            // Mid-batch flushes need the statement state; only the final reply may run with
            // _statements null, after a failed start.
            if (!finalReply && _statements == null)
                throw new System.IO.InvalidDataException("Pending statements are expected to exist");

            var statementExchangeUnits = new List<StatementExchangeUnit>();
            var completeStatementIds   = new List<short>();

            if (_statements != null)
            {
                foreach (KeyValuePair<int, StatementStatus> statement in _statements)
                {
                    var status = statement.Value;
                    var response = status.MessageFromPlugin;
                    // Finished plugin results are queued for sending and marked for removal.
                    if (response is ResultFromPlugin)
                    {
                        statementExchangeUnits.Add(response);
                        completeStatementIds.Add(response.StatementId);
                    }
                    else if (finalReply)
                    {
                        // At the end of the batch, statements without a result, such as those
                        // without a processor, are answered NotSupportedRequest.
                        response = new ResultFromPluginJustStatus(CompletionStatus.NotSupportedRequest);
                        response.StatementId = (short)statement.Key;
                        statementExchangeUnits.Add(response);
                        completeStatementIds.Add(response.StatementId);
                    }
                    else if (response is RequestSetFromPlugin)
                    {
                        // A parked request set forces a wait for its answer and is cleared so it
                        // is sent only once.
                        expectResponse = true;
                        statementExchangeUnits.Add(response);
                        status.MessageFromPlugin = null;
                    }
                }

                // Mid-batch, results are not sent alone. If no request needs an answer, they stay
                // in _statements and go out with a later message.
                if (!finalReply && !expectResponse && statementExchangeUnits.Count > 0)
                {
                    completeStatementIds.Clear();
                    statementExchangeUnits.Clear();
                }
                // When every statement is finished, the results are also held back, because the
                // final reply will send them.
                if (!finalReply && completeStatementIds.Count == _statements.Count)
                {
                    completeStatementIds.Clear();
                    statementExchangeUnits.Clear();
                    expectResponse = false;
                }

                foreach (var id in completeStatementIds)
                    _statements.Remove(id);
            }

            if (finalReply)
            {
                // The final reply negates the exchange id (for example, 4 becomes -4) and frees
                // this processor for the next batch.
                _currentExchangeId *= -1;
                _isEngaged = false;
            }
            else if (statementExchangeUnits.Count > 0)
            {
                // Each message sent mid-batch gets the next exchange id, which the translator's
                // follow-up must echo.
                _currentExchangeId++;
            }

            var exchangeError = _exchangeError;
            var exchangeId = _currentExchangeId;
            var sessionId = _currentSessionId;
            // After an earlier error the previous status is kept. Otherwise the status starts as
            // ErrorSystemInternal and becomes Okay only on success.
            var exchangeStatus = exchangeError ? _status : CompletionStatus.ErrorSystemInternal;
            try
            {
                // Once an exchange error is recorded, nothing more is sent, including the final
                // reply.
                if (!exchangeError)
                {
                    if (statementExchangeUnits.Count > 0)
                    {
                        var message = new Message((short)DeviceFactory.AgreedFrameworkVersion, _deviceId, sessionId, exchangeId, statementExchangeUnits.ToArray());
                        // Reset before sending so that a signal left from an earlier follow-up
                        // cannot satisfy this wait.
                        _dataArrivedSignal.Reset();
                        _transmitter.SendMessage(message);
                    }

                    if (expectResponse)
                    {
                        // Waits at most ResponseTimeout milliseconds. Shutdown is checked first,
                        // so it takes precedence over data that arrived at the same time.
                        var signalId = System.Threading.WaitHandle.WaitAny(_dataArrivedOrShutdown, ResponseTimeout);
                        if (DeviceFactory.IsShutdown)
                            throw new ObjectDisposedException(typeof(RecursiveBatchProcessor).Name, "Shutdown.");
                        if (signalId == System.Threading.WaitHandle.WaitTimeout)
                            throw new TimeoutException("Did not receive a response from translator in the time allotted.");

                        // ProcessFollowupMessage may have set _exchangeError before signalling, in
                        // which case the status stays ErrorSystemInternal.
                        if (!_exchangeError)
                            exchangeStatus = CompletionStatus.Okay;
                    }
                    else
                    {
                        exchangeStatus = CompletionStatus.Okay;
                    }
                }
            }
            catch (Exception ex)
            {
                if (finalReply)
                    ; // leave things as they are - connected to device is in shutdown
                else
                {
                    // A failed mid-batch exchange stops further engagement and maps the exception
                    // to the status that Send hands back to the plugin.
                    _exchangeError = true;
                    if (ex is TimeoutException)
                        exchangeStatus = CompletionStatus.CommStatusResponseNone;
                    else if (ex is ObjectDisposedException)
                        exchangeStatus = CompletionStatus.Disposing;
                    else
                        exchangeStatus = CompletionStatus.ErrorSystemInternal;
                }
            }
            _status = exchangeStatus;
        }

        private int GetNextStatementIdToEngage()
        {
            var result = -1;
            // An exchange error stops engagement, so the remaining queued ids are never processed.
            if (!_exchangeError && _statementIdsToEngage.Count > 0)
                result = _statementIdsToEngage.Dequeue();

            return result;
        }

        #region IDisposable Support

        /// <summary>
        /// Disposes only the data-arrived event; the shutdown handle in the same wait array is left
        /// alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects).
                    _dataArrivedSignal?.Dispose();

                    _disposedValue = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
        #endregion
    }
}
