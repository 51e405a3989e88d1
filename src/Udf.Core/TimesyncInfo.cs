/*
 * Holds a device's clock-sync settings: a time zone resolved from its ID, whether the device keeps
 * UTC, local time with daylight saving, or local standard time, and whether sync is done
 * externally. The boolean Update overloads map their flags to a LocalOrUtc method and forward to
 * the core Update. The core Update re-resolves the zone only when the ID changes or an update is
 * forced. GetValueForDeviceClock then derives the time to write to the device from these settings.
 */
using System;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public class TimesyncInfo
    {
        public enum LocalOrUtc
        {
            Unspecified,
            Utc,
            Local,
            LocalNoDst
        }

        public string TimeZoneId { get; protected set; }

        public TimeZoneInfo TimeZoneInfo { get; private set; }

        public bool IsServerLocalZone { get; private set; }

        public LocalOrUtc Method { get; protected set; }

        public bool SyncIsExternal { get; protected set; }
        #region constructors
        /// <summary>
        /// A null ID with inLocalTime false gives the server's local zone and the Utc method.
        /// </summary>
        public TimesyncInfo()
            : this(null, false, false, false)
        { }

        public TimesyncInfo(string timeZoneId, bool inLocalTime, bool withDst, bool doNotExecute)
        {
            Update(timeZoneId, inLocalTime, withDst, doNotExecute, /*forceUpdate:*/true);
        }
        #endregion
        #region public methods
        /// <summary>
        /// Not forced, so an unchanged ID keeps the earlier TimeZoneInfo, including null left by a
        /// failed lookup.
        /// </summary>
        public void Update(string timeZoneId, bool inLocalTime, bool withDst, bool doNotExecute)
        {
            Update(timeZoneId, inLocalTime, withDst, doNotExecute, /*forceUpdate:*/false);
        }
        public void Update(string timeZoneId, LocalOrUtc method, bool doNotExecute, bool forceUpdate)
        {
            if (forceUpdate || TimeZoneId != timeZoneId)
            {
                TimeZoneId = timeZoneId;
                try
                {
                    // A null or empty ID means the server's zone. An unknown ID makes the lookup
                    // throw, which leaves TimeZoneInfo null, and GetValueForDeviceClock then
                    // returns null.
                    TimeZoneInfo = String.IsNullOrEmpty(timeZoneId)
                        ? TimeZoneInfo.Local
                        : TimeZoneInfo.FindSystemTimeZoneById(TimeZoneId);
                }
                catch
                {
                    TimeZoneInfo = null;
                }
            }
            // Recomputed on every call, even when the zone was not re-resolved.
            IsServerLocalZone = String.IsNullOrEmpty(TimeZoneId) || TimeZoneInfo.Local.Id == TimeZoneId;
            Method  = method;
            SyncIsExternal = doNotExecute;
        }
        public void Update(string timeZoneId, bool inLocalTime, bool withDst, bool doNotExecute, bool forceUpdate)
        {
            LocalOrUtc method;
            if (!inLocalTime)
            {
                method = LocalOrUtc.Utc;
            }
            else
            {
                // For example, inLocalTime true and withDst false give LocalNoDst. withDst only
                // matters when inLocalTime is true.
                method = withDst ? LocalOrUtc.Local : LocalOrUtc.LocalNoDst;
            }
            Update(timeZoneId, method, doNotExecute, forceUpdate);
        }
        public virtual DateTime? GetValueForDeviceClock()
        {
            if (TimeZoneInfo == null)
            {
                return null;
            }
            DateTime? value = null;
            // Unspecified matches no case, so the result stays null.
            switch (Method)
            {
                case LocalOrUtc.Utc:
                    value = DateTime.UtcNow;
                    break;
                case LocalOrUtc.LocalNoDst:
                    // Only the standard offset is added, so a zone with base +01:00 gives 13:00
                    // for 12:00 UTC even during daylight saving.
                    value = DateTime.UtcNow + TimeZoneInfo.BaseUtcOffset;
                    break;
                case LocalOrUtc.Local:
                    if (IsServerLocalZone)
                    {
                        value = DateTime.Now;
                    }
                    else
                    {
                        DateTime utcDateTime = DateTime.UtcNow;
                        value = utcDateTime + TimeZoneInfo.GetUtcOffset(utcDateTime);
                    }
                    break;
            }
            return value;
        }
        #endregion
    }
}
