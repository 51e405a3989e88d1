/*
 * Sixteen timestamp accuracy states with implicit values, Locked being 0 and Fault 15.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// See <see cref="LINK  UDF_MMS} - MMSTOD.OF.AccuracyEnum.htm"/>.
    /// </summary>
    public enum Accuracy
    {
        /// <summary>
        /// Values follow declaration order, so inserting or reordering members renumbers every
        /// later one.
        /// </summary>
        Locked,
        UnlockedF9,
        UnlockedF8,
        UnlockedF7,
        UnlockedF6,
        UnlockedF5,
        UnlockedF4,
        UnlockedF3,
        UnlockedF2,
        UnlockedF1,
        Unlocked1S,
        UnlockedP1,
        UnlockedP2,
        UnlockedP3,
        UnlockedP4,
        Fault
    }
}
