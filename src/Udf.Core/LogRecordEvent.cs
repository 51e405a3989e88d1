using System.IO;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  LogRecordEvent captures the information needed to indicate that an event occurred. It holds both
  ///  the mandatory event attributes, as well as the cause and effect attributes.
  ///</summary>
  public class LogRecordEvent : ResultFromPluginRecord
  {
    ///<summary>
    ///  Event type, an id of 32 bits.
    ///</summary>
    public uint EventType { get; set; }

    ///<summary>
    ///  The priority of the event.
    ///</summary>
    public byte Priority { get; set; }

    ///<summary>
    ///  Event reference id, any identifier of the event.
    ///</summary>
    public string EventId { get; set; }

    ///<summary>
    ///  The cause pair, this can be any name/value pair, such as Mixer=Off.
    ///</summary>
    public string Cause { get; set; }

    ///<summary>
    ///  The cause value, for instance boolean, such as On or Off.
    ///</summary>
    public string CauseValue { get; set; }

    ///<summary>
    ///  The effect pair, this can be any name/value pair, for instance Proofer_Temp[C]=33.523100".
    ///</summary>
    public string Effect { get; set; }

    ///<summary>
    ///  An effect, such as a value or measurement, or further description of the event cause.
    ///</summary>
    public string EffectValue { get; set; }

    ///<summary>
    ///  Create a new event instance based on a minimal amount of information, the cookie
    ///  is taken from the timestamp ticks.
    ///</summary>
    ///<param name="timestamp">The timestamp of the event.</param>
    ///<param name="priority">The event priority: low, medium, high, world crashing.</param>
    ///<param name="eventId">Bit index, or any identifier of the event. This id is static, such as a tag that corresponds to a numeric id.</param>
    ///<param name="cause">Identifier and description for the cause.</param>
    ///<param name="causeValue">Value and description for cause, such as Off (off state for a switch or coil).</param>
    ///<param name="effect">What observed happened as a consequence of cause.</param>
    ///<param name="effectValue">Value and description of effect, such as 34.5.</param>
    public LogRecordEvent(Timestamp timestamp, byte priority, string eventId, string cause,
      string causeValue, string effect, string effectValue)
      : this(timestamp, 0, 0, (ulong)timestamp.Value.Ticks, 0,  priority, eventId, cause, causeValue, effect, effectValue)
    {
    }

    ///<summary>
    ///  Create a new event instance based on a minimal amount of information and a cookie.
    ///</summary>
    ///<param name="timestamp">The timestamp of the event.</param>
    ///<param name="priority">The event priority: low, medium, high, world crashing.</param>
    ///<param name="eventId">Bit index, or any identifier of the event. This id is static, such as a tag that corresponds to a numeric id.</param>
    ///<param name="cause">Identifier and description for the cause.</param>
    ///<param name="causeValue">Value and description for cause, such as Off (off state for a switch or coil).</param>
    ///<param name="effect">What observed happened as a consequence of cause.</param>
    ///<param name="effectValue">Value and description of effect, such as 34.5.</param>
    ///<param name="cookie">The cookie value for use to lookup in cache.</param>
    public LogRecordEvent(Timestamp timestamp, byte priority, string eventId, string cause,
      string causeValue, string effect, string effectValue, ulong cookie)
      : this(timestamp, 0, 0, cookie, 0, priority, eventId, cause, causeValue, effect, effectValue)
    {
    }

    ///<summary>
    ///  Create a new event instance with an event type and a cookie.
    ///</summary>
    ///<param name="timestamp">The timestamp of the event.</param>
    ///<param name="eventType">The event type is an id of 32 bits.</param>
    ///<param name="priority">The event priority: low, medium, high, world crashing.</param>
    ///<param name="eventId">Bit index, or any identifier of the event. This id is static, such as a tag that corresponds to a numeric id.</param>
    ///<param name="cause">Identifier and description for the cause.</param>
    ///<param name="causeValue">Value and description for cause, such as Off (off state for a switch or coil).</param>
    ///<param name="effect">What observed happened as a consequence of cause.</param>
    ///<param name="effectValue">Value and description of effect, such as 34.5.</param>
    ///<param name="cookie">The cookie value for use to lookup in cache.</param>
    public LogRecordEvent(Timestamp timestamp, uint eventType, byte priority, string eventId, string cause,
      string causeValue, string effect, string effectValue, ulong cookie)
      : this(timestamp, 0, 0, cookie, eventType, priority, eventId, cause, causeValue, effect, effectValue)
    {
    }

    ///<summary>
    ///  Create a new event instance.
    ///</summary>
    ///<param name="timestamp">The timestamp of the event.</param>
    ///<param name="correlationId">Used by protocol to ensure events are correlated to requests.</param>
    ///<param name="cookieId">The id of the cookie.</param>
    ///<param name="cookie">The cookie value for use to lookup in cache.</param>
    ///<param name="eventType">The event type is an id of 32 bits.</param>
    ///<param name="priority">The event priority: low, medium, high, world crashing.</param>
    ///<param name="eventId">Bit index, or any identifier of the event. This id is static, such as a tag that corresponds to a numeric id.</param>
    ///<param name="cause">Identifier and description for the cause.</param>
    ///<param name="causeValue">Value and description for cause, such as Off (off state for a switch or coil).</param>
    ///<param name="effect">What observed happened as a consequence of cause.</param>
    ///<param name="effectValue">Value and description of effect, such as 34.5.</param>
    public LogRecordEvent(Timestamp timestamp, int correlationId, int cookieId, ulong cookie, 
      uint eventType, byte priority, string eventId, string cause,
      string causeValue, string effect, string effectValue)
      : base(StatementExchangeUnit.SerializationClassTokenId.LogRecordEvent, 
      timestamp, correlationId, cookieId, cookie)
    {
      // Every other constructor forwards here with correlation id and cookie id 0. The minimal one
      // also passes event type 0 and uses the timestamp ticks as the cookie.
      EventType = eventType;
      Priority = priority;
      EventId = eventId;
      Cause = cause;
      CauseValue = causeValue;
      Effect = effect;
      EffectValue = effectValue;
    }
    ///<summary>
    ///  Create a new event instance from a binary input stream.
    ///</summary>
    ///<param name="binaryReader">The stream from which to deserialize a new event instance.</param>
    internal LogRecordEvent(BinaryReader binaryReader) : base(binaryReader)
    {
      // The base constructor has already read the header, and the token was read before that by
      // ResultFromPluginRecord.Deserialize. Read order must match Serialize exactly: event type,
      // priority, then the five strings. EventType travels as an int in both directions, so the
      // two casts must change together.
      EventType = (uint)StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
      Priority = binaryReader.ReadByte();
      // Null strings are written as empty, so after a round trip these properties are never null.
      EventId = binaryReader.ReadString();
      Cause = binaryReader.ReadString();
      CauseValue = binaryReader.ReadString();
      Effect = binaryReader.ReadString();
      EffectValue = binaryReader.ReadString();
    }

    ///<summary>
    ///  Serialize this event instance to a binary writer stream.
    ///</summary>
    ///<param name="binaryWriter">The stream to write the content of this instance to.</param>
    public override void Serialize(BinaryWriter binaryWriter)
    {
      // The base writes the token and header first, and the reader constructor depends on that
      // prefix.
      base.Serialize(binaryWriter);
      StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, (int)EventType); 
      binaryWriter.Write(Priority);
      // BinaryWriter.Write(string) throws ArgumentNullException on null, hence the empty-string
      // substitution for each field.
      binaryWriter.Write((EventId == null) ? string.Empty : EventId);
      binaryWriter.Write((Cause == null) ? string.Empty : Cause);
      binaryWriter.Write((CauseValue == null) ? string.Empty : CauseValue);
      binaryWriter.Write((Effect == null) ? string.Empty : Effect);
      binaryWriter.Write((EffectValue == null) ? string.Empty : EffectValue);
    }

    ///<summary>
    ///  Create a diagnostics string for this instance.
    ///</summary>
    ///<returns>The base diagnostics followed by the event attributes separated by spaces.</returns>
    public override string ToDiagnosticString()
    {
      // A null string field appends nothing. For example, a null EventId leaves two spaces in a
      // row between priority and cause.
      var stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append('{');
      stringBuilder.Append(base.ToDiagnosticString());
      stringBuilder.Append(' ');
      // Invariant culture keeps the numbers independent of the host locale.
      stringBuilder.Append(EventType.ToString(System.Globalization.CultureInfo.InvariantCulture));
      stringBuilder.Append(' ');
      stringBuilder.Append(Priority.ToString(System.Globalization.CultureInfo.InvariantCulture));
      stringBuilder.Append(' ');
      stringBuilder.Append(EventId);
      stringBuilder.Append(' ');
      stringBuilder.Append(Cause);
      stringBuilder.Append(' ');
      stringBuilder.Append(CauseValue);
      stringBuilder.Append(' ');
      stringBuilder.Append(Effect);
      stringBuilder.Append(' ');
      stringBuilder.Append(EffectValue);
      stringBuilder.Append('}');
      return stringBuilder.ToString();
    }
  }
}
