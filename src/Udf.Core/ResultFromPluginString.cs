using System.IO;
using System.Text;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  ResultFromPluginString can be used to publish strings as a result from a plugin.
  ///</summary>
  public class ResultFromPluginString : ResultFromPlugin
  {
    ///<summary>
    ///  The value of the result being published.
    ///</summary>
    public string Value { get; set; }

    ///<summary>
    ///  Create a new instance with a specific status and string content
    ///</summary>
    ///<param name="status">Good or failed <see cref="CompletionStatus"/> status</param>
    ///<param name="value">The resulting value from a plugin.</param>
    public ResultFromPluginString(CompletionStatus status, string value) : base(StatementExchangeUnit.SerializationClassTokenId.ResultStringId, status)
    {
      // Value may be null in memory; it only becomes empty when serialized.
      Value = value;
    }

    ///<summary>
    ///  Create a new instance with a good status and string content.
    ///</summary>
    ///<param name="value">The resulting value from a plugin.</param>
    public ResultFromPluginString(string value) : this(CompletionStatus.Good, value)
    {
    }

    ///<summary>
    ///  Create a new instance, deserializes and builds an instance. 
    ///</summary>
    ///<param name="binaryReader">The binary reader reading data written to the browsing plugin remoting connection.</param>
    ///<remarks>
    ///  This constructor is used by the <see cref="ResultFromPlugin.Deserialize"/> method to create a
    ///  <code>ResultFromPluginString</code> from a binary stream.
    ///</remarks>
    internal ResultFromPluginString(BinaryReader binaryReader) : base(binaryReader)
    {
      // Reads the length-prefixed string written by Serialize, so a null Value on the sending side
      // arrives as "".
      Value = binaryReader.ReadString();
    }

    ///<summary>
    ///  Write the content of an instance to binary writer.
    ///</summary>
    ///<param name="binaryWriter">The receiving binary stream.</param>
    public override void Serialize(BinaryWriter binaryWriter)
    {
      base.Serialize(binaryWriter);
      // BinaryWriter.Write(string) throws ArgumentNullException on null, so null is sent as an
      // empty string.
      binaryWriter.Write(Value == null ? string.Empty : Value);
    }

    ///<summary>
    ///  Get a string with diagnostics information about this instance.
    ///</summary>
    ///<returns>
    ///  The statement id, the type marker "=Str", the base diagnostics and the value.
    ///</returns>
    public override string ToDiagnosticString()
    {
      var stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append('{');
      stringBuilder.Append(StatementId);
      stringBuilder.Append(' ');
      stringBuilder.Append("=Str");
      stringBuilder.Append(' ');
      stringBuilder.Append(base.ToDiagnosticString());
      stringBuilder.Append(' ');
      // A null Value appends nothing, leaving a trailing space before the closing brace.
      stringBuilder.Append(Value);
      stringBuilder.Append('}');
      return stringBuilder.ToString();
    }
  }
}
