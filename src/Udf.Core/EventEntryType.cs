/*
 * Assigns fixed integer codes to event entry kinds, so each member's explicit value, not its
 * position, is what gets stored or compared. The codes are sparse: pickup kinds sit at 17 through
 * 26, their dropout counterparts sixteen higher at 33 through 42, communication and startup codes
 * at 31, 47 and 48, and two higher codes at 64 and 80. Every member carries SuppressMessage
 * attributes whose MessageId entries each name one upper-case token of the member name for rule
 * CA1709; those attributes affect code analysis only, never the values.
 */
using System.Diagnostics.CodeAnalysis;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// See <see cref="LINK ASE_GSE} - ASE.RE.EventEntryTypeString.htm"/>.
    /// </summary>
    public enum EventEntryType : int
    {
        /// <summary>
        /// Zero is the default of any EventEntryType field or local that is never assigned, so an
        /// uninitialized entry reads as UNARY_EVENT.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="UNARY"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="EVENT")]
        UNARY_EVENT = 0,

        /// <summary>
        /// Codes 1 and 2 have no member; casting either to this type gives an unnamed value that
        /// Enum.IsDefined rejects and ToString prints as a number.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="EVENT"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="CONFIG")]
        CONFIG_EVENT = 3,

        /// <summary>
        /// A three-token name needs three SuppressMessage entries, one for each of DONE, DDD and
        /// ALYS.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DONE"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DDD"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="ALYS")]
        DDD_ALYS_DONE = 4,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="EXTREME")]
        EXTREME = 5,

        /// <summary>
        /// Code 7 has no member between WAVESHAPE and TRIP.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="WAVESHAPE")]
        WAVESHAPE = 6,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="TRIP")]
        TRIP = 8,

        /// <summary>
        /// Codes 10 through 16 have no member between TRANSIENT and the first pickup code.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="TRANSIENT")]
        TRANSIENT = 9,

        /// <summary>
        /// OVER_PICKUP 17 pairs with OVER_DROPOUT 33 because 17 + 16 = 33; the same offset of 16
        /// links every pickup kind below to its dropout.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="PICKUP"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="OVER")]
        OVER_PICKUP = 17,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="UNDER"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="PICKUP")]
        UNDER_PICKUP = 18,

        /// <summary>
        /// Code 20 has no member, and neither does its would-be dropout 36, so the offset of 16
        /// still holds for the pairs around it.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="PICKUP"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="GENERIC")]
        GENERIC_PICKUP = 19,

        /// <summary>
        /// Four tokens need four attributes; 21 + 16 = 37 gives PHASE_LOSS_REVERSAL_DROPOUT.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="REVERSAL"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="PICKUP"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="PHASE"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="LOSS")]
        PHASE_LOSS_REVERSAL_PICKUP = 21,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="PICKUP"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DIGITAL")]
        DIGITAL_PICKUP = 22,

        /// <summary>
        /// UNARY_PICKUP 23 and UNARY_DROPOUT 39 share no value with UNARY_EVENT 0, so the three
        /// unary members are separate codes.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="UNARY"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="PICKUP")]
        UNARY_PICKUP = 23,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="SWELL"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="PICKUP")]
        SWELL_PICKUP = 24,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="SAG"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="PICKUP")]
        SAG_PICKUP = 25,

        /// <summary>
        /// COMBINATORIAL_PICKUP 26 is the highest pickup code; 27 through 30 have no member.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="PICKUP"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="COMBINATORIAL")]
        COMBINATORIAL_PICKUP = 26,

        /// <summary>
        /// COMM_LOSS 31 follows the same offset as the pickups, since 31 + 16 = 47 is COMM_RESTORE;
        /// 32 has no member.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="LOSS"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="COMM")]
        COMM_LOSS = 31,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="OVER"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DROPOUT")]
        OVER_DROPOUT = 33,

        /// <summary>
        /// Dropout codes from 33 on are each a pickup code plus 16, e.g. 18 + 16 = 34 for
        /// UNDER_DROPOUT.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="UNDER"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DROPOUT")]
        UNDER_DROPOUT = 34,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="GENERIC"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DROPOUT")]
        GENERIC_DROPOUT = 35,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="REVERSAL"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="PHASE"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="LOSS"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DROPOUT")]
        PHASE_LOSS_REVERSAL_DROPOUT = 37,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DROPOUT"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DIGITAL")]
        DIGITAL_DROPOUT = 38,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="UNARY"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DROPOUT")]
        UNARY_DROPOUT = 39,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="SWELL"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DROPOUT")]
        SWELL_DROPOUT = 40,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="SAG"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DROPOUT")]
        SAG_DROPOUT = 41,

        /// <summary>
        /// COMBINATORIAL_DROPOUT 42 is the highest dropout code; 43 through 46 have no member.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DROPOUT"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="COMBINATORIAL")]
        COMBINATORIAL_DROPOUT = 42,

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="RESTORE"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="COMM")]
        COMM_RESTORE = 47,

        /// <summary>
        /// 48 directly follows COMM_RESTORE 47, and 49 through 63 have no member.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="STARTUP"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="EVENT")]
        STARTUP_EVENT = 48,

        /// <summary>
        /// 64 and 80 are the only codes above 48; any other integer above 48 cast to this type is
        /// unnamed.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="UNKNOWN"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="EVENT")]
        UNKNOWN_EVENT = 64,

        /// <summary>
        /// 80 is the largest named value, but the int underlying type accepts larger casts, which
        /// produce unnamed values.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="RECORD"),
         SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="DIAGNOSTIC")]
        DIAGNOSTIC_RECORD = 80
    }
}
