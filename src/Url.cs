/*
 * Parses a URL query string into a Hashtable of decoded keys and values. A leading question mark
 * and any empty pairs are dropped.
 */
using System;
using System.Collections;

public class Url
{
    // "a=1&b=2" -> { a:"1", b:"2" }
    public static Hashtable getQueryString(string query)
    {
        if (query == null)
        {
            return null;
        }
        Hashtable ht = new Hashtable();
        if (query.StartsWith("?"))
        {
            query = query.Substring(1);
        }
        foreach (string pair in query.Split('&'))
        {
            if (pair.Length == 0)
            {
                continue;
            }
            int eq = pair.IndexOf('=');
            // Only the first '=' splits a pair, so "a=b=c" gives a:"b=c". A pair without '=' gets
            // an empty value, and a repeated key keeps its last value.
            string key = eq < 0 ? pair : pair.Substring(0, eq);
            string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
            ht[decode(key)] = decode(value);
        }
        return ht;
    }

    private static string decode(string s)
    {
        // Plus signs become spaces before percent-decoding, so "%2B" still decodes to a literal
        // plus.
        return Uri.UnescapeDataString(s.Replace('+', ' '));
    }
}
