using System.IO;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  Common base for a number of common log records produced and published by plugins.
  ///</summary>
  public abstract class ResultFromPluginRecord
  {
    ///<summary>
    ///  The type token of a record, this token is used to support serialization/deserialization of
    ///  the record in order to support communication between plugin/edge agent and the edge gateway.
    ///</summary>
    ///<remarks>
    ///  In order for the sub-class specific code to be entered on deserialization, the sub-classes
    ///  need to be identifiable, i.e. actually indicated through this token.
    ///</remarks>
    public StatementExchangeUnit.SerializationClassTokenId TokenId { get; set; }

    ///<summary>
    ///  The timestamp of the value or event.
    ///</summary>
    public Timestamp Timestamp { get; set; }

    ///<summary>
    ///  Used to correlate the responses with requests made by the plugins. Zero means uncorrelated,
    ///  anything else must correspond to a correlation id using for requests.
    ///</summary>
    public int CorrelationId { get; set; }

    ///<summary>
    ///  Used to correlate the records with values polled from the controller/device.
    ///</summary>
    ///<remarks>
    ///  If no logic to identify polled value exist, then the cookie identifier is 0.
    ///</remarks>
    public int CookieId { get; set; }

    ///<summary>
    ///  Used to find and update value polled from controller/device. When the same device/controller supports many logs,
    ///  it becomes necessary to know what log a specific poll includes.
    ///</summary>
    public ulong Cookie { get; set; }

    ///<summary>
    ///  Base class constructor for record sub-classes with token, timestamp, correlation id, cookie id and cookie as argument.
    ///</summary>
    ///<param name="tokenId">The token id identifying the record sub-class for serialization.</param>
    ///<param name="timestamp">The precise timestamp for the value/event.</param>
    ///<param name="correlationId">Used by protocol to ensure result matches a request.</param>
    ///<param name="cookieId">Used by actual polling/value-lookup logic to update a specific value.</param>
    ///<param name="cookie">Used by actual instance polling/value-lookup logic to update a specific value.</param>
    protected ResultFromPluginRecord(StatementExchangeUnit.SerializationClassTokenId tokenId, Timestamp timestamp, int correlationId,
      int cookieId, ulong cookie)
    {
      // TokenId selects the subclass on deserialization, so each subclass passes its own token
      // here.
      TokenId = tokenId;
      Timestamp = timestamp;
      CorrelationId = correlationId;
      CookieId = cookieId;
      Cookie = cookie;
    }

    ///<summary>
    ///  Construct a new record from binary input.
    ///</summary>
    ///<param name="binaryReader">The serialized content used for deserialization.</param>
    protected ResultFromPluginRecord(BinaryReader binaryReader)
    {
      // The token is not read here. Deserialize reads it first and assigns TokenId after
      // construction. The rest must follow Serialize's order: timestamp, correlation id, cookie
      // id, then the 8-byte cookie.
      Timestamp = StatementExchangeUnit.ReadTimestamp(binaryReader);
      CorrelationId = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
      CookieId = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
      Cookie = binaryReader.ReadUInt64();
    }

    ///<summary>
    ///  Serializes a value/event instance.
    ///</summary>
    ///<param name="binaryWriter">Used by subclasses when writing sub-class specific values.</param>
    ///<remarks>
    ///  This is used with out the need to know the exact type of the record. Serialization uses virtual dispatch
    ///  to run the sub-class specific part of serialization, using the instance reference of the base class to
    ///  initiate the process.
    ///  The token written first indicates the type being serialized, so the complementary <code>Deserialize</code>
    ///  method can properly deserialize the binary stream content.
    ///</remarks>
    public virtual void Serialize(BinaryWriter binaryWriter)
    {
      // The token goes first as 2 bytes, so every token value must fit in 16 bits. Deserialize
      // reads it back with ReadUInt16.
      binaryWriter.Write((ushort)TokenId);
      // Subclass overrides call this first and append their own fields after it, so the header
      // always precedes them.
      StatementExchangeUnit.WriteTimestamp(binaryWriter, Timestamp);
      StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, CorrelationId);
      StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, CookieId);
      binaryWriter.Write(Cookie);
    }

    ///<summary>
    ///  Create an instance of an class based on binary input.
    ///</summary>
    ///<param name="binaryReader">The source of serialized data to deserialize.</param>
    ///<returns>An instance of the correct .NET type based on serialized content, null for an unknown token.</returns>
    public static ResultFromPluginRecord Deserialize(BinaryReader binaryReader)
    {
      ResultFromPluginRecord record = null;
      var tokenId = (StatementExchangeUnit.SerializationClassTokenId) binaryReader.ReadUInt16();
      // A new record type needs a case here plus an internal constructor taking a BinaryReader.
      // Without both it deserializes as null.
      switch (tokenId)
      {
        case StatementExchangeUnit.SerializationClassTokenId.LogRecordVoid:
          record = new LogRecordVoid(binaryReader);
          break;
        case StatementExchangeUnit.SerializationClassTokenId.LogRecordDataSamples:
          record = new LogRecordDataSamples(binaryReader);
          break;
        case StatementExchangeUnit.SerializationClassTokenId.LogRecordEvent:
          record = new LogRecordEvent(binaryReader);
          break;
        case StatementExchangeUnit.SerializationClassTokenId.LogRecordWaveform:
          record = new LogRecordWaveform(binaryReader);
          break;
      }
      // For an unknown token only the 2 token bytes have been consumed, and null is returned.
      if (record != null)
      {
        // The reader constructors do not set TokenId, so it is assigned here from the token just
        // read.
        record.TokenId = tokenId;
      }
      return record;
    }

    ///<summary>
    ///  Create string with diagnostics details about this instance. To be extended in sub-classes.
    ///</summary>
    ///<returns>
    ///  Timestamp, correlation id, cookie id and cookie separated by spaces.
    ///</returns>
    public virtual string ToDiagnosticString()
    {
      var stringBuilder = new System.Text.StringBuilder();
      // Subclasses wrap this in braces and add their own fields around it. Invariant culture keeps
      // the numbers stable across hosts.
      StatementExchangeUnit.AppendDiagnosticsString(Timestamp, stringBuilder); 
      stringBuilder.Append(' ');
      stringBuilder.Append(CorrelationId.ToString(System.Globalization.CultureInfo.InvariantCulture));
      stringBuilder.Append(' ');
      stringBuilder.Append(CookieId.ToString(System.Globalization.CultureInfo.InvariantCulture));
      stringBuilder.Append(' ');
      stringBuilder.Append(Cookie.ToString(System.Globalization.CultureInfo.InvariantCulture));
      return stringBuilder.ToString();
    }
  }
}
