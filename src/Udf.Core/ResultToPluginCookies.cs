/*
 * A result sent to a plugin that maps integer cookie ids to 64-bit values. After the token and
 * status, it writes the entry count and each key through Write7BitEncodedInt, with each value as
 * an 8-byte unsigned integer, in the dictionary's enumeration order. The reader rebuilds the
 * dictionary from the same sequence.
 */
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;

    public class ResultToPluginCookies : ResultToPlugin
    {
        public Dictionary<int, ulong> Cookies { get; private set; }

        public ResultToPluginCookies(CompletionStatus status, Dictionary<int, ulong> cookies)
            : base(StatementExchangeUnit.SerializationClassTokenId.ResultToPluginCookies, status)
        {
            Cookies = cookies;
        }

        internal ResultToPluginCookies(BinaryReader binaryReader)
            : base(binaryReader)
        {
            var count = StatementExchangeUnit.Read7BitEncodedInt(binaryReader);
            // The capacity is taken from the sent count, so the dictionary is sized once before
            // the entries are added.
            Cookies = new Dictionary<int, ulong>(count);

            for (int i = 0; i < count; i++)
            {
                // Dictionary.Add throws ArgumentException if the stream repeats a key.
                Cookies.Add(StatementExchangeUnit.Read7BitEncodedInt(binaryReader), binaryReader.ReadUInt64());
            }
        }

        public override void Serialize(BinaryWriter binaryWriter)
        {
            base.Serialize(binaryWriter);

            // A null dictionary is written as count 0 and reads back as an empty dictionary, not
            // null.
            int count = Cookies == null ? 0 : Cookies.Count;
            StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, count);

            if (Cookies != null)
            {
                foreach (var entry in Cookies)
                {
                    StatementExchangeUnit.Write7BitEncodedInt(binaryWriter, entry.Key);
                    binaryWriter.Write(entry.Value);
                }
            }
        }

        /// <summary>
        /// Produces text such as {=cki Okay[1 FF,2 A]}. Keys are shown in invariant digits and
        /// values in upper-case hex, with entries joined by commas. A null dictionary shows as
        /// {=cki Okay null}.
        /// </summary>
        public override string ToDiagnosticString()
        {
            var diag = new StringBuilder();

            diag.Append('{');
            diag.Append("=cki");
            diag.Append(' ');
            diag.Append(base.ToDiagnosticString());
            if (Cookies == null)
            {
                diag.Append(" null");
            }
            else
            {
                diag.Append('[');

                int i = 0;

                foreach (var entry in Cookies)
                {
                    diag.Append(entry.Key.ToString(CultureInfo.InvariantCulture));
                    diag.Append(' ');
                    diag.Append(entry.Value.ToString("X"));
                    // The post-increment compares the position of this entry before advancing.
                    // With two entries the check is 0 < 1 and then 1 < 1, so a comma follows every
                    // entry but the last.
                    if (i++ < Cookies.Count - 1)
                    {
                        diag.Append(',');
                    }
                }

                diag.Append(']');
            }

            diag.Append('}');

            return diag.ToString();
        }
    }
}
