namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// See <see cref="LINK UDF_MMS} - MMSTOD.OF.CertaintyEnum.htm"/>.
    /// </summary>
    public enum Certainty
    {
        /// <summary>
        /// Only Unspecified is explicit; the rest follow as 1 to 4, so a default Certainty is
        /// Unspecified.
        /// </summary>
        Unspecified = 0,
        SuspectedNotGood,
        NotGood,
        Bad,
        Bogus
    }
}
