using System.Collections.Generic;
using System.Text;
using System.IO;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  Result of polling a log, contains a series of results from plugin based on measured values and events
  ///  extracted from the physical device(s).
  ///</summary>
  public class ResultFromPluginLogPoll : ResultFromPlugin
  {
    ///<summary>
    ///  The input(s) involved in the trend poll.
    ///</summary>
    public string[] LogInputs { get; set; }

    ///<summary>
    ///  The number of polled results remaining in the trend until the plugin has no more results to return.
    ///</summary>
    public int NumberOfRemainingRecords { get; set; }

    ///<summary>
    ///  The trended results returned to the browser in response to the trend poll.
    ///</summary>
    public ResultFromPluginRecord[] Records { get; set; }

    ///<summary>
    ///  Create a new instance with a specific status, plugin log input(s), records remaining to extract, and results.
    ///</summary>
    ///<param name="status">Completion status, see <see cref="CompletionStatus"/>.</param>
    ///<param name="logInputs">The plugin inputs involved in this log poll.</param>
    ///<param name="numberOfRemainingRecords">
    ///  Remaining number of trend records, -1 if the number of remaining records
    ///  are unknown.
    ///</param>
    ///<param name="records">
    ///  Results of the poll request to the plugin.
    ///</param>
    public ResultFromPluginLogPoll(CompletionStatus status, string[] logInputs, int numberOfRemainingRecords, ResultFromPluginRecord[] records) 
      : base(StatementExchangeUnit.SerializationClassTokenId.ResultLogPollId, status)
    {
      LogInputs = logInputs;
      NumberOfRemainingRecords = numberOfRemainingRecords;
      Records = records;
    }

    ///<summary>
    ///  Create a new instance with good completion status, plugin log input(s), count of remaining trend results, and the results
    ///  extracted for the plugin.
    ///</summary>
    ///<param name="logInputs">The plugin inputs involved in this log poll.</param>
    ///<param name="numberOfRemainingRecords">
    ///  Remaining number of trend records, -1 if the number of remaining records
    ///  are unknown.
    ///</param>
    ///<param name="records">
    ///  Results of the poll request to the plugin.
    ///</param>
    public ResultFromPluginLogPoll(string[] logInputs, int numberOfRemainingRecords, ResultFromPluginRecord[] records) :
      this(CompletionStatus.Good, logInputs, numberOfRemainingRecords, records)
    {
    }

    ///<summary>
    ///  Create a new instance from binary data, deserializes the binary content to live .NET objects.
    ///</summary>
    ///<param name="binaryReader">The source for deserialization.</param>
    ///<remarks>
    ///  This constructor is used by the <see cref="ResultFromPlugin.Deserialize"/> method to create a
    ///  <code>ResultFromPluginLogPoll</code> from a binary stream.
    ///</remarks>
    internal ResultFromPluginLogPoll(BinaryReader binaryReader) : base(binaryReader)
    {
      // Inputs come first, prefixed by their count. A count of 0 leaves LogInputs null, so an
      // empty array on the sending side arrives as null.
      var logInputsLength = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
      if (logInputsLength > 0)
      {
        var logInputs = new List<string>();
        for (var i = 0; i < logInputsLength; ++i)
        {
          // Null entries were written as empty strings, so they arrive as "".
          logInputs.Add(binaryReader.ReadString());
        }
        LogInputs = logInputs.ToArray();
      }
      // May be -1, meaning the remaining count is unknown.
      NumberOfRemainingRecords = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
      // As with the inputs, a record count of 0 leaves Records null. Each record carries its own
      // token and is built by ResultFromPluginRecord.Deserialize, which returns null for a token
      // it does not handle.
      var recordsLength = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
      if (recordsLength > 0)
      {
        var records = new List<ResultFromPluginRecord>();
        for (var i = 0; i < recordsLength; ++i)
        {
          records.Add(ResultFromPluginRecord.Deserialize(binaryReader));
        }
        Records = records.ToArray();
      }
    }

    ///<summary>
    ///  Write the content of an instance to binary writer.
    ///</summary>
    ///<param name="binaryWriter">The receiving binary stream.</param>
    public override void Serialize(BinaryWriter binaryWriter)
    {
      base.Serialize(binaryWriter);
      // A null array is written as count 0, exactly like an empty one.
      var logInputsLength = LogInputs == null ? 0 : LogInputs.Length;
      StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, logInputsLength);
      for (var i = 0; i < logInputsLength; ++i)
      {
        binaryWriter.Write(LogInputs[i] == null ? string.Empty : LogInputs[i]);
      }
      // The remaining count sits between the inputs and the records in both Serialize and the
      // reader constructor.
      StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, NumberOfRemainingRecords);
      var recordsLength = Records == null ? 0 : Records.Length;
      StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, recordsLength);
      for (var i = 0; i < recordsLength; ++i)
      {
        // Records get no null substitution as the inputs do, so every entry must be non-null.
        Records[i].Serialize(binaryWriter);
      }
    }

    ///<summary>
    ///  Get a string with diagnostics information about this instance.
    ///</summary>
    ///<returns>
    ///  The statement id, the type marker "=Log", the base diagnostics, the log inputs, the remaining count and the records.
    ///</returns>
    ///<remarks>
    ///  This method is useful to trace what is taking place between plugin and browser, which would otherwise be difficult
    ///  to capture.
    ///</remarks>
    public override string ToDiagnosticString()
    {
      // Output looks like {id =Log base ["a" "b"]-1[{...},{...}]}, with the remaining count
      // directly after the closing bracket and no space.
      var stringBuilder = new System.Text.StringBuilder();
      stringBuilder.Append('{');
      stringBuilder.Append(StatementId);
      stringBuilder.Append(' ');
      stringBuilder.Append("=Log");
      stringBuilder.Append(' ');
      stringBuilder.Append(base.ToDiagnosticString());
      var logInputsCount = LogInputs == null ? 0 : LogInputs.Length;
      stringBuilder.Append(' ');
      stringBuilder.Append('[');
      for (var i = 0; i < logInputsCount; ++i)
      {
        stringBuilder.Append('"');
        // "[null]" distinguishes a null input from an empty one, which shows as "".
        stringBuilder.Append(LogInputs[i] == null ? "[null]" : LogInputs[i]);
        stringBuilder.Append('"');
        if (i < logInputsCount - 1)
        {
          stringBuilder.Append(' ');
        }
      }
      stringBuilder.Append(']');
      stringBuilder.Append(NumberOfRemainingRecords.ToString());
      stringBuilder.Append('[');
      {
        var recordsCount = Records == null ? 0 : Records.Length;
        for (var i = 0; i < recordsCount; ++i)
        {
          stringBuilder.Append(Records[i].ToDiagnosticString());
          if (i < recordsCount - 1)
          {
            stringBuilder.Append(',');
          }
        }
      }
      stringBuilder.Append(']');
      stringBuilder.Append('}');
      return stringBuilder.ToString();
    }
  }
}
