namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using MELSALIO.DataAcquisition.Udf.Plugins.SystemLog;

    /// <summary>
    /// The primary interface with which plugins communicate with the host process,
    /// including sending requests to a device and indicating progress and failure
    /// conditions to the user.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// This overload takes a request set; the array and single-request overloads below return
        /// ResultToPlugin values instead of a ResultSetToPlugin.
        /// </summary>
        ResultSetToPlugin Send(RequestSetFromPlugin requestsFromPlugin);

        /// <summary>
        /// Because of params, callers may pass separate requests or an existing array.
        /// </summary>
        ResultToPlugin[] Send(params RequestFromPlugin[] requestsFromPlugin);

        ResultToPlugin Send(RequestFromPlugin requestFromPlugin);

        /// <summary>
        /// The two flags match the out parameters of SetValueToBlockHandler, which are described as
        /// true when a write spans two pages. In the SendImmediate example below, the SET ADDRESS
        /// value is half the register address: 17918 / 2 = 8959 and 17920 / 2 = 8960.
        /// </summary>
        ResultToPlugin Send(bool startWithSetImmediate, bool endWithSetImmediate, RequestFromPlugin requestFromPlugin);

        /// <summary>
        /// Sends a certain group of requests to a device in a manner that does not depend
        /// on the device's PORTCONFIG SESSIONTERM setting. <para/>
        /// The requests are sent as a batch with a series of `SET highAddress
        /// IMMEDIATE`/`SET highAddress NORMAL` pairs embedded in between. Multiple
        /// requests may share the same `SET` command. For example, given two requests in
        /// which one ends at address 17918 and the second starts at address 17920:
        /// `SET IMMEDIATE`; `SET ADDRESS 8959 IMMEDIATE`; Request 1; `SET ADDRESS 8959
        /// NORMAL`; `SET ADDRESS 8960 IMMEDIATE`; Request 2; `SET ADDRESS 8960 NORMAL`.
        /// Notice that each request is individually embedded, and that they share a `SET
        /// ADDRESS $imm IMMEDIATE` command that separates two consecutive requests.<para/>
        /// There is no additional overhead associated with using this method, as
        /// compared to other methods that send requests to a device. It simultaneously
        /// sets the mode to IMMEDIATE and back to NORMAL in-between requests, as needed.
        /// </summary>
        /// <param name="requestsFromPlugin">Contains zero or more requests to be sent as
        /// a batch.</param>
        /// <returns>A collection of results corresponding the requests provided. The
        /// actual application commands appearing in between the `SET IMMEDIATE`
        /// commands are not themselves represented among the results.</returns>
        ResultToPlugin[] SendImmediate(params RequestFromPlugin[] requestsFromPlugin);
            
        /// <summary>
        /// Sends a single request to the device in a manner that does not depend on the
        /// device's PORTCONFIG SESSIONTERM setting.
        /// The requests are sent as a batch with a series of `SET highAddress
        /// IMMEDIATE`/`SET highAddress NORMAL` pairs embedded in between. Multiple
        /// requests may share the same `SET` command. For example, given two requests in
        /// which one ends at address 17918 and the second starts at address 17920:
        /// `SET IMMEDIATE`; `SET ADDRESS 8959 IMMEDIATE`; Request 1; `SET ADDRESS 8959
        /// NORMAL`; `SET ADDRESS 8960 IMMEDIATE`; Request 2; `SET ADDRESS 8960 NORMAL`.
        /// Notice that each request is individually embedded, and that they share a `SET
        /// ADDRESS $imm IMMEDIATE` command that separates two consecutive requests.<para/>
        /// There is no additional overhead associated with using this method, as
        /// compared to other methods that send requests to a device. It simultaneously
        /// sets the mode to IMMEDIATE and back to NORMAL in-between requests, as needed.
        /// </summary>
        /// <param name="requestFromPlugin">The request to be sent.</param>
        /// <returns>The result corresponding to the request provided. The
        /// actual application commands appearing in between the `SET IMMEDIATE`
        /// commands are not themselves represented in the result.</returns>
        ResultToPlugin SendImmediate(RequestFromPlugin requestFromPlugin);

        uint GetSetupCount();

        /// <summary>
        /// This getter pairs with SetTimesyncInfo, so a value read here can be changed and passed
        /// back.
        /// </summary>
        TimesyncInfo GetTimesyncInfo();

        void SetTimesyncInfo(TimesyncInfo info);

        /// <summary>
        /// This takes the same severity and message that a SystemLog Record carries; no device id
        /// is passed here.
        /// </summary>
        void WriteToSystemLog(Severity severity, string message);

        Device Device { get; }
    }
}
