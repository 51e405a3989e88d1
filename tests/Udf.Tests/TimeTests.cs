/*
 * Checks time handling. Timestamp is built from device clock components under each TimesyncInfo
 * method, and TimeQuality packs and unpacks its parts. Unix time converts both ways, and each
 * TimesyncInfo gives a device clock value. Invalid components or unknown zones give Bad certainty.
 * The library diagnostics tags are also checked, as is the packing of a timestamp into six
 * registers. Paris serves as the zone because its summer offset differs from its base offset, so
 * the three methods give different values.
 */
using System;
using MELSALIO.DataAcquisition.Udf.Common;
using MELSALIO.DataAcquisition.Udf.Plugins;
using Xunit;

namespace MELSALIO.DataAcquisition.Udf.Tests
{
    public class TimeTests
    {
        [Fact]
        public void TimestampsFromDeviceComponentsUnderEachTimesyncMethod()
        {
            var paris = TimeZoneInfo.FindSystemTimeZoneById("Europe/Paris");
            // The components are noon and 250 ms on a summer day, with Unspecified certainty.
            Func<TimesyncInfo, Timestamp> july = info => new Timestamp(info, 2026, 7, 1, 12, 0, 0, 250, new TimeQuality(Certainty.Unspecified));
            // With the local-time flag false the device keeps UTC, so the components are taken as
            // they are.
            Assert.Equal(new DateTime(2026, 7, 1, 12, 0, 0, 250), july(new TimesyncInfo("Europe/Paris", false, false, false)).Value);
            // Local time with DST subtracts the two-hour summer offset, giving 10:00.
            Assert.Equal(new DateTime(2026, 7, 1, 10, 0, 0, 250), july(new TimesyncInfo("Europe/Paris", true, true, false)).Value);
            // Local time without DST subtracts only the one-hour base offset, giving 11:00.
            Assert.Equal(new DateTime(2026, 7, 1, 12, 0, 0, 250) - paris.BaseUtcOffset, july(new TimesyncInfo("Europe/Paris", true, false, false)).Value);
            Assert.Equal(DateTimeKind.Utc, july(new TimesyncInfo("Europe/Paris", true, true, false)).Value.Kind);
            Assert.Equal(Certainty.Unspecified, july(new TimesyncInfo("Europe/Paris", true, true, false)).Quality.Certainty);
            // A day that does not exist in its month gives Bad certainty rather than an exception.
            Assert.Equal(Certainty.Bad, new Timestamp(new TimesyncInfo(), 2026, 2, 30, 0, 0, 0, 0, null).Quality.Certainty);

            // The packed value is compared as a whole; unpacking it must give back all three parts
            // and mark each as included.
            var quality = new TimeQuality(Accuracy.UnlockedF3, Certainty.NotGood, LeapSecond.Added);
            Assert.Equal(0x01070207, quality.Value);
            var unpacked = new TimeQuality(quality.Value);
            Assert.Equal(new object[] { Components.Certainty | Components.Accuracy | Components.LeapSecond, Accuracy.UnlockedF3, Certainty.NotGood, LeapSecond.Added },
                new object[] { unpacked.Included, unpacked.Accuracy, unpacked.Certainty, unpacked.LeapSecond });

            // The fraction .5 carries the 500 ms in both directions.
            Assert.Equal(1767225600.5, Utilities.DateTimeToUnixTime(new DateTime(2026, 1, 1, 0, 0, 0, 500, DateTimeKind.Utc)));
            Assert.Equal(new DateTime(2026, 1, 1, 0, 0, 0, 500), Utilities.UnixTimeToDateTime(1767225600.5));
            // A value beyond the DateTime range gives DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, Utilities.UnixTimeToDateTime(1e15));
            // Adding one second moves 00:00:00.500 to 00:00:01.500.
            Assert.Equal(new DateTime(2026, 1, 1, 0, 0, 1, 500), new Timestamp(1767225600.5, 0).Add(TimeSpan.FromSeconds(1)).Value);
        }

