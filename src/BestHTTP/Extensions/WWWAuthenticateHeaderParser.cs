/*
 * Turns a WWW-Authenticate header value into the key-value list held in Values. The first entry
 * holds only the lowercased leading token; each later entry pairs an argument name, read up to
 * '=', with the quoted text read after it.
 */
using System;
using System.Collections.Generic;

namespace BestHTTP.Extensions
{
    /// <summary>
    /// Class to parse WWW-Authenticate headers
    /// </summary>
    public sealed class WWWAuthenticateHeaderParser : KeyValuePairList
    {
        public WWWAuthenticateHeaderParser(string headerValue)
        {
            this.Values = ParseQuotedHeader(headerValue);
        }

        private List<KeyValuePair> ParseQuotedHeader(string str)
        {
            List<KeyValuePair> result = new List<KeyValuePair>();

            // A null header yields an empty list instead of throwing.
            if (str != null)
            {
                int pos = 0;
                string fieldName = Extensions.TrimAndLower(str.Read(ref pos, ch => !char.IsWhiteSpace(ch) && !char.IsControl(ch), true));

                result.Add(new KeyValuePair(fieldName));

                // The loop relies on each pass moving pos forward through one argument, ending
                // when pos reaches the string's length.
                while (pos < str.Length)
                {
                    string argName = Extensions.TrimAndLower(str.Read(ref pos, '=', true));
                    KeyValuePair kvp = new KeyValuePair(argName);
                    str.SkipWhiteSpace(ref pos);
                    kvp.Value = str.ReadQuotedText(ref pos);

                    result.Add(kvp);
                }
            }

            return result;
        }
    }
}
