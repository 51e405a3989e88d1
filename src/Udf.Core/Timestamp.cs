using System;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// This data structure supplies the necessary methods to create and convert IEEE 1588 timestamps.
    /// </summary>
    public class Timestamp
    {
        /// <summary>
        /// The time expressed in an UTC DateTime format.
        /// </summary>
        public DateTime Value
        {
            // The setter is private, but Add still changes Value in place after construction.
            get; private set;
        }
        /// <summary>
        /// The quality of the timestamp.
        /// </summary>
        public TimeQuality Quality
        {
            get; set;
        }
        /// <summary>
        /// This constructor is designed for use in a plugin.
        /// </summary>
        /// <param name="timesyncInfo">Information about time zones.</param>
        /// <param name="year">The year value of the timestamp.</param>
        /// <param name="month">The month value of the timestamp.</param>
        /// <param name="day">The day value of the timestamp.</param>
        /// <param name="hour">The hour value of the timestamp.</param>
        /// <param name="minute">The minute value of the timestamp.</param>
        /// <param name="second">The second value of the timestamp.</param>
        /// <param name="millisecond">The millisecond value of the timestamp.</param>
        /// <param name="quality">The quality of the timestamp.</param>
        public Timestamp(TimesyncInfo timesyncInfo, int year, int month, int day, int hour, int minute, int second,
            int millisecond, TimeQuality quality)
        {
            // Invalid input never throws. Value stays default(DateTime), and because Quality is
            // not yet assigned, a new Bad quality replaces the quality argument.
            if (timesyncInfo == null || !ModbusUtilities.AreDateTimeComponentsValid(year, month, day, hour, minute, second, millisecond))
            {
                SetQualityBad();
                return;
            }
            // The caller's TimeQuality is kept, not copied. A SetQualityBad call below therefore
            // changes the caller's object in place; a null quality is replaced by a new Bad one.
            Quality = quality;
            try
            {
                if (timesyncInfo.Method == TimesyncInfo.LocalOrUtc.Utc)
                {
                    Value = new DateTime(year, month, day, hour, minute, second, millisecond, DateTimeKind.Utc);
                }
                else
                {
                    TimeZoneInfo timeZoneInfo = timesyncInfo.TimeZoneInfo;
                    if (timeZoneInfo == null)
                    {
                        // With an unresolved zone the server's local zone is used, and certainty
                        // is marked bad.
                        SetQualityBad();
                        timeZoneInfo = TimeZoneInfo.Local;
                    }
                    DateTime dt = new DateTime(year, month, day, hour, minute, second, millisecond, DateTimeKind.Unspecified);
                    if (timesyncInfo.Method == TimesyncInfo.LocalOrUtc.Local)
                    {
                        // Local subtracts the offset in force at dt, daylight saving included.
                        // Example: in a zone with base +01:00 and summer +02:00, 12:00 in summer
                        // becomes 10:00 UTC.
                        Value = DateTime.SpecifyKind(dt - timeZoneInfo.GetUtcOffset(dt), DateTimeKind.Utc);
                    }
                    else
                    {
                        // Only Unspecified reaches this check. It is converted like LocalNoDst but
                        // flagged bad.
                        if (timesyncInfo.Method != TimesyncInfo.LocalOrUtc.LocalNoDst)
                        {
                            SetQualityBad();
                        }
                        // LocalNoDst uses the standard offset all year. With base +01:00, 12:00 in
                        // summer becomes 11:00 UTC.
                        Value = DateTime.SpecifyKind(dt - timeZoneInfo.BaseUtcOffset, DateTimeKind.Utc);
                    }
                }
            }
            catch
            {
                // An out-of-range result, such as year 1 with a positive offset, lands here. The
                // whole quality is replaced, so the caller's Accuracy and LeapSecond are lost.
                Quality = new TimeQuality(Plugins.Certainty.Bad);
            }
        }
        /// <summary>
        /// This constructor is designed for use in a stub.
        /// </summary>
        /// <param name="timesyncInfo">Information about time zones.</param>
        /// <param name="dateTime">The time of the timestamp.</param>
        public Timestamp(TimesyncInfo timesyncInfo, DateTime dateTime) : 
            this(timesyncInfo, dateTime.Year, dateTime.Month, dateTime.Day, 
                dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond, null)
        { }
        /// <summary>
        /// This constructor is designed for use in a stub.
        /// </summary>
        /// <param name="timesyncInfo">Information about time zones.</param>
        /// <param name="dateTime">The time of the timestamp.</param>
        /// <param name="quality">The quality of the timestamp.</param>
        public Timestamp(TimesyncInfo timesyncInfo, DateTime dateTime, TimeQuality quality) : 
            this(timesyncInfo, dateTime.Year, dateTime.Month, dateTime.Day,
                dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond, quality)
        { }
        /// <summary>
        /// With this constructor you can create a Timestamp object from a Unix time.
        /// </summary>
        /// <param name="unixTime">The Unix time (its value includes fraction of seconds for milliseconds).</param>
        /// <param name="quality">The original quality value in the IEEE 1588 time timestamp format.</param>
        public Timestamp(double unixTime, int quality)
        {
            Value = Utilities.UnixTimeToDateTime(unixTime);
            // The packed quality is split into its four bytes as they stand; certainty is not
            // checked.
            Quality = new TimeQuality(quality);
        }
        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="that">The object to be cloned.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public Timestamp(Timestamp that)
        {
            if (that == null)
            {
                throw new ArgumentNullException(nameof(that));
            }
            Value = that.Value;
            // Quality is copied, so changing the copy's Certainty does not reach the original.
            Quality = that.Quality == null ? null : new TimeQuality(that.Quality);
        }
        /// <summary>
        /// Adds a time interval to the timestamp.
        /// </summary>
        /// <param name="timeSpan">The time interval to add.</param>
        /// <returns>The Timestamp object with an added time interval.</returns>
        public Timestamp Add(TimeSpan timeSpan)
        {
            // Changes this instance and returns it; no new Timestamp is made.
            Value += timeSpan;
            return this;
        }
        private void SetQualityBad()
        {
            if (Quality == null)
            {
                Quality = new TimeQuality(Plugins.Certainty.Bad);
            }
            else
            {
                Quality.Certainty = Plugins.Certainty.Bad;
            }
        }
    }
}
