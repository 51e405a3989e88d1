using System.IO;
using System.Text;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  ResultFromPluginUnstructured can be used to publish unstructured data such as JSON as a result from a plugin.
  ///</summary>
  internal class ResultFromPluginUnstructured : ResultFromPlugin
  {
    ///<summary>
    ///  The value of the result being published, the bytes of the unstructured data such as JSON data.
    ///</summary>
    public byte[] Value { get; set; }

    ///<summary>
    ///  Create a new instance with a specific status and unstructured data content
    ///</summary>
    ///<param name="status">Good or failed <see cref="CompletionStatus"/> status</param>
    ///<param name="value">The resulting value published from the plugin.</param>
    public ResultFromPluginUnstructured(CompletionStatus status, byte[] value)
        : base(StatementExchangeUnit.SerializationClassTokenId.ResultUnstructuredId, status)
    {
        // The array is stored by reference, not copied. Null is accepted and goes on the wire as
        // length 0, so it reads back as an empty array.
        Value = value;
    }

    ///<summary>
    ///  Create a new instance with a Good status and unstructured data content.
    ///</summary>
    ///<param name="value">The resulting value published from the plugin.</param>
    public ResultFromPluginUnstructured(byte[] value) : this(CompletionStatus.Good, value)
    {
    }

    ///<summary>
    ///  Create a new instance from binary, deserializes and builds an instance. 
    ///</summary>
    ///<param name="binaryReader">The binary reader reading data written to the browsing plugin remoting connection.</param>
    ///<remarks>
    ///  This constructor is used by the <see cref="ResultFromPlugin.Deserialize"/> method to create a
    ///  <code>ResultFromPluginUnstructured</code> from a binary stream.
    ///</remarks>
    internal ResultFromPluginUnstructured(BinaryReader binaryReader) : base(binaryReader)
    {
        // The length is read after the base fields to match the write order in Serialize.
        var length = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
        Value = ReadBytesInChunks(binaryReader, length);
    }

    /// <summary>
    /// Collects the payload in pieces of at most 81920 bytes. A bogus length prefix then costs
    /// memory only for the bytes the stream actually delivers.
    /// </summary>
    private static byte[] ReadBytesInChunks(BinaryReader binaryReader, int length)
    {
        if (length <= 0)
        {
            // Zero yields an empty array. A negative length from a malformed prefix makes
            // ReadBytes throw ArgumentOutOfRangeException.
            return binaryReader.ReadBytes(length);
        }
        using (var buffer = new MemoryStream())
        {
            var remaining = length;
            while (remaining > 0)
            {
                var requested = System.Math.Min(remaining, 81920);
                var chunk = binaryReader.ReadBytes(requested);
                buffer.Write(chunk, 0, chunk.Length);
                remaining -= chunk.Length;
                // Fewer bytes than requested means end of stream. Reading stops and the truncated
                // data is returned without an exception.
                if (chunk.Length < requested)
                {
                    break;
                }
            }
            return buffer.ToArray();
        }
    }

    ///<summary>
    ///  Write the content of an instance to binary writer.
    ///</summary>
    ///<param name="binaryWriter">The receiving binary stream.</param>
    public override void Serialize(BinaryWriter binaryWriter)
    {
        // The base part is written before the payload because the binary reader constructor
        // consumes it first.
        base.Serialize(binaryWriter);
        var length = Value == null ? 0 : Value.Length;
        StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, length);
        if (Value != null)
        {
            binaryWriter.Write(Value);
        }
    }

    ///<summary>
    ///  Get a string with diagnostics information about this instance.
    ///</summary>
    ///<returns>
    ///  The statement id, the type marker "=Uns", the base diagnostics and the bytes as numbers.
    ///</returns>
    ///<remarks>
    ///  This method is useful to trace what is taking place between plugin and browser, which would otherwise be difficult
    ///  to capture.
    ///</remarks>
    public override string ToDiagnosticString()
    {
        var stringBuilder = new System.Text.StringBuilder();
        stringBuilder.Append('{');
        stringBuilder.Append(StatementId);
        stringBuilder.Append(' ');
        stringBuilder.Append("=Uns");
        stringBuilder.Append(' ');
        stringBuilder.Append(base.ToDiagnosticString());
        var count = (Value == null) ? 0 : Value.Length;
        for (var i = 0; i <  count; ++i)
        {
            stringBuilder.Append(' ');
            stringBuilder.Append(Value[i]);
            // Output is capped at the first 256 bytes. The "..." marker appears only if at least
            // one more byte exists, so a 256-byte value prints completely.
            if(i >= 255 && i < count - 1)
            {
                stringBuilder.Append("...");
                break;
            }
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

  }
}
