using System;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// Describes additional time-related information regarding a source timestamp.
    /// Supports the native "__uint16" data type in the devices, which combines:
    /// Certainty, Accuracy, Leap Second and Spare.
    /// </summary>
    [Flags]
    public enum Components
    {
        /// <summary>
        /// Each member is a single bit, so members combine; for example, Certainty | LeapSecond is
        /// 0x05.
        /// </summary>
        None = 0x00,        //00000000
        Certainty = 0x01,   //00000001
        Accuracy = 0x02,    //00000010
        LeapSecond = 0x04   //00000100
    }
}
