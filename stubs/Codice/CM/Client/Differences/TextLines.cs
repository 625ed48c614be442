// Stands in for the diff library's line splitter: a text's lines, each with its own end of line.
using System.Collections.Generic;
using System.Text;

namespace Codice.CM.Client.Differences
{
    public static class TextLines
    {
        public static List<string> Split(string text)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(text))
                return result;

            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n' || (text[i] == '\r' && (i + 1 == text.Length || text[i + 1] != '\n')))
                {
                    result.Add(text.Substring(start, i - start + 1));
                    start = i + 1;
                }
            }

            if (start < text.Length)
                result.Add(text.Substring(start));

            return result;
        }

        public static string Join(IEnumerable<string> lines)
        {
            StringBuilder result = new StringBuilder();
            foreach (string line in lines)
                result.Append(line);
            return result.ToString();
        }

        /// <summary>
        /// What a line is compared by: its text, without the end of line or the spaces when the
        /// method ignores them.
        /// </summary>
        public static string GetKey(string line, ComparisonMethod method)
        {
            bool ignoreEol = method == ComparisonMethod.IgnoreEol ||
                method == ComparisonMethod.IgnoreEolAndWhitespace;
            bool ignoreWhitespace = method == ComparisonMethod.IgnoreWhitespace ||
                method == ComparisonMethod.IgnoreEolAndWhitespace;

            string content = line.TrimEnd('\r', '\n');
            string eol = line.Substring(content.Length);

            if (ignoreWhitespace)
            {
                StringBuilder key = new StringBuilder();
                foreach (char c in content)
                {
                    if (!char.IsWhiteSpace(c))
                        key.Append(c);
                }
                content = key.ToString();
            }

            if (ignoreEol)
                return content;

            // The end of line is kept in the key as visible characters, so that the keys can
            // be joined by plain newlines.
            return content + "\u0001" + eol.Replace("\r", "R").Replace("\n", "N");
        }
    }
}
