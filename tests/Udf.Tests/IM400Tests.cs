/*
 * Runs the IM400 plugin end to end through a started host over a device whose registers, settings
 * and cookies the tests read and change. It also drives the event-log tag processor and its static
 * helpers directly. In the host tests each assertion depends on the state left by the requests
 * before it, so their order matters. The direct tests set the processor's event counters by hand,
 * feed it raw 12-register event slots, and check pairing, timestamp carries and cause/effect
 * texts.
 */
using System;
using System.Linq;
using MELSALIO.DataAcquisition.DeviceDrivers.VigilohmIM400;
using MELSALIO.DataAcquisition.Udf.Plugins;
using Xunit;

namespace MELSALIO.DataAcquisition.Udf.Tests
{
    public class IM400Tests
    {
        /// <summary>
        /// One shared count request with token 1, sent again at each step so reads can be compared.
        /// </summary>
        private static readonly RequestToPluginReadValue ReadCount = new RequestToPluginReadValue(1, "PowerCycleCount");

        [Fact]
        public void PowerCycleCountAnswersTheCountAndAChangedCountSynchronizesTheClockUnlessTheHostSaysNo()
        {
            var device = Hosts.Device();
            // Seeds the count registers from 2005; setting 1 and 3 there later moves the count
            // from 65538 to 65539.
            Hosts.Set(device, 2005, 1, 2);
            using (var host = Hosts.Start(Hosts.IM400, device))
            {
                // With 1 and 2 set from 2005, the count reads as 1 × 65536 + 2 = 65538.
                Assert.Equal(65538, Hosts.Result<ResultFromPluginDouble>(host.Request(ReadCount)).Value);
                // An explicit clock sync writes the clock block starting at register 307; removing
                // 307 afterwards lets each later step show whether another write happened.
                host.Request(Hosts.Sync("clock", "UTC", false));
                Assert.True(device.Registers.Remove(307));

                // With the host setting answered "No", reading the count leaves the clock
                // unwritten.
                device.Settings["Nom.CustomProperty1"] = "No";
                host.Request(ReadCount);
                Assert.False(device.Registers.ContainsKey(307));

                // With "Yes", the next read writes the clock again, though the count is still
                // 65538.
                device.Settings["Nom.CustomProperty1"] = "Yes";
                host.Request(ReadCount);
                Assert.True(device.Registers.Remove(307));

                // A further read with the count unchanged writes nothing; only once the count
                // moves to 65539 does a read write the clock again.
                host.Request(ReadCount);
                Assert.False(device.Registers.ContainsKey(307));
                Hosts.Set(device, 2005, 1, 3);
                Assert.Equal(65539, Hosts.Result<ResultFromPluginDouble>(host.Request(ReadCount)).Value);
                Assert.True(device.Registers.ContainsKey(307));
            }
        }

        [Fact]
        public void ClockIsNotReadAndIsSynchronizedFromTheTimesyncInfoOrAnswersBadDevice()
        {
            var device = Hosts.Device();
            using (var host = Hosts.Start(Hosts.IM400, device))
            {
                // The plugin does not serve reads of the clock tag.
                Assert.Equal(CompletionStatus.RequestNotHandled, Hosts.Status(host.Request(new RequestToPluginReadValue(1, "clock"))));

                // This sync request is answered Okay yet writes nothing to register 307, unlike
                // the one Hosts.Sync builds below.
                Assert.Equal(CompletionStatus.Okay, Hosts.Status(host.Request(new RequestToPluginSynchronizeClock(1, "clock", "UTC", false, false, true, null, null))));
                Assert.False(device.Registers.ContainsKey(307));

                Assert.Equal(CompletionStatus.Okay, Hosts.Status(host.Request(Hosts.Sync("clock", "UTC", false))));
                var now = DateTime.UtcNow;
                // 307 holds the two-digit year, 308 the month in the high byte and day in the low
                // byte, and 309 the hour and minute the same way. 310 holds milliseconds within
                // the minute, so dividing by 1000 gives seconds. The ushort cast reads 310 as
                // unsigned, since values past 32767 occur late in each minute, and the 5-second
                // window absorbs the delay since the write.
                Assert.Equal(now.Year % 100, device.Registers[307]);
                Assert.Equal((now.Month << 8) + now.Day, device.Registers[308]);
                Assert.InRange((now - new DateTime(now.Year, now.Month, now.Day, device.Registers[309] >> 8, device.Registers[309] & 0xFF,
                    (ushort)device.Registers[310] / 1000)).TotalSeconds, 0, 5);

                // An unknown time zone name makes the sync answer BadDevice.
                Assert.Equal(CompletionStatus.BadDevice, Hosts.Status(host.Request(Hosts.Sync("clock", "No/SuchZone", true))));
            }
        }

