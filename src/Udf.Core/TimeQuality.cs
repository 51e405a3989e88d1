using System;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// This data structure describes the quality of an IEEE 1588 type timestamp.
    /// </summary>
    public class TimeQuality
    {
        /// <summary>
        /// Specifies whether the Accuracy, Certainty, and LeapSecond properties have valid values.
        /// </summary>
        public Components Included { get; set; }
        /// <summary>
        /// Indicates how accurate the time data is compared to a primary time source.Valid only if
        /// Included parameter has the Accuracy bit set to 1.
        /// </summary>
        public Accuracy Accuracy { get; set; }
        /// <summary>
        /// Indicates how good the time data is as described above.Valid only if the Included
        /// parameter has the Certainty bit set to 1.
        /// </summary>
        public Certainty Certainty { get; set; }
        /// <summary>
        /// Indicates whether the time source experienced a leap second.Valid only if the Included
        /// parameter has the LeapSecond bit set to 1.
        /// </summary>
        public LeapSecond LeapSecond { get; set; }
        /// <summary>
        /// This property returns all available time quality fields packed into a single 4-byte integer value.
        /// </summary>
        public int Value
        {
            get
            {
                // Layout, high to low byte: LeapSecond, Accuracy, Certainty, Included. Each field
                // is cut to 8 bits, so underlying values 1, 2, 3, 7 give 0x01020307. A LeapSecond
                // value of 0x80 or more makes the result negative.
                return ((byte)LeapSecond << 24) | ((byte)Accuracy << 16) | ((byte)Certainty << 8) | (byte)Included;
            }
        }
        /// <summary>
        /// With this constructor you can create a TimeQuality object with all available properties.
        /// </summary>
        /// <param name="included">Specifies whether the Accuracy, Certainty, and LeapSecond properties have valid values.</param>
        /// <param name="accuracy">Indicates how accurate the time data is compared to a primary time source.Valid only if
        /// Included parameter has the Accuracy bit set to 1.</param>
        /// <param name="certainty">Indicates how good the time data is as described above.Valid only if the Included
        /// parameter has the Certainty bit set to 1.</param>
        /// <param name="leapSecond">Indicates whether the time source experienced a leap second.Valid only if the Included
        /// parameter has the LeapSecond bit set to 1.</param>
        public TimeQuality(Components included, Accuracy accuracy, Certainty certainty, LeapSecond leapSecond)
        {
            // The single-component constructors chain here and fill the components they do not
            // flag in Included with Locked, Unspecified or None. Those fillers mean nothing unless
            // the matching bit is set.
            Included = included;
            Accuracy = accuracy;
            Certainty = certainty;
            LeapSecond = leapSecond;
        }
        /// <summary>
        /// With this constructor you can create a TimeQuality object with all available components.
        /// </summary>
        /// <param name="accuracy">Indicates how accurate the time data is compared to a primary time source.Valid only if
        /// Included parameter has the Accuracy bit set to 1.</param>
        /// <param name="certainty">Indicates how good the time data is as described above.Valid only if the Included
        /// parameter has the Certainty bit set to 1.</param>
        /// <param name="leapSecond">Indicates whether the time source experienced a leap second.Valid only if the Included
        /// parameter has the LeapSecond bit set to 1.</param>
        public TimeQuality(Accuracy accuracy, Certainty certainty, LeapSecond leapSecond) :
            this(Components.Certainty | Components.Accuracy | Components.LeapSecond, accuracy, certainty, leapSecond)
        { }
        /// <summary>
        /// Use this constructor when only the Certainty property is known.
        /// </summary>
        /// <param name="certainty">Indicates how good the time data is as described above.Valid only if the Included
        /// parameter has the Certainty bit set to 1.</param>
        public TimeQuality(Certainty certainty) : this(Components.Certainty, Plugins.Accuracy.Locked, certainty, Plugins.LeapSecond.None)
        { }
        /// <summary>
        /// This constructor is used when only the Accuracy property is known.
        /// </summary>
        /// <param name="accuracy">Indicates how accurate the time data is compared to a primary time source.Valid only if
        /// Included parameter has the Accuracy bit set to 1.</param>
        public TimeQuality(Accuracy accuracy) : this(Components.Accuracy, accuracy, Plugins.Certainty.Unspecified, Plugins.LeapSecond.None)
        { }
        /// <summary>
        /// This constructor is used when only the LeapSecond property is known.
        /// </summary>
        /// <param name="leapSecond">Indicates whether the time source experienced a leap second.Valid only if the Included
        /// parameter has the LeapSecond bit set to 1.</param>
        public TimeQuality(LeapSecond leapSecond) : this(Components.LeapSecond, Plugins.Accuracy.Locked, Plugins.Certainty.Unspecified, leapSecond)
        { }
        /// <summary>
        /// This constructor creates an object from an integer value describing all TimeQuality components.
        /// </summary>
        /// <param name="quality"> Time quality.</param>
        public TimeQuality(int quality)
        {
            // Inverse of Value. Each mask keeps one byte, so the sign extension of a negative
            // quality does not leak into LeapSecond. new TimeQuality(q.Value) reproduces q when
            // every field is below 256.
            LeapSecond = (LeapSecond)((quality >> 24) & 0xFF);
            Accuracy = (Accuracy)((quality >> 16) & 0xFF);
            Certainty = (Certainty)((quality >> 8) & 0xFF);
            Included = (Components)(quality & 0xFF);
        }
        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="that">The object to be cloned.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public TimeQuality(TimeQuality that)
        {
            // A null source throws instead of producing a default quality.
            if (that == null)
            {
                throw new ArgumentNullException(nameof(that));
            }
            // All four fields are enums, so the copy shares nothing with that.
            Included = that.Included;
            Accuracy = that.Accuracy;
            Certainty = that.Certainty;
            LeapSecond = that.LeapSecond;
        }
    }
}
