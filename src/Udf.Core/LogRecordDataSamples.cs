using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  LogRecordDataSamples captures a set (array) of sampled floating point numbers. A LogRecordDataSamples
  ///  instance may contain from one to any number of samples.
  ///  The samples are serialized in the order of the <see cref="Samples"/> array.
  ///</summary>
  public class LogRecordDataSamples : ResultFromPluginRecord
  {
    ///<summary>
    ///  The floating point result of a result from plugin.
    ///</summary>
    public double[] Samples { get; set; }

    ///<summary>
    ///  Create a new float log record with result, the cookie is taken from the timestamp ticks.
    ///</summary>
    ///<param name="timestamp">Precise timestamp for this record.</param>
    ///<param name="value">The resulting floating point value.</param>
    public LogRecordDataSamples(Timestamp timestamp, double[] value)
      : this(timestamp, 0, 0, (ulong)timestamp.Value.Ticks, value)
    {
      // The cookie is the timestamp's tick count, so records with equal timestamps get equal
      // cookies.
      Samples = value;
    }

    ///<summary>
    ///  Create a new float log record with result and cookie.
    ///</summary>
    ///<param name="timestamp">Precise timestamp for this record.</param>
    ///<param name="value">The resulting floating point value.</param>
    ///<param name="cookie">The cookie value used to find a cached value for a specific log value when sending poll request to controller/device.</param>
    public LogRecordDataSamples(Timestamp timestamp, double[] value, ulong cookie)
      : this(timestamp, 0, 0, cookie, value)
    {
      Samples = value;
    }

    ///<summary>
    ///  Create a new float log record with result and cookie id and cookie.
    ///</summary>
    ///<param name="timestamp">Precise timestamp for this record.</param>
    ///<param name="correlationId">To be used by logic in worker to identify which request an asynchronous callback instance belongs to.</param>
    ///<param name="cookieId">The id of the cookie values used when sending poll request to the device.</param>
    ///<param name="cookie">The cookie value retrieved from a value at poll time used to find wich value to store the result in.</param>
    ///<param name="value">The resulting floating point value.</param>
    public LogRecordDataSamples(Timestamp timestamp, int correlationId, int cookieId, ulong cookie, double[] value)
      : base(StatementExchangeUnit.SerializationClassTokenId.LogRecordDataSamples, timestamp, correlationId, cookieId, cookie)
    {
      Samples = value;
    }

    ///<summary>
    ///  Decode a LogRecordDataSamples instance from a binary reader stream.
    ///</summary>
    ///<param name="binaryReader">The binary source from which to decode a LogRecordDataSamples instance.</param>
    internal LogRecordDataSamples(BinaryReader binaryReader) 
      : base(binaryReader)
    {
      // Wire layout after the base fields: a 7-bit encoded count, then that many 8-byte doubles.
      // Serialize must write the same order.
      var numberOfSamples = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
      // A negative count is rejected. No upper bound is applied, and a stream shorter than the
      // count ends in EndOfStreamException from ReadDouble.
      if (numberOfSamples < 0)
      {
        throw new InvalidDataException("Negative number of samples.");
      }
      var samples = new List<double>();
      for(var i = 0; i < numberOfSamples; ++i)
      {
        samples.Add(binaryReader.ReadDouble());
      }
      // Always an array after decoding; an empty one when the count is zero.
      Samples = samples.ToArray();
    }

    ///<summary>
    ///  Encode a LogRecordDataSamples result from a plugin to a binary writer stream.
    ///</summary>
    ///<param name="binaryWriter">The binary destination to where to encode a LogRecordDataSamples instance.</param>
    public override void Serialize(BinaryWriter binaryWriter)
    {
      base.Serialize(binaryWriter);
      // A null Samples is written as count 0, so it reads back as an empty array, not null.
      var numberOfSamples = Samples == null ? 0 : Samples.Length;
      StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, numberOfSamples);
      for (var i = 0; i < numberOfSamples; ++i)
      {
        binaryWriter.Write(Samples[i]);
      }
    }

    ///<summary>
    ///  Used for debugging, diagnostics and trace of internal state of each record. The state
    ///  captured includes the values belonging to <see cref="ResultFromPluginRecord"/>
    ///  and those of <see cref="LogRecordDataSamples"/>.
    ///</summary>
    ///<returns>The base diagnostics followed by the samples in brackets.</returns>
    public override string ToDiagnosticString()
    {
      var stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append('{');
      stringBuilder.Append(base.ToDiagnosticString());
      stringBuilder.Append('[');
      // Output is capped: once the 256th sample (i = 255) is written and more remain, "..."
      // replaces the rest. 300 samples print 256 values and "..."; exactly 256 print all of them.
      for (var i = 0; Samples != null && i < Samples.Length; ++i)
      {
        // InvariantCulture keeps '.' as the decimal separator whatever the machine's locale.
        stringBuilder.Append(Samples[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
        if (i >= 255 && i < Samples.Length - 1)
        {
          stringBuilder.Append("...");
          break;
        }
        if (i < Samples.Length - 1)
        {
          stringBuilder.Append(',');
        }
      }
      stringBuilder.Append(']');
      stringBuilder.Append('}');
      return stringBuilder.ToString();
    }
  }
}
