/*
 * Drives a plug-in through HostExchange from the host side and checks how the runtime behaves on
 * the wire: the start answer, grouping of device requests within one message, stop and restart,
 * error and default answers, host callbacks, configuration and clock pushes, test mode, and host
 * answers that are mismatched or never come. Most tests start either the IM400 driver or the
 * TestFactory plug-in on a fresh simulated device through Hosts.Start, then send one statement
 * with host.Request and read the final message. The lower-level tests send Message objects through
 * host.Transmitter and play the host side of each exchange by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELSALIO.DataAcquisition.DeviceDrivers.VigilohmIM400;
using MELSALIO.DataAcquisition.HostStandIn;
using MELSALIO.DataAcquisition.Udf.Plugins;
using MELSALIO.DataAcquisition.Udf.Plugins.SystemLog;
using Xunit;

namespace MELSALIO.DataAcquisition.Udf.Tests
{
    public class RuntimeTests
    {
        [Fact]
        public void StartAnswersTheFactoryAndTheSmallerFrameworkVersionOrTheError()
        {
            using (var host = Hosts.Start(Hosts.TestPlugin, Hosts.Device()))
            {
                // The start answer is JSON, and the test plug-in declares framework version 1, so
                // that is the version expected back.
                var answer = PluginInfo.FromJson(host.StartAnswer);
                Assert.Equal("Okay", answer.Status);
                Assert.Equal(typeof(TestFactory).FullName, answer.PluginDeclaration);
                Assert.Equal(1, answer.FrameworkVersion);
            }
            // This host is built directly, not through Hosts.Start, because that helper asserts a
            // transmitter and a failed start leaves it null. The assembly holding HostExchange has
            // no DeviceFactory subclass to load.
            using (var host = new HostExchange(typeof(HostExchange).Assembly.Location, Hosts.Device(), null))
            {
                var answer = PluginInfo.FromJson(host.StartAnswer);
                Assert.Equal("Error", answer.Status);
                Assert.Contains("holds no DeviceFactory", answer.Details);
                Assert.Null(host.Transmitter);
            }
        }

        [Fact]
        public void StatementsOfOneMessageExchangeTheirDeviceRequestsTogether()
        {
            using (var host = Hosts.Start(Hosts.IM400, Hosts.Device()))
            {
                // This message uses session 77 and exchange 1, and its two statements, with ids 1
                // and 2, both need device data.
                host.Transmitter.SendMessage(new Message(2, 1, 77, 1, new StatementExchangeUnit[]
                {
                    new RequestToPluginReadValue(1, "PowerCycleCount"),
                    new RequestToPluginDeviceIdentification(2, "Identification")
                }));
                // The plug-in answers with one exchange message that holds a request set per
                // statement, so the device requests of both statements travel in a single round
                // trip.
                var exchange = Message.Deserialize(host.Transmitter.ReceiveFrame());
                var sets = exchange.Statements.Cast<RequestSetFromPlugin>().ToArray();
                Assert.Equal(new short[] { 1, 2 }, sets.Select(s => s.StatementId));
                Assert.Equal(77, exchange.SessionId);
                // The host side answers on the plug-in's exchange id. It replies to every request
                // through the simulated device and keeps each set's statement id.
                host.Transmitter.SendMessage(new Message(2, 1, 77, exchange.ExchangeId, sets.Select(s =>
                    (StatementExchangeUnit)new ResultSetToPlugin(s.StatementId, s.Requests.Select(host.Device.Answer).ToArray())).ToArray()));

                var final = Message.Deserialize(host.Transmitter.ReceiveFrame());
                // The final message comes only after all sets are answered. It is marked by a
                // negative exchange id and still carries session 77.
                Assert.True(final.ExchangeId < 0);
                Assert.Equal(77, final.SessionId);
                // The results are sorted by statement id, so the test does not depend on their
                // order in the message.
                var results = final.Statements.OrderBy(s => s.StatementId).ToArray();
                // The 7 comes from the values 0 and 7 that Hosts.Device writes from register 2005.
                Assert.Equal(7, Assert.IsType<ResultFromPluginDouble>(results[0]).Value);
                Assert.Contains("IMD-IM400", Assert.IsType<ResultFromPluginString>(results[1]).Value);
            }
        }

        [Fact]
        public void StopShutsThePluginDownAndALaterStartServesAgain()
        {
            // The loop runs twice because the shutdown state is static: the second pass checks
            // that a new start clears what the first pass's Stop set.
            for (var run = 0; run < 2; run++)
            {
                using (var host = Hosts.Start(Hosts.IM400, Hosts.Device()))
                {
                    Assert.False(DeviceFactory.IsShutdown);
                    Assert.Equal(7, Hosts.Result<ResultFromPluginDouble>(host.Request(new RequestToPluginReadValue(1, "PowerCycleCount"))).Value);
                    host.Stop();
                    Assert.True(DeviceFactory.IsShutdown);
                    // WaitOne(0) checks that the signal is already set, without blocking.
                    Assert.True(DeviceFactory.ShutdownSignal.WaitOne(0));
                }
            }
        }

        [Fact]
        public void ATagProcessorThatThrowsIsLoggedAndAnswersErrorPluginInternal()
        {
            using (var host = Hosts.Start(Hosts.TestPlugin, Hosts.Device()))
            {
                // The "throw" tag makes TestProcessor raise an exception whose message is checked
                // below.
                var final = host.Request(new RequestToPluginReadValue(1, "throw"));
                Assert.Equal(CompletionStatus.ErrorPluginInternal, Hosts.Status(final));
                // Exactly one log record is expected, so the failure is logged once and nothing
                // else is logged.
                var record = Assert.Single(host.LogRecords);
                Assert.Equal(Severity.Error, record.Severity);
                Assert.Contains("broken tag", record.Message);
            }
        }

        [Fact]
        public void PingCallsTheHostBackAndAnswersPong()
        {
            using (var host = Hosts.Start(Hosts.IM400, Hosts.Device()))
            {
                // Asking for 3 callbacks gives three host calls, numbered 1 to 3.
                var final = host.Request(new RequestToPluginPing(1, "Ping", 3));
                Assert.Equal("PONG Ping: [1][2][3]", Hosts.Result<ResultFromPluginString>(final).Value);
                // The numbering continues on the same host, and a count of 0.999 is answered with
                // a single call, numbered 4.
                Assert.Equal("PONG Ping: [4]", Hosts.Result<ResultFromPluginString>(host.Request(new RequestToPluginPing(1, "Ping", 0.999))).Value);
            }
        }

        [Fact]
        public void DeviceIdentificationAnswersTheObjectsAsJsonOrAMalformedAnswer()
        {
            using (var host = Hosts.Start(Hosts.IM400, Hosts.Device()))
            {
                var final = host.Request(new RequestToPluginDeviceIdentification(1, "Identification"));
                // Identification objects 0 to 2 of the simulated device appear under these three
                // property names, in that order.
                Assert.Equal("{\"VendorName\":\"Schneider Electric\",\"ProductCode\":\"IMD-IM400\",\"MajorMinorRevision\":\"V3.2.1\"}",
                    Hosts.Result<ResultFromPluginString>(final).Value);

                // The host side now replies with a fixed byte block, which the plug-in must reject
                // as an incorrect response block.
                host.Answer = request => new ResultToPluginBytes(CompletionStatus.Okay, new byte[] { 43, 14, 1, 0x81, 0, 0, 1, 0, 9, 65 });
                final = host.Request(new RequestToPluginDeviceIdentification(1, "Identification"));
                Assert.Equal(CompletionStatus.RESPONSE_BLOCK_INCORRECT, Hosts.Status(final));

                // With no identification objects, the answer is an empty JSON object rather than
                // an error.
                host.Device.Identification.Clear();
                // This puts the simulated device back as the responder for later requests.
                host.Answer = host.Device.Answer;
                Assert.Equal("{}", Hosts.Result<ResultFromPluginString>(host.Request(new RequestToPluginDeviceIdentification(1, "Identification"))).Value);
            }
        }

        [Fact]
        public void ConfigurationAndClockSettingsReachTheDeviceAndAreAskedWhileItHasNone()
        {
            // These settings override the defaults of Hosts.Device before the host starts, so the
            // device's clock query finds a local Paris zone.
            var device = Hosts.Device();
            device.Settings["TimesyncInfo.TimeZoneId"] = "Europe/Paris";
            device.Settings["TimesyncInfo.InLocalTime"] = "True";
            using (var host = Hosts.Start(Hosts.TestPlugin, device))
            {
                var queries = new List<string>();
                // The device's responder is wrapped to record every info query the plug-in sends,
                // and each request is still answered as normal.
                host.Answer = request =>
                {
                    queries.AddRange((request as RequestFromPluginInfoQuery)?.Queries ?? new string[0]);
                    return device.Answer(request);
                };
                // The runtime has no setup count yet, so it asks the device for its SetupCount
                // setting, which is 3.
                Assert.Equal(3, Hosts.Result<ResultFromPluginDouble>(host.Request(new RequestToPluginReadValue(1, "setup"))).Value);
                // The settings InLocalTime True and WithDst False give the LocalNoDst method.
                Assert.Equal("Europe/Paris LocalNoDst", Hosts.Result<ResultFromPluginString>(host.Request(new RequestToPluginReadValue(1, "timesync"))).Value);
                // Each value is asked once: the setup count first, then the four clock settings in
                // this order.
                Assert.Equal(new[] { "GET SetupCount", "GET TimesyncInfo.TimeZoneId", "GET TimesyncInfo.InLocalTime", "GET TimesyncInfo.WithDst", "GET TimesyncInfo.DoNotExecute" }, queries);

                queries.Clear();
                // The host pushes a setup count of 9 and then a UTC clock, so the runtime holds
                // both values without asking.
                Assert.Equal(CompletionStatus.Okay, Hosts.Status(host.Request(new RequestToPluginConfigurationChanged(1, 9))));
                host.Request(Hosts.Sync("timesync", "UTC", false));
                Assert.Equal(9, Hosts.Result<ResultFromPluginDouble>(host.Request(new RequestToPluginReadValue(1, "setup"))).Value);
                Assert.Equal("UTC Utc", Hosts.Result<ResultFromPluginString>(host.Request(new RequestToPluginReadValue(1, "timesync"))).Value);
                // After the pushes, the plug-in sends no further info query.
                Assert.Empty(queries);
            }
        }

        [Fact]
        public void UnclaimedTagsAndUnservedRequestTypesGetTheDefaultAnswers()
        {
            using (var host = Hosts.Start(Hosts.TestPlugin, Hosts.Device()))
            {
                // TestDevice returns no processor for "unclaimed", which gives NotSupportedGeneral
                // for both value reads and label reads.
                Assert.Equal(CompletionStatus.NotSupportedGeneral, Hosts.Status(host.Request(new RequestToPluginReadValue(1, "unclaimed"))));
                Assert.Equal(CompletionStatus.NotSupportedGeneral, Hosts.Status(host.Request(new RequestToPluginReadLabel(1, "unclaimed", "device"))));
                // TestProcessor overrides only ReadValue, so an unstructured request on a claimed
                // tag gets NotSupportedRequest.
                Assert.Equal(CompletionStatus.NotSupportedRequest, Hosts.Status(host.Request(new RequestToPluginUnstructured(1, "setup", new byte[] { 1 }))));
                // A processor factory that throws gives NotSupportedRequest, and the answer still
                // carries the request's statement id 5.
                var final = host.Request(new RequestToPluginReadValue(5, "unbuildable"));
                Assert.Equal(new object[] { (short)5, CompletionStatus.NotSupportedRequest }, new object[] { final.Statements[0].StatementId, Hosts.Status(final) });
            }
        }

        [Fact]
        public void TestModeRunsTheTagProcessorAgainstTheCallersDevice()
        {
            var device = new DeviceIM400(1);
            var request = new RequestToPluginReadValue(1, "PowerCycleCount");
            // Running test mode before Initialize throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => device.ProcessTestModeRequest(request, new FakeDevice(Hosts.Device(), device)));

            // After Initialize, the tag processor reads through the FakeDevice passed in, which
            // answers from a simulated device without any host.
            device.Initialize(null);
            var result = device.ProcessTestModeRequest(request, new FakeDevice(Hosts.Device(), device));
            Assert.Equal(7, Assert.IsType<ResultFromPluginDouble>(result).Value);
        }

        [Fact]
        public void AnAnswerWithAnotherExchangeIdIsAnsweredWithAnEmptyMessage()
        {
            using (var host = Hosts.Start(Hosts.IM400, Hosts.Device()))
            {
                host.Transmitter.SendMessage(new Message(2, 1, 5, 1, new StatementExchangeUnit[] { new RequestToPluginReadValue(1, "PowerCycleCount") }));
                var exchange = Message.Deserialize(host.Transmitter.ReceiveFrame());
                var set = (RequestSetFromPlugin)exchange.Statements[0];
                // The reply uses an exchange id one higher than the plug-in's, so it matches no
                // waiting request.
                host.Transmitter.SendMessage(new Message(2, 1, 5, (short)(exchange.ExchangeId + 1),
                    new StatementExchangeUnit[] { new ResultSetToPlugin(set.StatementId, set.Requests.Select(host.Device.Answer).ToArray()) }));

                // Instead of a result, the plug-in answers with an empty message on its own
                // exchange id and the same session.
                var answer = Message.Deserialize(host.Transmitter.ReceiveFrame());
                Assert.Empty(answer.Statements);
                Assert.Equal(exchange.ExchangeId, answer.ExchangeId);
                Assert.Equal(5, answer.SessionId);
            }
        }

        [Fact]
        public void AHostThatStopsOrNeverAnswersMidRequestGivesTheWaitingProcessorDisposingOrATimeout()
        {
            // Held is static and can still be set from an earlier run, so it is reset before each
            // part.
            TestFactory.Held.Reset();
            using (var host = Hosts.Start(Hosts.TestPlugin, Hosts.Device()))
            {
                // The "hold" tag falls to TestProcessor's default branch, which sends one Modbus
                // read and blocks until the host side answers.
                host.Transmitter.SendMessage(new Message(2, 1, 9, 1, new StatementExchangeUnit[] { new RequestToPluginReadValue(1, "hold") }));
                Assert.IsType<RequestSetFromPlugin>(Message.Deserialize(host.Transmitter.ReceiveFrame()).Statements[0]);
                // Stopping while the read waits ends the read with Disposing. The 10 s wait bounds
                // the test if the read never ends.
                host.Stop();
                Assert.True(TestFactory.Held.WaitOne(10000));
                Assert.Equal(CompletionStatus.Disposing, TestFactory.HeldStatus);
            }

            TestFactory.Held.Reset();
            // The response timeout is cut to 300 ms, so the unanswered read soon ends with
            // CommStatusResponseNone.
            RecursiveBatchProcessor.ResponseTimeout = 300;
            try
            {
                using (var host = Hosts.Start(Hosts.TestPlugin, Hosts.Device()))
                {
                    host.Transmitter.SendMessage(new Message(2, 1, 8, 1, new StatementExchangeUnit[] { new RequestToPluginReadValue(1, "hold") }));
                    Assert.IsType<RequestSetFromPlugin>(Message.Deserialize(host.Transmitter.ReceiveFrame()).Statements[0]);
                    Assert.True(TestFactory.Held.WaitOne(10000));
                    Assert.Equal(CompletionStatus.CommStatusResponseNone, TestFactory.HeldStatus);
                }
            }
            finally
            {
                // ResponseTimeout is static, so it is set back to 60000 ms even when an assertion
                // fails.
                RecursiveBatchProcessor.ResponseTimeout = 60000;
            }
        }
    }
}