        [Fact]
        public void EventLogAnswersTheNewRecordsWithTheirTextsAndTheHostKeepsTheCookie()
        {
            var device = Hosts.Device();
            var poll = new RequestToPluginPollLog(1, "Event Log", 60, false);
            using (var host = Hosts.Start(Hosts.IM400, device))
            {
                // The log is initialized before its first poll; that poll then answers the three
                // records already in the device.
                Assert.Equal(CompletionStatus.Okay, Hosts.Status(host.Request(new RequestToPluginInitializeLog(1, "Event Log"))));
                var records = Hosts.Result<ResultFromPluginLogPoll>(host.Request(poll)).Records.Cast<LogRecordEvent>().ToArray();
                Assert.Equal(new[] { "Resistance reached 218 kohms", "Nominal", "Power failure or power cycle" }, records.Select(r => r.CauseValue));
                Assert.Equal(new[] { "Active", "Inactive", "Inactive" }, records.Select(r => r.EffectValue));
                Assert.Equal(new[] { "10002", "10002", "10040" }, records.Select(r => r.EventId));
                Assert.Equal(new[] { 1, 1, 3 }, records.Select(r => r.CorrelationId));
                // The first record's packed date and time decode to millisecond precision.
                Assert.Equal(new DateTime(2026, 12, 9, 8, 21, 12, 500), records[0].Timestamp.Value);
                // Bits 32–47 of cookie 4 hold 3 once three records have been answered.
                Assert.Equal(3UL << 32, device.Cookies[4] & 0xFFFF00000000);

                // A repeat poll with no new events answers null Records, not an empty list.
                Assert.Null(Hosts.Result<ResultFromPluginLogPoll>(host.Request(poll)).Records);

                // Rewrites the registers from 0x4E1C and fills a fourth slot at 0x4E46, which is
                // 0x4E22 + 3 × 12, the slot after the three known records.
                Hosts.Set(device, 0x4E1C, 0, 0, 0, 4, 0, 4, 1);
                Hosts.Set(device, 0x4E46, 4, 26, 0x0C0A, 0x0800, 0, 0x2400, 0, 0, 0, 0, 0, 5);
                // Only the new record comes back, and nothing remains to be read.
                var incremental = Hosts.Result<ResultFromPluginLogPoll>(host.Request(poll));
                var record = Assert.IsType<LogRecordEvent>(Assert.Single(incremental.Records));
                Assert.Equal("Injection Disabled", record.CauseValue);
                Assert.Equal(0, incremental.NumberOfRemainingRecords);
            }
        }

        [Fact]
        public void OtherTagsFallToTheDefaultProcessor()
        {
            using (var host = Hosts.Start(Hosts.IM400, Hosts.Device()))
            {
                // A tag the IM400 processors don't claim is answered by the default processor with
                // NotSupportedGeneral.
                Assert.Equal(CompletionStatus.NotSupportedGeneral, Hosts.Status(host.Request(new RequestToPluginReadValue(1, "Insulation Resistance"))));
            }
        }

        [Fact]
        public void EventCountAndStartAddressForAFirstAndALaterPoll()
        {
            // With LastKnownEventNumber left at its default, the first poll reads all five events
            // from slot 0 at 0x4E22.
            var log = new TagProcessorEventLog("Event Log") { ActualNumberOfEvents = 5, MostRecentEventNumber = 5, FirstEventEntryNumber = 1 };
            Assert.Equal(new[] { 5, 0x4E22 }, Pair(log));
            // With event numbers 51 to 70, the expected count is 40 and the read starts 20 slots
            // of 12 registers past 0x4E22.
            log.MostRecentEventNumber = 70;
            log.FirstEventEntryNumber = 51;
            Assert.Equal(new[] { 40, 0x4E22 + 20 * 12 }, Pair(log));
            log.MostRecentEventNumber = 5;
            log.FirstEventEntryNumber = 1;
            // A last known number of 3 leaves events 4 and 5: the count is 5 − 3 = 2, starting 3
            // slots in.
            log.LastKnownEventNumber = 3;
            Assert.Equal(new[] { 2, 0x4E22 + 3 * 12 }, Pair(log));
            // The request built for the poll is one Modbus read at that same start address.
            Assert.Equal(new[] { 0x4E22 + 3 * 12 }, log.GetNewRecordRequest().Cast<RequestFromPluginModbusRead>().Select(r => (int)r.Blocks[0].StartAddress));
            // When the last known number equals the most recent one, there is nothing to read.
            log.LastKnownEventNumber = 5;
            Assert.Equal(0, Pair(log)[0]);
        }

