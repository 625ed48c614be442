// Stands in for the UI framework's filter highlighter: splits a text in the parts that match a
// filter (ignoring case) and the parts that don't.
using System;
using System.Collections.Generic;

namespace AppUiFramework
{
    public static class TextMatches
    {
        public class TextMatch
        {
            public string Text { get; set; }
            public bool Matches { get; set; }
        }

        public static List<TextMatch> Get(string text, string filter)
        {
            List<TextMatch> result = new List<TextMatch>();

            if (string.IsNullOrEmpty(text))
                return result;

            if (string.IsNullOrEmpty(filter))
            {
                result.Add(new TextMatch { Text = text });
                return result;
            }

            int pos = 0;

            while (pos < text.Length)
            {
                int index = text.IndexOf(filter, pos, StringComparison.OrdinalIgnoreCase);

                if (index < 0)
                {
                    result.Add(new TextMatch { Text = text.Substring(pos) });
                    break;
                }

                if (index > pos)
                    result.Add(new TextMatch { Text = text.Substring(pos, index - pos) });

                result.Add(new TextMatch { Text = text.Substring(index, filter.Length), Matches = true });
                pos = index + filter.Length;
            }

            return result;
        }
    }
}