        [Fact]
        public void TimesyncInfoGivesTheDeviceClockValueOfItsMethod()
        {
            var paris = TimeZoneInfo.FindSystemTimeZoneById("Europe/Paris");
            var now = DateTime.UtcNow;
            // Each check allows 5 s for the time between reading now and the call.
            Assert.InRange((new TimesyncInfo("Europe/Paris", false, false, false).GetValueForDeviceClock().Value - now).TotalSeconds, 0, 5);
            // LocalNoDst adds only the base offset, even in summer.
            Assert.InRange((new TimesyncInfo("Europe/Paris", true, false, false).GetValueForDeviceClock().Value - now - paris.BaseUtcOffset).TotalSeconds, 0, 5);
            // Local time with DST adds the offset in force now.
            Assert.InRange((new TimesyncInfo("Europe/Paris", true, true, false).GetValueForDeviceClock().Value - now - paris.GetUtcOffset(now)).TotalSeconds, 0, 5);
            // A null zone uses the server's local time. The range runs both ways because
            // DateTime.Now is read after the call.
            Assert.InRange((new TimesyncInfo(null, true, true, false).GetValueForDeviceClock().Value - DateTime.Now).TotalSeconds, -5, 5);
            // An unknown zone gives no clock value, and so does the Unspecified method below.
            Assert.Null(new TimesyncInfo("No/SuchZone", false, false, false).GetValueForDeviceClock());
            var unspecified = new TimesyncInfo("Europe/Paris", true, true, false);
            unspecified.Update("Europe/Paris", TimesyncInfo.LocalOrUtc.Unspecified, false, false);
            Assert.Null(unspecified.GetValueForDeviceClock());

            var info2 = new TimesyncInfo();
            // A default TimesyncInfo uses the server's local zone.
            Assert.True(info2.IsServerLocalZone);
            // The flags true and false map to LocalNoDst, and the last argument is kept as
            // SyncIsExternal.
            info2.Update("Europe/Paris", true, false, true);
            Assert.Equal(new object[] { "Europe/Paris", TimesyncInfo.LocalOrUtc.LocalNoDst, true }, new object[] { info2.TimeZoneId, info2.Method, info2.SyncIsExternal });
        }

        [Fact]
        public void TimestampWithBadComponentsOrAnUnknownZoneIsBad()
        {
            var local = new DateTime(2026, 7, 1, 12, 0, 0);
            // A null TimesyncInfo gives Bad certainty.
            Assert.Equal(Certainty.Bad, new Timestamp(null, local).Quality.Certainty);
            Assert.Equal(Certainty.Bad, new Timestamp(new TimesyncInfo("UTC", false, false, false), 2026, 13, 1, 0, 0, 0, 0, null).Quality.Certainty);

            // An unknown zone falls back to the server's local offset for the value, keeps the
            // given accuracy and marks certainty Bad.
            var unknown = new Timestamp(new TimesyncInfo("No/SuchZone", true, true, false), local, new TimeQuality(Accuracy.Locked));
            Assert.Equal(Certainty.Bad, unknown.Quality.Certainty);
            Assert.Equal(Accuracy.Locked, unknown.Quality.Accuracy);
            Assert.Equal(local - TimeZoneInfo.Local.GetUtcOffset(local), unknown.Value);

            var unspecified = new TimesyncInfo("Europe/Paris", true, true, false);
            unspecified.Update("Europe/Paris", TimesyncInfo.LocalOrUtc.Unspecified, false, false);
            Assert.Equal(Certainty.Bad, new Timestamp(unspecified, local).Quality.Certainty);
        }

        [Fact]
        public void LibrariesDiagnosticsTagsAnswerTheAssemblyAndItsRevision()
        {
            // The diagnostics tags ignore the device, so null is passed. "library revision"
            // answers "Rev" with the major and minor version of the assembly holding
            // DallatiaUtilities.
            Assert.Equal("Udf.Common.dll", ((ResultFromPluginString)new TagProcessorLibrariesDiagnostics("library assembly").ReadValue(null)).Value);
            var version = typeof(DallatiaUtilities).Assembly.GetName().Version;
            Assert.Equal("Rev" + version.Major + "." + version.Minor, ((ResultFromPluginString)new TagProcessorLibrariesDiagnostics("library revision").ReadValue(null)).Value);
            // Any other tag text gives NotSupportedGeneral.
            Assert.Equal(CompletionStatus.NotSupportedGeneral, new TagProcessorLibrariesDiagnostics("other").ReadValue(null).Status);
        }

        [Fact]
        public void DallatiaTimestampsArePackedInSixRegistersAndReadBack()
        {
            var local = new DateTime(2026, 12, 9, 8, 21, 12, 500);
            var block = new ushort[7];
            // Packing writes six registers from index 1 and returns that count; index 0 stays 0.
            Assert.Equal(6, DallatiaUtilities.PackDallatiaTimestamp(block, 1, local));
            // The order is month, day, year, hour, minute, then seconds times 1000 plus
            // milliseconds, so 12 s and 500 ms become 12500.
            Assert.Equal(new ushort[] { 0, 12, 9, 2026, 8, 21, 12500 }, block);
            // Reading treats the registers as local time and returns UTC; signed and unsigned
            // arrays read the same.
            Assert.Equal(local.ToUniversalTime(), DallatiaUtilities.GetDallatiaTimestamp(block, 1));
            Assert.Equal(local.ToUniversalTime(), DallatiaUtilities.GetDallatiaTimestamp(new short[] { 12, 9, 2026, 8, 21, 12500 }, 0));
            // 60000 means 60 s, which is out of range, so the result is DateTime.MinValue; a month
            // of 13 does the same.
            Assert.Equal(DateTime.MinValue, DallatiaUtilities.GetDallatiaTimestamp(new ushort[] { 12, 9, 2026, 8, 21, 60000 }, 0));
            Assert.Equal(DateTime.MinValue, DallatiaUtilities.GetDallatiaTimestamp(new short[] { 13, 9, 2026, 8, 21, 0 }, 0));
        }
    }
}
