namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Implicit values run from 0 to 3, so an unset LeapSecond reads as None.
    /// </summary>
    public enum LeapSecond
    {
        None,
        Added,
        Subtracted,
        Incapable
    }

    /// <summary>
    /// Represents a device-specific set of algorithms that determine how to interact
    /// with a device at a high level.
    /// </summary>
    /// <list type="bullet">
    /// <listheader><description>Considerations:</description></listheader>
    /// <item><description>An instance is created and maintained for each instance of
    /// its corresponding device type.</description></item>
    /// <item><description>An instance might be created as soon as API activity begins,
    /// even if the device had not been detected yet.</description></item>
    /// <item><description>The binary file might be replaced between those moments in
    /// time.</description></item>
    /// <item><description>The replacement file might have a completely different copy of
    /// <see cref="ISettings"/> associated with it.</description></item>
    /// </list>
    public interface IPlugin
    {
        /// <summary>
        /// Every operation receives the IDevice to act on. All of them return a ResultFromPlugin
        /// except ConfigurationChanged, which returns nothing.
        /// </summary>
        ResultFromPlugin ReadDeviceIdentification(IDevice device);
        ResultFromPlugin Ping(IDevice device, double numberOfCallbacks);
        ResultFromPlugin ReadValue(IDevice device);
        ResultFromPlugin ReadTime(IDevice device);
        ResultFromPlugin ReadLabel(IDevice device, string tag, string deviceName);
        ResultFromPlugin WriteValue(IDevice device, double value, string user, string password);
        ResultFromPlugin WriteString(IDevice device, string value, string user, string password);
        ResultFromPlugin SynchronizeClock(IDevice device, string timeZoneId, bool inLocalTime, bool withDst, bool doNotExecute, string user, string password);
        ResultFromPlugin InitializeLogConfiguration(IDevice device);
        ResultFromPlugin PollLog(IDevice device, int maxNumberOfEntries, bool doDownload);
        ResultFromPlugin GetNumberOfOutstandingRecords(IDevice device);
        void ConfigurationChanged(IDevice device);
    }
}
