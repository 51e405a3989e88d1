#define CODE_ANALYSIS

using System;
using System.Diagnostics.CodeAnalysis;
using MELSALIO.DataAcquisition.Udf.Plugins;

namespace MELSALIO.DataAcquisition.DeviceDrivers.VigilohmIM400
{
    /// <summary>
    /// Handles only the PowerCycleCount tag and writes the device clock; it declines every other
    /// tag.
    /// </summary>
    public class TagProcessorClock : TagProcessor
    {
        public TagProcessorClock(String tag)
            : base(tag)
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override ResultFromPlugin ReadValue(IDevice device)
        {
            ResultToPlugin resultToPluginBase = null;
            // Other tags return RequestNotHandled without any register traffic.
            if (Tag == "PowerCycleCount")
            {
                // The power cycle count is read as two registers that together form a 32-bit
                // value.
                resultToPluginBase =
                    device.Send(new RequestFromPluginModbusRead(DeviceIM400.PowerCycleCountAddress, 2));
            }
            else
            {
                // Device clock time can be retrieved using GetTimeSyncInfo() method so no need to read register value
                return new ResultFromPluginJustStatus(CompletionStatus.RequestNotHandled);
            }

            // process the result
            if (!resultToPluginBase.IsOkay)
            {
                return new ResultFromPluginJustStatus(resultToPluginBase.Status);
            }

            var value = (resultToPluginBase as ResultToPluginRegisters).Value;
            // The stored count is replaced only when a resync succeeds, and only after an earlier
            // sync. After a failed resync the old count remains, so the next read detects the
            // change and tries again. MaxValue is never stored.
            var newPowerCycleCount = ModbusUtilities.GetUInt32(value, 0);

            // powercycle = max value means it is still in power cycle, so need not update logic
            if (newPowerCycleCount != UInt32.MaxValue && newPowerCycleCount != ((DeviceIM400)device.Device).PowerCycleCount &&
                ((DeviceIM400) device.Device).IsTimesyncPerformed &&
                PerformCustomTimeSync(device))
            {
                ((DeviceIM400)device.Device).PowerCycleCount = newPowerCycleCount;
            }
            // return value
            return new ResultFromPluginDouble(CompletionStatus.Success, newPowerCycleCount);
        }

        /// <summary>
        /// This method will execute if User-Property1 set to value True in i-Nom
        /// This method is to avoid unwanted time shift in i-Nom
        /// </summary>
        /// <param name="device">Device</param>
        /// <returns>Timesync result</returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        private bool PerformCustomTimeSync(IDevice device)
        {
            // Asks the host for a custom property. Whether the clock is synced depends on the
            // printed reply.
            var customPropertyQuery = new RequestFromPluginInfoQuery(new[] { "GET Nom.CustomProperty1" });
            var result = device.Send(new RequestSetFromPlugin(new RequestFromPlugin[] { customPropertyQuery }));
            // Only the first response is checked. The clock is written when the query succeeded
            // and its printed text does not contain "No" anywhere, case-sensitive.
            if (result != null && result.Responses != null && result.Responses[0].IsOkay &&
                !result.Responses[0].PrettyPrint().Contains("No") &&
                SynchronizeClock(device, null, true, false, false, null, null).IsOkay)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Device clock time will be synced based on this method, after this complete. SetTimeSyncInfo() method will be called.
        /// </summary>
        /// <param name="device">IDevice instance to read the data from</param>
        /// <param name="timeZoneId">Name of the time zone to use for setting the time</param>
        /// <param name="inLocalTime">Flag to indicate whether to set the time in local time</param>
        /// <param name="withDst">Flag to indicate whether to set the time with DST</param>
        /// <param name="doNotExecute">Only for test purposes, do not execute the command on the device/host</param>
        /// <param name="user">Username, if authentication with the device is required</param>
        /// <param name="password">Password, if authentication with the device is required</param>
        /// <exception cref="MELSALIO.DataAcquisition.Udf.Plugins.ExceptionDataAcquisition">
        /// Thrown when a known error has occured resulting in unabity to syncronize the clock
        /// </exception>
        /// <exception cref="MELSALIO.DataAcquisition.Udf.Plugins.ExceptionDeviceCommunication">
        /// Thrown when there is a problem communicating with the device or when a bad reply was received from the device
        /// </exception>
        /// <exception cref="MELSALIO.DataAcquisition.Udf.Plugins.ExceptionPluginRequest">
        /// Thrown when the request from the plugin is invalid
        /// </exception>
        /// <returns>Returns result from the plugin indicating success or failure.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override ResultFromPlugin SynchronizeClock(IDevice device, string timeZoneId, bool inLocalTime, bool withDst, bool doNotExecute, string user, string password)
        {
            // The time to write comes from the timesync info, not from the time zone or DST
            // arguments.
            var timesync = device.GetTimesyncInfo().GetValueForDeviceClock();
            // With no clock value the device cannot be synced, and the call reports BadDevice.
            if (timesync == null)
            {
                return new ResultFromPluginJustStatus(CompletionStatus.BadDevice);
            }

            DateTime time = timesync.Value;

            // Register layout: two-digit year; month in the high byte and day in the low byte;
            // hour high and minute low; then seconds in milliseconds. For example, March 5 at
            // 14:07:09 gives 0x0305, 0x0E07 and 9000.
            var clockRegisters = new short[4];
            clockRegisters[0] = (short)(time.Year % 100);
            clockRegisters[1] = (short)(time.Month);
            clockRegisters[1] = (short)((clockRegisters[1] << 8) + time.Day);

            clockRegisters[2] = (short)((time.Hour << 8) + time.Minute);

            // Sub-second time is always written as 0. Values above 32767 become negative shorts in
            // the default unchecked context but keep the same 16 bits.
            clockRegisters[3] = (short)(time.Second * 1000);
            // Test mode builds the registers but sends nothing and leaves IsTimesyncPerformed
            // unchanged.
            if (doNotExecute)
            {
                return new ResultFromPluginJustStatus(CompletionStatus.Okay);
            }
            var resultToPluginBase = device.Send(new RequestFromPluginModbusWrite(ModbusPrimaryDataType.PrimaryRegister, DeviceIM400.DeviceClockAddress, clockRegisters));

            // Only a successful write marks the device as synced. That flag is what allows the
            // resync in ReadValue on a power-cycle change.
            if (!resultToPluginBase.IsOkay)
            {
                return new ResultFromPluginJustStatus(resultToPluginBase.Status);
            }
            ((DeviceIM400)device.Device).IsTimesyncPerformed = true;
            return new ResultFromPluginJustStatus(resultToPluginBase.Status);
        }
    }
}
