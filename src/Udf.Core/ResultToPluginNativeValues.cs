/*
 * A result sent to a plugin carrying a list of JSON texts, each parsed into either a plain value
 * or a per-item completion status. The original texts are kept in _jsonValue; Serialize writes
 * them and the diagnostic text shows them. RawValue holds the parsed form, which the accessors
 * read. Both constructors pass the texts through AssignValues, so after deserialization RawValue
 * is rebuilt from the texts rather than sent itself. Accessors tell a value from a status by
 * checking whether an entry is a boxed CompletionStatus.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;
    using System.Web.Script.Serialization;

    public class ResultToPluginNativeValues : ResultToPlugin
    {
        /// <summary>
        /// Kept alongside RawValue so the exact texts, not a re-encoding of the parsed values, go
        /// back over the wire.
        /// </summary>
        private string[] _jsonValue { get; set; }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public object[] RawValue { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        public CompletionStatus TryGetValue<TValue>(int index, out TValue value)
        {
            var rawValue = this.RawValue[index];
            var completionStatus = rawValue as CompletionStatus?;

            if (completionStatus.HasValue)
            {
                value = default(TValue);
                return completionStatus.Value;
            }

            try
            {
                value = (TValue)Convert.ChangeType(rawValue, typeof(TValue));
                return CompletionStatus.Okay;
            }
            catch
            {
                value = default(TValue);
                return CompletionStatus.ErrorDriver;
            }
        }

        /// <summary>
        /// Throws FormatException for any status other than Okay, including a failed conversion.
        /// Callers that need to tell these cases apart use TryGetValue or GetStatus.
        /// </summary>
        public TValue GetValue<TValue>(int index)
        {
            TValue result;

            if (TryGetValue(index, out result) != CompletionStatus.Okay)
            {
                throw new FormatException();
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Returns the parsed value without conversion, or null for a status entry. A null result
        /// therefore does not tell a JSON null from a status.
        /// </summary>
        public object GetValue(int index)
        {
            var rawValue = this.RawValue[index];
            if (rawValue is CompletionStatus)
            {
                return null;
            }

            return rawValue;
        }

        /// <summary>
        /// Reports Okay for every entry that is not a status, including a JSON null.
        /// </summary>
        public CompletionStatus GetStatus(int index)
        {
            var rawValue = this.RawValue[index];

            if (rawValue is CompletionStatus)
            {
                return (CompletionStatus)rawValue;
            }

            return CompletionStatus.Okay;
        }

        public ResultToPluginNativeValues(CompletionStatus status, params string[] jsonValue)
            : base(StatementExchangeUnit.SerializationClassTokenId.ResultToPluginNativeValues, status)
        {
            this.AssignValues(jsonValue);
        }

        internal ResultToPluginNativeValues(BinaryReader binaryReader)
            : base(binaryReader)
        {
            var count = binaryReader.ReadUInt16();
            var inputs = new string[count];

            for (var i = 0; i < count; i++)
            {
                inputs[i] = binaryReader.ReadString();
            }

            this.AssignValues(inputs);
        }

        /// <summary>
        /// Classifies one text. A JSON null gives null, a JSON object is read as a status through
        /// its Status member, and anything else is returned as parsed. An object without Status, a
        /// Status that Enum.ToObject cannot convert, or text that fails to parse all give
        /// ErrorSystemInternal.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static object ConvertJsonValue(JavaScriptSerializer serializer, string jsonValue)
        {
            try
            {
                var result = serializer.DeserializeObject(jsonValue);

                if (result == null)
                {
                    return null;
                }

                var dictionaryResult = result as IDictionary<string, object>;
                if (dictionaryResult != null)
                {
                    object output;

                    if (!dictionaryResult.TryGetValue("Status", out output))
                    {
                        return CompletionStatus.ErrorSystemInternal;
                    }

                    return (CompletionStatus)Enum.ToObject(typeof(CompletionStatus), output);
                }

                return result;
            }
            catch
            {
                return CompletionStatus.ErrorSystemInternal;
            }
        }

        /// <summary>
        /// A null array becomes empty, and one serializer instance is shared across the loop.
        /// RawValue always ends up the same length as _jsonValue, so the accessors' indexes line up
        /// with the texts.
        /// </summary>
        private void AssignValues(params string[] jsonValue)
        {
            this._jsonValue = jsonValue == null ? new string[0] : jsonValue;
            this.RawValue = new object[this._jsonValue.Length];

            var serializer = new JavaScriptSerializer();

            for (var i = 0; i < this._jsonValue.Length; i++)
            {
                this.RawValue[i] = ConvertJsonValue(serializer, this._jsonValue[i]);
            }
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);

            var length = this._jsonValue.Length;

            // The count is a ushort on both sides, so at most 65535 texts round-trip. A null text
            // is written as an empty string.
            binaryWriter.Write((ushort)length);

            for (var i = 0; i < length; i++)
            {
                binaryWriter.Write(this._jsonValue[i] == null ? string.Empty : this._jsonValue[i]);
            }
        }

        /// <summary>
        /// Produces text such as {=nvs Okay ["42" null]}. Each original text is quoted, and any
        /// text over 256 characters is cut to its first 256 followed by ....
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append("=nvs");
            diag.Append(' ');
            diag.Append(base.ToDiagnosticString());
            diag.Append(' ');
            diag.Append('[');

            for (var i = 0; i < this._jsonValue.Length; i++)
            {
                if (this._jsonValue[i] == null)
                {
                    diag.Append("null");
                }
                else
                {
                    diag.Append('"');
                    if (this._jsonValue[i].Length <= 256)
                    {
                        diag.Append(this._jsonValue[i]);
                    }
                    else
                    {
                        diag.Append(this._jsonValue[i].Substring(0, 256));
                        diag.Append("...");
                    }

                    diag.Append('"');
                }

                if (i < this._jsonValue.Length - 1)
                {
                    diag.Append(' ');
                }
            }

            diag.Append(']');
            diag.Append('}');

            return diag.ToString();
        }
    }
}
