using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
  ///<summary>
  ///  The class contains common methods used in the diagnostic and tracing applied in the project.
  ///</summary>
  public static class DiagnosticsUtilities
  {
    ///<summary>
    ///  Create trace string from numeric array.
    ///</summary>
    ///<param name="array">The numeric typed array to print.</param>
    ///<param name="isHex">If true, array must be of numeric types.</param>
    ///<param name="numberOfDigits">Number of digits to print each number as.</param>
    ///<param name="delimiter">Used to separate values in the resulting string.</param>
    ///<returns>String with trace content of array, for instance PrintNumericArray(ids, false, 1, ',') produces "24,3,255,0,23,14".</returns>
    ///<remarks>
    ///  This is not a high performance method, so for instance when using it for tracing, beware of the use of it in e.g. bulk payload.
    ///</remarks>
    public static string PrintNumericArray(Array array, bool isHex, int numberOfDigits, char delimiter)
    {
      if (array == null)
      {
        return "[null]";
      }
      // Both "x" and "D" are integer-only format specifiers, so elements of a non-integral type
      // such as double throw FormatException.
      var hexChar = isHex ? 'x' : 'D';
      // For example isHex with 2 digits builds "{0:x2}", which prints 255 as "ff" and 10 as "0a".
      var format = "{0:" + hexChar + numberOfDigits + "}";
      var stringBuilder = new StringBuilder(array.Length * 2);
      for (var i = 0; i < array.Length; ++i)
      {
        stringBuilder.AppendFormat(format, array.GetValue(i));
        if (i != array.Length - 1)
        {
          stringBuilder.Append(delimiter);
        }
      }
      return stringBuilder.ToString();
    }

    ///<summary>
    ///  Replace \0 and \n and \r with period ".", duplicate array of bytes without effecting original bytes.
    ///</summary>
    ///<param name="array">The array to be printed as string.</param>
    ///<returns>The bytes as string, with characters that don't render well replaced by '.'.</returns>
    public static string PrintAsString(byte[] array)
    {
      if (array == null)
      {
        return "null";
      }
      var intermediate = new byte[array.Length];
      for (var i = 0; i < intermediate.Length; ++i)
      {
        // Copying leaves the caller's bytes unchanged. Replacing NUL, CR and LF keeps a trace
        // entry on one line.
        intermediate[i] = array[i] == '\0' || array[i] == '\r' || array[i] == '\n' ? (byte) '.' : array[i];
      }
      // Encoding.Default depends on the platform, so the same bytes can decode differently on
      // different hosts.
      return System.Text.Encoding.Default.GetString(intermediate);
    }

    ///<summary>
    ///  Create a time string representation of a date time.
    ///</summary>
    ///<param name="timestamp">The raw timestamp to convert to string.</param>
    ///<param name="withMilliseconds">Include milliseconds if true, exclude if false.</param>
    public static string TimestampToShortString(DateTime timestamp,  bool withMilliseconds)
    {
      if (!withMilliseconds)
      {
        // The backslash makes the apostrophe literal, and the single "y" prints the year without
        // century or leading zero. Month names follow the current culture.
        return timestamp.ToString("MMM dd\\'y HH:mm:ss");
      }
      return timestamp.ToString("MMM dd\\'y HH:mm:ss.fff");
    }
  }
}
