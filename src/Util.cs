using System;
using System.Globalization;
using System.Text.RegularExpressions;

public class Util
{
    // the server sends non ascii text as \uXXXX (json_encode), JSONObject keeps it raw
    public static string DecodeEncodedNonAsciiCharacters(string value)
    {
        if (value == null)
        {
            return null;
        }
        return Regex.Replace(value, @"\\u(?<Value>[a-fA-F0-9]{4})",
            m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
    }

    public static long getUnixTimeStamp()
    {
        return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
    }
}
