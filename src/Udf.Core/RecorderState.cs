namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// See <see cref="LINK DFR_ASB} - DFR.RecorderState.htm"/>.
    /// </summary>
    public enum RecorderState
    {
        /// <summary>This recorder is disabled in firmware.</summary>
        Disabled = 0,

        /// <summary>The recorder state is unknown, most likely because the device has
        /// not been sent a `ZDR` command since its latest restart.</summary>
        Unknown = 1,

        /// <summary>The device has not been configured yet.</summary>
        Uninitialized = 2,

        /// <summary>The device does not support this type of recorder.</summary>
        NotPresent = 3,

        /// <summary>The device is misconfigured.</summary>
        Misconfigured = 4,

        /// <summary>The recorder is enabled.</summary>
        Enabled = 0xFFFF,
    }
}
