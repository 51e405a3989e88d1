namespace MELSALIO.DataAcquisition.Udf.Plugins.SystemLog
{
    /// <summary>
    /// The severity of a system log record.
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// Record.Serialize writes these as one byte, so values must stay within 0 to 255.
        /// </summary>
        None = 0,
        Diagnostic = 1,
        Information = 2,
        Warning = 3,
        Error = 4,
        Critical = 5
    }
}
