/*
 * Holds per-device state that the tag processors share, and routes tags by case-insensitive
 * prefix: clock and power-cycle tags go to TagProcessorClock, event-log tags to
 * TagProcessorEventLog, and anything else gets null.
 */
using System;
using System.Collections.Generic;
using MELSALIO.DataAcquisition.Udf.Plugins;

namespace MELSALIO.DataAcquisition.DeviceDrivers.VigilohmIM400
{
    public class DeviceIM400 : Device
    {
        public const int DeviceClockAddress = 307;
        public const int PowerCycleCountAddress = 2005;
        public const short NotAvailableValue = -32768;

        public long LastEventHeaderPollTicks { get; internal set; }

        /// <summary>
        /// Set true only after a successful clock write, and the clock processor resyncs on a
        /// power-cycle change only once it is true.
        /// </summary>
        public bool IsTimesyncPerformed { get; internal set; }

        public uint PowerCycleCount { get; internal set; }

        /// <summary>
        /// Maps each primary event's odd tag to its entry ID until the following even tag closes
        /// and removes it.
        /// </summary>
        public Dictionary<int, string> PrimaryEventCause { get; internal set; }

        public DeviceIM400(int deviceId)
            : base(deviceId)
        {
            LastEventHeaderPollTicks = 0;
            PrimaryEventCause = new Dictionary<int, string>();
        }

        /// <summary>
        /// Because this driver does not support runtime history downloads,
        /// this method has not been implemented.
        /// </summary>
        public override void InitializeBatch()
        {
        }

        protected override TagProcessor GetNewTagProcessor(String tag)
        {
            if (String.IsNullOrEmpty(tag))
            {
                return null;
            }
            // TagProcessorClock reads the register only for the exact tag "PowerCycleCount" and
            // answers RequestNotHandled for other clock tags.
            if (tag.StartsWith("clock", StringComparison.InvariantCultureIgnoreCase)
                || tag.StartsWith("PowerCycleCount", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TagProcessorClock(tag);
            }
            if (tag.StartsWith("Event Log", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TagProcessorEventLog(tag);
            }
            return null;
        }
    }
}
