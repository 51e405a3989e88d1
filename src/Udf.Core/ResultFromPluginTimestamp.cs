using System.IO;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  ResultFromPluginTimestamp can be used to publish timestamps as a result from a plugin.
  ///</summary>
  public class ResultFromPluginTimestamp : ResultFromPlugin
  {
    ///<summary>
    ///  The resulting value published from the plugin.
    ///</summary>
    public Timestamp Value { get; set; }

    ///<summary>
    ///  Create a new instance with a specific status and timestamp content.
    ///</summary>
    ///<param name="status">Completion status, see <see cref="CompletionStatus"/>.</param>
    ///<param name="value">The resulting value published from the plugin.</param>
    public ResultFromPluginTimestamp(CompletionStatus status, Timestamp value) 
      : base(StatementExchangeUnit.SerializationClassTokenId.ResultTimestampId, status)
    {
      // Value sits after the base result fields in both Serialize and the reader constructor.
      Value = value;
    }

    ///<summary>
    ///  Create a new instance with good completion status and timestamp value.
    ///</summary>
    ///<param name="value">The resulting value published from the plugin.</param>
    public ResultFromPluginTimestamp(Timestamp value) : this(CompletionStatus.Good, value)
    {
    }

    ///<summary>
    ///  Create a new instance based on binary input.
    ///</summary>
    ///<param name="binaryReader">The source for deserialization.</param>
    ///<remarks>
    ///  This constructor is used by the <see cref="ResultFromPlugin.Deserialize"/> method to create a
    ///  <code>ResultFromPluginTimestamp</code> from a binary stream.
    ///</remarks>
    internal ResultFromPluginTimestamp(BinaryReader binaryReader) : base(binaryReader)
    {
      // Uses the same ReadTimestamp as the base header, so Serialize must write the value with the
      // matching WriteTimestamp.
      Value = StatementExchangeUnit.ReadTimestamp(binaryReader);
    }

    ///<summary>
    ///  Write the content of an instance to binary writer.
    ///</summary>
    ///<param name="binaryWriter">The receiving binary stream.</param>
    public override void Serialize(BinaryWriter binaryWriter)
    {
      base.Serialize(binaryWriter);
      // Written after the base fields, in the position the reader constructor reads it.
      StatementExchangeUnit.WriteTimestamp(binaryWriter, Value);
    }

    ///<summary>
    ///  Get a string with diagnostics information about this instance.
    ///</summary>
    ///<returns>
    ///  The statement id, the type marker "=Tim", the base diagnostics and the timestamp.
    ///</returns>
    public override string ToDiagnosticString()
    {
      var stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append('{');
      stringBuilder.Append(StatementId);
      stringBuilder.Append(' ');
      stringBuilder.Append("=Tim");
      stringBuilder.Append(' ');
      stringBuilder.Append(base.ToDiagnosticString());
      stringBuilder.Append(' ');
      // Formatted by the same helper as the header timestamp, so both timestamps look alike in the
      // trace, with the value last before the brace.
      StatementExchangeUnit.AppendDiagnosticsString(Value, stringBuilder);
      stringBuilder.Append('}');
      return stringBuilder.ToString();
    }
  }
}
