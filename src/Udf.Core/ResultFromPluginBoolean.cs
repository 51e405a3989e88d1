using System;
using System.Globalization;
using System.IO;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  ResultFromPluginBoolean can be used to publish Boolean as a result from a plugin.
  ///</summary>
  public class ResultFromPluginBoolean : ResultFromPlugin
  {
    ///<summary>
    ///  This value of the result being published.
    ///</summary>
    public bool Value { get; set; }

    ///<summary>
    ///  Create a new instance with a specific completion status and boolean content.
    ///</summary>
    ///<param name="status">Completion status, see <see cref="CompletionStatus" /></param>
    ///<param name="value">The resulting value published from the plugin.</param>
    public ResultFromPluginBoolean(CompletionStatus status, bool value) 
      : base(StatementExchangeUnit.SerializationClassTokenId.ResultBooleanId, status)
    {
      // Value is the only field beyond the base result, and Serialize and the reader constructor
      // handle it as one trailing bool.
      Value = value;
    }

    ///<summary>
    ///  Create a new instance with good completion status and boolean value.
    ///</summary>
    ///<param name="value">The resulting value published from the plugin.</param>
    public ResultFromPluginBoolean(bool value) : this(CompletionStatus.Good, value)
    {
    }

    ///<summary>
    ///  Create a new instance based on binary input.
    ///</summary>
    ///<param name="binaryReader">The source for deserialization.</param>
    ///<remarks>
    ///  This constructor is used by the <see cref="ResultFromPlugin.Deserialize" /> method to create a
    ///  <code>ResultFromPluginBoolean</code> from a binary stream.
    ///</remarks>
    internal ResultFromPluginBoolean(BinaryReader binaryReader) : base(binaryReader)
    {
      // Runs after the base constructor has consumed the base fields. BinaryReader reads a bool as
      // one byte, matching Write(bool) in Serialize.
      Value = binaryReader.ReadBoolean();
    }

    ///<summary>
    ///  Write the content of an instance to binary writer.
    ///</summary>
    ///<param name="binaryWriter">The receiving binary stream.</param>
    public override void Serialize(BinaryWriter binaryWriter)
    {
      base.Serialize(binaryWriter);
      // Written after the base fields, in the position the reader constructor expects.
      binaryWriter.Write(Value);
    }

    ///<summary>
    ///  Get a string with diagnostics information about this instance.
    ///</summary>
    ///<returns>
    ///  The statement id, the type marker "=Bln", the base diagnostics and the value.
    ///</returns>
    public override string ToDiagnosticString()
    {
      var stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append('{');
      stringBuilder.Append(StatementId);
      stringBuilder.Append(' ');
      stringBuilder.Append("=Bln");
      stringBuilder.Append(' ');
      stringBuilder.Append(base.ToDiagnosticString());
      stringBuilder.Append(' ');
      // Boolean ignores the provider and always gives "True" or "False".
      stringBuilder.Append(Value.ToString(CultureInfo.InvariantCulture));
      stringBuilder.Append('}');
      return stringBuilder.ToString();
    }
  }
}