        [Fact]
        public void AClosingEventIsPairedWithItsPrimaryEventAndDroppedWithoutIt()
        {
            // The fake device wraps the bare driver, so the processor can be fed register blocks
            // directly, and PrimaryEventCause shows pending pairings.
            var im400 = new DeviceIM400(1);
            var device = new FakeDevice(Hosts.Device(), im400) { TimesyncInfo = new TimesyncInfo("UTC", false, false, false) };
            // PendingEventCount of 2 lets one block carry two event slots.
            var log = new TagProcessorEventLog("Event Log") { PendingEventCount = 2 };
            // A closing event slot alone has no primary to pair with and yields no record.
            short[] closing = { 2, 26, 0x0C09, 0x0930, 0, 0x2100, 0, 0, 0, 0, 0, 2 };
            Assert.Empty(log.GetRecordFromValidBlock(device, closing));

            // 0xE400 − 0x10000 stores the word 0xE400 as the negative short with the same bits,
            // since a short literal can't exceed 32767.
            short[] primary = { 1, 26, 0x0C09, 0x0815, 0, 0x0100, 0, 0, 0, 0x4754, 0xE400 - 0x10000, 1 };
            // Primary then closing gives two records, with event types 22 and 38, that share the
            // primary's event id; the pairing leaves no cause pending.
            var records = log.GetRecordFromValidBlock(device, primary.Concat(closing).ToArray()).Cast<LogRecordEvent>().ToArray();
            Assert.Equal(new[] { 22u, 38u }, records.Select(r => r.EventType));
            Assert.Equal(new[] { "10001", "10001" }, records.Select(r => r.EventId));
            Assert.Empty(im400.PrimaryEventCause);

            // An all-zero slot ahead of the primary is skipped without producing a record.
            var afterEmptySlot = log.GetRecordFromValidBlock(device, new short[12].Concat(primary).ToArray()).Cast<LogRecordEvent>();
            Assert.Equal(new[] { "10001" }, afterEmptySlot.Select(r => r.EventId));
        }

        [Fact]
        public void EventTimestampCarriesSecondMinuteAndHourOverflows()
        {
            var utc = new TimesyncInfo("UTC", false, false, false);
            // Minute 59 (0x3B) of hour 23 (0x17) plus 60000 ms carries into midnight of the next
            // day.
            Assert.Equal(new DateTime(2026, 12, 10, 0, 0, 0), TagProcessorEventLog.GetEventTimestamp(utc, new ushort[] { 26, 0x0C09, 0x173B, 60000 }).Value);
            // Minute 60 (0x3C) carries into the next hour, and 1000 ms becomes one second.
            Assert.Equal(new DateTime(2026, 12, 9, 9, 0, 1), TagProcessorEventLog.GetEventTimestamp(utc, new ushort[] { 26, 0x0C09, 0x083C, 1000 }).Value);
            // Hour 24 (0x18) on 31 December (0x0C1F) is answered with Bad certainty instead of a
            // date.
            Assert.Equal(Certainty.Bad, TagProcessorEventLog.GetEventTimestamp(utc, new ushort[] { 26, 0x0C1F, 0x1800, 0 }).Quality.Certainty);
        }

        [Fact]
        public void CauseAndEffectTexts()
        {
            // The last two words hold a float that the preventive alarm's text shows in kohms, 50
            // here. The transient alarm's cause is empty, and the overvoltage cause is fixed text.
            var value = new ushort[] { 0, 0, 0x4743, 0x5000 };
            Assert.Equal("Resistance reached 50 kohms", TagProcessorEventLog.GetEventCauseValue((ushort)EventCode.PreventiveInsulationAlarm, value));
            Assert.Equal(string.Empty, TagProcessorEventLog.GetEventCauseValue((ushort)EventCode.TransientInsulationAlarm, value));
            Assert.Equal("Transient", TagProcessorEventLog.GetEventEffectValue((ushort)EventCode.TransientInsulationAlarm));
            Assert.Equal("Acknowledged", TagProcessorEventLog.GetEventEffectValue((ushort)EventCode.PreventiveAcknowledgedInsulationAlarm));
            Assert.Equal("Preventive Over Voltage", TagProcessorEventLog.GetEventCauseValue((ushort)EventCode.PreventiveOvervoltage, value));
            // Code 99 has no entry and answers "unknown" for both cause and effect.
            Assert.Equal("unknown", TagProcessorEventLog.GetEventCauseValue(99, value));
            Assert.Equal("unknown", TagProcessorEventLog.GetEventEffectValue(99));
        }

        /// <summary>
        /// Turns the count/address pair into an array, so one assertion checks both values.
        /// </summary>
        private static int[] Pair(TagProcessorEventLog log)
        {
            var pair = log.GetEventCountAndEventStartAddress();
            return new[] { pair.Key, pair.Value };
        }
    }
}
