/*
 * Checks the host–plugin message protocol by serializing and deserializing a message that holds
 * one of each request, result and log record type. The copy is compared by diagnostic text, token
 * id and concrete type, including the requests and results nested in sets. Further tests read stop
 * markers and device ids straight from raw bytes, and check diagnostic formatting with its
 * truncation. They also cover JSON handling of native values and plugin info, and packing a
 * BitArray into bytes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MELSALIO.DataAcquisition.Udf.Plugins;
using MELSALIO.DataAcquisition.Udf.Plugins.SystemLog;
using Xunit;

namespace MELSALIO.DataAcquisition.Udf.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void EveryStatementResultAndRecordRoundTripsThroughAMessage()
        {
            // A fractional time with a non-default quality, so both the milliseconds and the
            // quality show in the diagnostic text.
            var time = new Timestamp(1765000000.25, new TimeQuality(Accuracy.UnlockedF3, Certainty.SuspectedNotGood, LeapSecond.Added).Value);
            // 250 covers a byte value above 127.
            var bytes = new byte[] { 1, 2, 250 };
            var records = new ResultFromPluginRecord[]
            {
                new LogRecordVoid(4, 99),
                new LogRecordDataSamples(time, 1, 2, 3, new[] { 1.5, -2 }),
                new LogRecordEvent(time, 1, 4, 5, 22, 3, "id", "cause", "on", "effect", "34.5"),
                new LogRecordWaveform(time, 0, 1, 2, time, 50, 0.5, -1, new short[] { 1, -1 })
            };
            // Statement positions matter, since the asserts below pick the write at 4, the request
            // set at 13, the result set at 14 and the log poll at 22. The nine-bit BitArray spans
            // two bytes.
            var statements = new StatementExchangeUnit[]
            {
                new RequestToPluginReadValue(1, "value"),
                new RequestToPluginReadTime(2, "time"),
                new RequestToPluginReadLabel(3, "label", "device"),
                new RequestToPluginSynchronizeClock(4, "clock", "UTC", true, false, true, "user", "secret"),
                new RequestToPluginWriteValue(5, "value", -2.5, "user", "secret"),
                new RequestToPluginWriteString(6, "text", "written", "user", "secret"),
                new RequestToPluginInitializeLog(7, "log"),
                new RequestToPluginGetNumberOfRecords(8, "log"),
                new RequestToPluginPollLog(9, "log", 300, true),
                new RequestToPluginUnstructured(10, "raw", bytes),
                new RequestToPluginConfigurationChanged(11, 300),
                new RequestToPluginPing(12, "ping", 2.5),
                new RequestToPluginDeviceIdentification(13, "ident"),
                new RequestSetFromPlugin(new RequestFromPlugin[]
                {
                    new RequestFromPluginModbusRead(ModbusPrimaryDataType.InputRegister, new ushort[] { 1, 2, 5 }),
                    new RequestFromPluginPingPayload(),
                    new RequestFromPluginModbusVerbatim(bytes),
                    new RequestFromPluginModbusFileRead(1, 2, 3),
                    new RequestFromPluginInfoQuery("GET a", "GET b"),
                    new RequestFromPluginModbusWrite(ModbusPrimaryDataType.HoldingRegister, 307, new short[] { 26, -1 }),
                    new RequestFromPluginLogInfo(new[] { "input" }, new[] { 4, 300 }),
                    new RequestFromPluginUnstructured(bytes),
                    new RequestFromPluginNativeRead("x", "y"),
                    new RequestFromPluginModbusBinaryRead(ModbusPrimaryDataType.Coil, 1, 3),
                    new RequestFromPluginModbusBinaryWrite(ModbusPrimaryDataType.Coil, 1, true, false, true)
                }) { StatementId = 14, StartWithSetImmediate = true },
                new ResultSetToPlugin(15, new ResultToPlugin[]
                {
                    new ResultToPluginJustStatus(CompletionStatus.NotAvailable),
                    new ResultToPluginRegisters(CompletionStatus.Okay, new short[] { 7, -7 }),
                    new ResultToPluginBytes(CompletionStatus.Okay, bytes),
                    new ResultToPluginString(CompletionStatus.Okay, "[1]"),
                    new ResultToPluginStrings(CompletionStatus.Okay, new[] { "a", "b" }),
                    new ResultToPluginCookies(CompletionStatus.Okay, new Dictionary<int, ulong> { { 4, 3UL << 32 } }),
                    new ResultToPluginUnstructured(CompletionStatus.Okay, bytes),
                    new ResultToPluginNativeValues(CompletionStatus.Okay, "1.5", "{\"Status\":11}"),
                    new ResultToPluginBinary(CompletionStatus.Okay, new BitArray(new[] { true, true, false, false, false, false, false, false, true }))
                }),
                new ResultFromPluginJustStatus(CompletionStatus.BadDevice),
                new ResultFromPluginDouble(-1.25),
                new ResultFromPluginBoolean(true),
                new ResultFromPluginString("text"),
                new ResultFromPluginTimestamp(time),
                new ResultFromPluginBytes(bytes),
                new ResultFromPluginUnstructured(bytes),
                new ResultFromPluginLogPoll(new[] { "input" }, 2, records),
                new MELSALIO.DataAcquisition.Udf.Plugins.SystemLog.Record(Severity.Warning, "logged", 1)
            };
            // The second argument is the device id, as GetDeviceId reads back in the next test.
            var message = new Message(2, 1, 42, 3, statements);

            var copy = Message.Deserialize(Message.Serialize(message));

            // Equal diagnostic strings cover every field the diagnostics print. The further
            // asserts check token ids and the concrete types of statements, nested requests,
            // nested results and records.
            Assert.Equal(message.ToDiagnosticString(), copy.ToDiagnosticString());
            Assert.Equal(statements.Select(s => s.TokenId), copy.Statements.Select(s => s.TokenId));
            Assert.Equal(statements.Select(s => s.GetType()), copy.Statements.Select(s => s.GetType()));
            Assert.Equal(((RequestSetFromPlugin)statements[13]).Requests.Select(r => r.GetType()), ((RequestSetFromPlugin)copy.Statements[13]).Requests.Select(r => r.GetType()));
            Assert.Equal(((ResultSetToPlugin)statements[14]).Responses.Select(r => r.GetType()), ((ResultSetToPlugin)copy.Statements[14]).Responses.Select(r => r.GetType()));
            Assert.Equal(records.Select(r => r.GetType()), ((ResultFromPluginLogPoll)copy.Statements[22]).Records.Select(r => r.GetType()));
            var write = (RequestToPluginWriteValue)copy.Statements[4];
            // User and password are carried through the message, not dropped.
            Assert.Equal(new[] { "user", "secret" }, new[] { write.User, write.Password });
            Assert.Contains("{12 ?Png ping 2.5}", copy.ToDiagnosticString());
            // The timestamp prints to the millisecond, followed by its quality after a slash.
            Assert.Contains("2025-12-06 05:46:40.250/1070107", copy.ToDiagnosticString());

            // Null payloads survive serialization: the unstructured request prints no payload, and
            // the nested one comes back as an empty array rather than null.
            var empty = Message.Deserialize(Message.Serialize(new Message(2, 1, 42, 3, new StatementExchangeUnit[]
            {
                new RequestToPluginUnstructured(1, "raw", null),
                new RequestSetFromPlugin(new RequestFromPlugin[] { new RequestFromPluginUnstructured((byte[])null) })
            })));
            Assert.Contains("{1 ?Uns raw}", empty.ToDiagnosticString());
            Assert.Empty(((RequestFromPluginUnstructured)((RequestSetFromPlugin)empty.Statements[1]).Requests[0]).Value);
            // Null samples or waveform points print as an empty list.
            Assert.EndsWith("[]}", new LogRecordDataSamples(time, null).ToDiagnosticString());
            Assert.EndsWith("[]}", new LogRecordWaveform(time, 0, 1, 2, time, 50, 0.5, -1, null).ToDiagnosticString());

            // Diagnostic text shows at most 256 bytes; a longer payload ends with "...", while
            // exactly 256 shows them all with no marker.
            var shown = string.Concat(Enumerable.Repeat(" 0", 256));
            Assert.EndsWith("Okay" + shown + "...}", new ResultToPluginUnstructured(CompletionStatus.Okay, new byte[258]).ToDiagnosticString());
            Assert.EndsWith("Okay" + shown + "}", new ResultToPluginUnstructured(CompletionStatus.Okay, new byte[256]).ToDiagnosticString());
            Assert.Equal("{?vrb" + shown + "...}", new RequestFromPluginModbusVerbatim(new byte[258]).ToDiagnosticString());
        }

        [Fact]
        public void StopMessageAndDeviceIdAreReadFromRawBytes()
        {
            // A stop message is recognized from its serialized bytes without deserializing, and it
            // prints an empty statement list.
            Assert.True(Message.IsStopMessage(Message.Serialize(Message.GetStopMessage(2))));
            Assert.EndsWith("[]", Message.GetStopMessage(2).ToDiagnosticString());
            var bytes = Message.Serialize(new Message(2, 513, 1, 1, new StatementExchangeUnit[0]));
            // An ordinary message with device id 513 is not a stop message, nor are four zero
            // bytes.
            Assert.False(Message.IsStopMessage(bytes));
            Assert.False(Message.IsStopMessage(new byte[4]));
            // The device id is read from the raw bytes, and the first four bytes hold the total
            // message length.
            Assert.Equal(513, Message.GetDeviceId(bytes));
            Assert.Equal(bytes.Length, System.BitConverter.ToInt32(bytes, 0));
        }

        [Fact]
        public void ValuesAsText()
        {
            // Each native value is JSON text: a number, a string with its quotes stripped, and
            // null.
            var values = new ResultToPluginNativeValues(CompletionStatus.Okay, "12.5", "\"text\"", "null");
            Assert.Equal(12.5, values.GetValue<double>(0));
            Assert.Equal("text", values.GetValue(1));
            Assert.Null(values.GetValue(2));
            Assert.Equal(CompletionStatus.Okay, values.GetStatus(1));

            // PluginInfo round-trips through JSON with all four fields.
            var info = PluginInfo.FromJson(new PluginInfo { PluginAssemblyName = "a.dll", AdaptorPipeName = "in", PluginPipeName = "out", FrameworkVersion = 2 }.ToJson());
            Assert.Equal(new object[] { "a.dll", "in", "out", 2 }, new object[] { info.PluginAssemblyName, info.AdaptorPipeName, info.PluginPipeName, info.FrameworkVersion });

            // The arguments are values, hex or decimal, minimum width and separator; hex bytes are
            // zero-padded to two digits, and a null array prints "[null]".
            Assert.Equal("24,3,255", DiagnosticsUtilities.PrintNumericArray(new[] { 24, 3, 255 }, false, 1, ','));
            Assert.Equal("0a ff", DiagnosticsUtilities.PrintNumericArray(new byte[] { 10, 255 }, true, 2, ' '));
            Assert.Equal("[null]", DiagnosticsUtilities.PrintNumericArray(null, true, 2, ' '));
            // Bytes outside printable text, here 0, 13 and 10, print as dots.
            Assert.Equal("a.b..", DiagnosticsUtilities.PrintAsString(new byte[] { 97, 0, 98, 13, 10 }));
            // The short form ends with an apostrophe and a two-digit year, then the time with or
            // without milliseconds.
            Assert.EndsWith("'26 08:21:12.500", DiagnosticsUtilities.TimestampToShortString(new System.DateTime(2026, 12, 9, 8, 21, 12, 500), true));
            Assert.EndsWith("'26 08:21:12", DiagnosticsUtilities.TimestampToShortString(new System.DateTime(2026, 12, 9, 8, 21, 12, 500), false));

            // With bits 0, 2, 3 and 8 set, byte 0 is 1 + 4 + 8 = 13 and byte 1 is 1. With true,
            // bit order within each byte is reversed, giving 0b10110000 = 176 and 0b10000000 =
            // 128; nine bits need two bytes.
            var bits = new BitArray(new[] { true, false, true, true, false, false, false, false, true });
            Assert.Equal(new byte[] { 13, 1 }, bits.ToBytes());
            Assert.Equal(new byte[] { 176, 128 }, bits.ToBytes(true));
            Assert.Equal(2, BitArrayExtension.BytesRequired(9));
        }

        [Fact]
        public void NativeValuesWithAStatusObjectAnswerThatStatus()
        {
            // A JSON object with a Status answers that status (11 gives ErrorDevice) and no value.
            // An object without Status, and text that isn't JSON, both answer ErrorSystemInternal.
            var values = new ResultToPluginNativeValues(CompletionStatus.Okay, "{\"Status\":11}", "{\"Value\":1}", "not json", "\"text\"");
            Assert.Equal(CompletionStatus.ErrorDevice, values.GetStatus(0));
            Assert.Null(values.GetValue(0));
            Assert.Equal(CompletionStatus.ErrorSystemInternal, values.GetStatus(1));
            Assert.Equal(CompletionStatus.ErrorSystemInternal, values.GetStatus(2));
            int number;
            // TryGetValue reports the same ErrorDevice, and a string that can't become an int
            // answers ErrorDriver, while GetValue<int> throws FormatException instead.
            Assert.Equal(CompletionStatus.ErrorDevice, values.TryGetValue(0, out number));
            Assert.Equal(CompletionStatus.ErrorDriver, values.TryGetValue(3, out number));
            Assert.Throws<System.FormatException>(() => values.GetValue<int>(3));
        }
    }
}
