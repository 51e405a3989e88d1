using System.Collections.Generic;
using System.IO;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  LogRecordWaveform captures waveforms.
  ///  Logically, this is a 2-d array of values. The first dimension is the cycle, second dimension is the
  /// point within a cycle.
  ///</summary>
  ///<value>
  ///  Waveforms are used to capture high frequency measurements, such as an open-close operation for a breaker, or
  ///  motor inrush current.
  ///</value>
  ///<remarks>
  ///  The samples are stored as a flat array: first all points of the first cycle, then all points of the second
  ///  cycle and so on. Time of first point and sampling frequency determine the time of each point.
  ///</remarks>
  public class LogRecordWaveform : ResultFromPluginRecord
  {
    ///<summary>
    ///  The time of the first point reported for this waveform.
    ///</summary>
    public Timestamp TimeOfFirstPoint { get; set; }

    ///<summary>
    ///  The frequency at which points were sampled.
    ///</summary>
    public double SamplingFrequency { get; set; }

    ///<summary>
    ///  Scale to multiple sample points with, before adding offset..
    ///</summary>
    public double Scale { get; set; }

    ///<summary>
    ///  Offset to add to scaled points.
    ///</summary>
    public double Offset { get; set; }

    /// <summary>
    ///   Samples of the waveform (cycles).
    /// </summary>
    public short[] Samples { get; set; }

    ///<summary>
    ///  Create a new log record waveform log from a live sample observed inside the plugin, the cookie is taken
    ///  from the timestamp ticks.
    ///</summary>
    ///<param name="timestamp">The timestamp of the value.</param>
    ///<param name="timeOfFirstPoint">The time the waveform occurred..</param>
    ///<param name="samplingFrequency">The frequency of points.</param>
    ///<param name="scale">Scale each observed sample by this number.</param>
    ///<param name="offset">Adjust each scaled sample with this number.</param>
    ///<param name="samples">First all points of first cycle, then all points of cycle no 2 and so on.</param>
    public LogRecordWaveform(Timestamp timestamp, Timestamp timeOfFirstPoint, double samplingFrequency, double scale, double offset,
      short[] samples)
      : this(timestamp, 0, 0, (ulong)timestamp.Value.Ticks, timeOfFirstPoint, samplingFrequency, scale, offset, samples)
    {
    }
    ///<summary>
    ///  Create a new log record waveform log from a live sample observed inside the plugin.
    ///</summary>
    ///<param name="timestamp">The timestamp of the value.</param>
    ///<param name="timeOfFirstPoint">The time the waveform occurred..</param>
    ///<param name="samplingFrequency">The frequency of points.</param>
    ///<param name="scale">Scale each observed sample by this number.</param>
    ///<param name="offset">Adjust each scaled sample with this number.</param>
    ///<param name="samples">First all points of first cycle, then all points of cycle no 2 and so on.</param>
    ///<param name="cookie">The cookie value used to lookup objects in cache when polling controller/device for values and waveforms.</param>
    public LogRecordWaveform(Timestamp timestamp, Timestamp timeOfFirstPoint, double samplingFrequency, double scale, double offset,
      short[] samples, ulong cookie)
      : this(timestamp, 0, 0, cookie, timeOfFirstPoint, samplingFrequency, scale, offset, samples)
    {
    }
    ///<summary>
    ///  Create a new log record waveform log from a live sample observed inside the plugin.
    ///</summary>
    ///<param name="timestamp">The timestamp of the value.</param>
    ///<param name="correlationId">To be used by plugin logic to correlate result with poll request (so it knows which request the callback belongs to).</param>
    ///<param name="cookieId">The cookie is used to lookup objects in cache when polling controller/device for values and waveforms, cookie id is an id associated with that cookie.</param>
    ///<param name="cookie">The cookie value used to lookup objects in cache when polling controller/device for values and waveforms.</param>
    ///<param name="timeOfFirstPoint">The time the waveform occurred..</param>
    ///<param name="samplingFrequency">The frequency of points.</param>
    ///<param name="scale">Scale each observed sample by this number.</param>
    ///<param name="offset">Adjust each scaled sample with this number.</param>
    ///<param name="samples">First all points of first cycle, then all points of cycle no 2 and so on.</param>
    public LogRecordWaveform(Timestamp timestamp, int correlationId, int cookieId, ulong cookie, 
      Timestamp timeOfFirstPoint, double samplingFrequency, double scale, double offset, short[] samples)
      : base(StatementExchangeUnit.SerializationClassTokenId.LogRecordWaveform, 
        timestamp, correlationId, cookieId, cookie)
    {
      TimeOfFirstPoint = timeOfFirstPoint;
      // Point n lies n / SamplingFrequency seconds after TimeOfFirstPoint; at 1000 Hz, point 250
      // is 0.25 s later.
      SamplingFrequency = samplingFrequency;
      Scale = scale;
      // A sample's physical value is sample * Scale + Offset: 1200 with scale 0.01 and offset -5
      // gives 7.
      Offset = offset;
      Samples = samples;
    }

    ///<summary>
    ///  Create an instance from binary stream (deserialize an instance).
    ///</summary>
    ///<param name="binaryReader">The source for deserialization.</param>
    internal LogRecordWaveform(BinaryReader binaryReader) : base(binaryReader)
    {
      // The read order must mirror Serialize exactly: first point time, frequency, scale, offset,
      // count, then samples.
      TimeOfFirstPoint = StatementExchangeUnit.ReadTimestamp(binaryReader);
      SamplingFrequency = binaryReader.ReadDouble();
      Scale = binaryReader.ReadDouble();
      Offset = binaryReader.ReadDouble();
      // The count is 7-bit encoded, and each sample that follows is a 2-byte Int16.
      var numberOfSamples = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
      // A negative count is rejected. No upper bound is applied, and a stream shorter than the
      // count ends in EndOfStreamException from ReadInt16.
      if (numberOfSamples < 0)
      {
        throw new InvalidDataException("Negative number of samples.");
      }
      var samples = new List<short>();
      for (var i = 0; i < numberOfSamples; ++i)
      {
        samples.Add(binaryReader.ReadInt16());
      }
      // Always an array after decoding, empty when the count is zero.
      Samples = samples.ToArray();
    }

    ///<summary>
    ///  Serialize this instance to a binary writer.
    ///</summary>
    ///<param name="binaryWriter">The receiving binary stream.</param>
    public override void Serialize(BinaryWriter binaryWriter)
    {
      base.Serialize(binaryWriter);
      StatementExchangeUnit.WriteTimestamp(binaryWriter, TimeOfFirstPoint);
      binaryWriter.Write(SamplingFrequency);
      binaryWriter.Write(Scale);
      binaryWriter.Write(Offset);
      // A null Samples is written as count 0 and reads back as an empty array, not null.
      var numberOfSamples = Samples == null ? 0 : Samples.Length;
      StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, numberOfSamples);
      for (var i = 0; i < numberOfSamples; ++i)
      {
        binaryWriter.Write(Samples[i]);
      }
    }

    ///<summary>
    ///  Create a diagnostics string for this instance.
    ///</summary>
    ///<returns>The base diagnostics, time of first point, sampling frequency, scale, offset and the samples in brackets.</returns>
    public override string ToDiagnosticString()
    {
      var stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append('{');
      stringBuilder.Append(base.ToDiagnosticString());
      stringBuilder.Append(' ');
      // Fields are space-separated in serialization order, but no space comes before '[', so the
      // offset runs straight into the sample list.
      StatementExchangeUnit.AppendDiagnosticsString(TimeOfFirstPoint, stringBuilder);
      stringBuilder.Append(' ');
      stringBuilder.Append(SamplingFrequency.ToString(System.Globalization.CultureInfo.InvariantCulture));
      stringBuilder.Append(' ');
      stringBuilder.Append(Scale.ToString(System.Globalization.CultureInfo.InvariantCulture));
      stringBuilder.Append(' ');
      stringBuilder.Append(Offset.ToString(System.Globalization.CultureInfo.InvariantCulture));
      stringBuilder.Append('[');
      // Same cap as the other sample records: after the 256th sample, "..." replaces any remaining
      // values.
      for (var i = 0; Samples != null && i < Samples.Length; ++i)
      {
        // InvariantCulture keeps the output the same regardless of the machine's locale.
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
