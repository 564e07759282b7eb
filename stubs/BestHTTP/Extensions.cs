// Stand-in for the BestHTTP library's header-parsing helpers (KeyValuePair, KeyValuePairList, string extensions)
// used by src/BestHTTP/Extensions/WWWAuthenticateHeaderParser.cs.
using System;
using System.Collections.Generic;
using System.Text;

namespace BestHTTP.Extensions
{
    public sealed class KeyValuePair
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public KeyValuePair(string key)
        {
            Key = key;
        }

        public override string ToString()
        {
            return Value == null ? Key : Key + "=" + Value;
        }
    }

    public class KeyValuePairList
    {
        public List<KeyValuePair> Values { get; protected set; }

        public bool TryGet(string key, out KeyValuePair value)
        {
            value = null;
            if (Values == null)
            {
                return false;
            }
            foreach (KeyValuePair kvp in Values)
            {
                if (string.Equals(kvp.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    value = kvp;
                    return true;
                }
            }
            return false;
        }
    }

    public static class Extensions
    {
        public static string TrimAndLower(string str)
        {
            return str == null ? null : str.Trim().ToLowerInvariant();
        }

        public static string Read(this string str, ref int pos, char block, bool needResult)
        {
            return str.Read(ref pos, ch => ch != block, needResult);
        }

        // Collects characters while the predicate holds, then steps over the character that stopped it
        // (none at the end of the text, which is never passed).
        public static string Read(this string str, ref int pos, Func<char, bool> block, bool needResult)
        {
            int start = pos;
            while (pos < str.Length && block(str[pos]))
            {
                pos++;
            }
            string result = needResult ? str.Substring(start, pos - start) : null;
            if (pos < str.Length)
            {
                pos++;
            }
            return result;
        }

        public static void SkipWhiteSpace(this string str, ref int pos)
        {
            while (pos < str.Length && char.IsWhiteSpace(str[pos]))
            {
                pos++;
            }
        }

        // Reads "quoted text" (without the quotes) or an unquoted value up to the next ',',
        // then skips a following ',' and whitespace.
        public static string ReadQuotedText(this string str, ref int pos)
        {
            string result;
            if (pos < str.Length && str[pos] == '"')
            {
                pos++;
                StringBuilder sb = new StringBuilder();
                while (pos < str.Length && str[pos] != '"')
                {
                    if (str[pos] == '\\' && pos + 1 < str.Length)
                    {
                        pos++;
                    }
                    sb.Append(str[pos]);
                    pos++;
                }
                pos++;
                result = sb.ToString();
            }
            else
            {
                int start = pos;
                while (pos < str.Length && str[pos] != ',')
                {
                    pos++;
                }
                result = str.Substring(start, pos - start).Trim();
            }
            str.SkipWhiteSpace(ref pos);
            if (pos < str.Length && str[pos] == ',')
            {
                pos++;
            }
            str.SkipWhiteSpace(ref pos);
            return result;
        }
    }
}
