/*
 * Converts between DateTime and Unix time, held as seconds in a double, passing through whole
 * milliseconds in both directions.
 */
using System;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Utilities for plugins.
    /// </summary>
    public static class Utilities
    {
        public static double DateTimeToUnixTime(DateTime dateTime)
        {
            // A Local or Unspecified DateTime is read as local time and shifted by the local
            // offset; only Utc kind passes through unshifted.
            var dateTimeOffset = new DateTimeOffset(dateTime);
            long milliseconds = dateTimeOffset.ToUnixTimeMilliseconds();
            return milliseconds / 1000d;
        }

        public static DateTime UnixTimeToDateTime(double unixTime)
        {
            DateTime result;

            try
            {
                // The cast truncates toward zero, e.g. 1.2345 becomes 1234 ms; out-of-range
                // results throw and fall back to DateTime.MinValue.
                long milliseconds = (long)(unixTime * 1000);
                result = DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;
            }
            catch (ArgumentOutOfRangeException)
            {
                result = DateTime.MinValue;
            }

            return result;
        }
    }
}
