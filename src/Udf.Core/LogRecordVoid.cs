using System.IO;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  A plugin may publish LogRecordVoid records in response to log polls.
  ///  The void record is not actually an event or value record, but an "empty" version, carrying only
  ///  the cookie id and cookie.
  /// </summary>
  public class LogRecordVoid: ResultFromPluginRecord
  {
    ///<summary>
    ///  A void record with no meaning other than carrying a cookie.
    ///</summary>
    ///<param name="cookie">Cookie value to be used to lookup value in a cache.</param>
    public LogRecordVoid(ulong cookie) : this(0, cookie)
    {
    }

    ///<summary>
    ///  Create a new instance with a cookie id and cookie
    ///  to identify where to do a cache lookup for.
    ///</summary>
    ///<param name="cookieId">Use cookie id to support value lookup in cache.</param>
    ///<param name="cookie">Cookie value to be used to lookup value in a cache.</param>
    public LogRecordVoid(int cookieId, ulong cookie)
      : base(StatementExchangeUnit.SerializationClassTokenId.LogRecordVoid, new Timestamp(0d, 0), 0, cookieId, cookie)
    {
    }

    ///<summary>
    ///  Deserialize instance from a binary stream.
    ///</summary>
    ///<param name="binaryReader">The binary input used for deserialization.</param>
    internal LogRecordVoid(BinaryReader binaryReader) : base(binaryReader)
    {
    }

    ///<summary>
    ///  Serialize an instance to a binary stream, this functions only pick in a writer to
    ///  serialize this instance to supporting appropriate virtual dispatchers in generic <see cref="ResultFromPluginRecord.Deserialize"/>
    ///  mechanism.
    ///</summary>
    ///<param name="binaryWriter">The output for serialization.</param>
    public override void Serialize(BinaryWriter binaryWriter)
    {
      // Only the base header is written, and the reader constructor correspondingly reads nothing
      // more. Deserialize tells this record apart solely by its token. Records built by the public
      // constructors carry new Timestamp(0d, 0) and correlation id 0.
      base.Serialize(binaryWriter);
    }

    ///<summary>
    ///  Diagnostic string for a void log record, the base diagnostics enclosed in braces.
    ///</summary>
    public override string ToDiagnosticString()
    {
      // The braces match the other record types, so nested records in a log poll trace stay
      // delimited.
      var stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append('{');
      stringBuilder.Append(base.ToDiagnosticString());
      stringBuilder.Append('}');
      return stringBuilder.ToString();
    }
  }
}
