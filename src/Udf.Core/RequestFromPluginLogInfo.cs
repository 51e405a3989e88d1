/*
 * Carries a list of input strings and a list of integer cookie ids from a plugin, writes them to a
 * binary stream, reads them back, and renders them as bracketed text for logs. Serialize first
 * lets the base class write its own fields, then writes a two-byte input count followed by each
 * string, then a cookie count and each id through the StatementExchangeUnit 7-bit helpers. The
 * reader constructor consumes that payload in the same order. Null arrays are written as zero
 * counts, so they come back as empty arrays rather than null.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.Globalization;
    using System.IO;
    using System.Text;
    using static StatementExchangeUnit;

    public class RequestFromPluginLogInfo : RequestFromPlugin
    {
        public string[] Inputs { get; set; }

        public int[] CookieIds { get; set; }

        public RequestFromPluginLogInfo(string[] inputs, int[] cookieIds)
            : base(SerializationClassTokenId.RequestFromPluginLogInfo)
        {
            Inputs = inputs;
            CookieIds = cookieIds;
        }

        /// <summary>
        /// Reads the payload in the order Serialize writes it after the base fields. The two counts
        /// use different encodings: a fixed ushort for inputs and Read7BitEncodedInt for cookies.
        /// This order must stay in step with Serialize.
        /// </summary>
        internal RequestFromPluginLogInfo(BinaryReader binaryReader)
        {
            var inputCount = binaryReader.ReadUInt16();
            Inputs = new string[inputCount];

            for (int i = 0; i < inputCount; i++)
            {
                Inputs[i] = binaryReader.ReadString();
            }

            // The cookie count and every id use the same helper that Serialize uses for them, so
            // the two sides agree on each value's width.
            var cookieCount = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
            CookieIds = new int[cookieCount];

            for (int i = 0; i < cookieCount; i++)
            {
                CookieIds[i] = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
            }
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);

            // The count travels as a ushort, so Inputs must hold at most 65535 entries for the
            // reader to see the same count.
            var inputCount = (ushort)(Inputs == null ? 0 : Inputs.Length);
            binaryWriter.Write(inputCount);

            for (int i = 0; i < inputCount; i++)
            {
                // A null entry is written as an empty string, so it reads back as "" rather than
                // null.
                binaryWriter.Write(Inputs[i] == null ? string.Empty : Inputs[i]);
            }

            var cookieCount = CookieIds == null ? 0 : CookieIds.Length;
            StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, cookieCount);

            for (int i = 0; i < cookieCount; i++)
            {
                StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, CookieIds[i]);
            }
        }

        /// <summary>
        /// Produces text such as {?lgi ["a" "[null]"] [3 7]}. Inputs appear in quotes separated by
        /// spaces, and a null input is shown as [null]. The cookie ids follow in invariant-culture
        /// digits, so the output does not vary with the thread culture.
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append("?lgi");

            int count = Inputs == null ? 0 : Inputs.Length;
            diag.Append(' ');
            diag.Append('[');

            for (var i = 0; i < count; i++)
            {
                diag.Append('"');
                diag.Append(Inputs[i] == null ? "[null]" : Inputs[i]);
                diag.Append('"');
                if (i < count - 1)
                {
                    diag.Append(' ');
                }
            }

            diag.Append(']');

            count = CookieIds == null ? 0 : CookieIds.Length;
            diag.Append(' ');
            diag.Append('[');

            for (var i = 0; i < count; i++)
            {
                diag.Append(CookieIds[i].ToString(CultureInfo.InvariantCulture));
                if (i < count - 1)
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
