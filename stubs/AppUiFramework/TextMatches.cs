// Stands in for the UI framework's splitter of a text into the parts that match a filter
// (case-insensitive) and the parts between them, for highlighting.
using System;
using System.Collections.Generic;

namespace AppUiFramework
{
    public static class TextMatches
    {
        public class TextMatch
        {
            public string Text { get; private set; }
            public bool Matches { get; private set; }

            public TextMatch(string text, bool matches)
            {
                Text = text;
                Matches = matches;
            }
        }

        public static List<TextMatch> Get(string text, string filter)
        {
            List<TextMatch> result = new List<TextMatch>();
            text = text ?? string.Empty;

            if (string.IsNullOrEmpty(filter))
            {
                result.Add(new TextMatch(text, false));
                return result;
            }

            int start = 0;

            while (start < text.Length)
            {
                int index = text.IndexOf(filter, start, StringComparison.OrdinalIgnoreCase);

                if (index < 0)
                    break;

                if (index > start)
                    result.Add(new TextMatch(text.Substring(start, index - start), false));

                result.Add(new TextMatch(text.Substring(index, filter.Length), true));
                start = index + filter.Length;
            }

            if (start < text.Length)
                result.Add(new TextMatch(text.Substring(start), false));

            return result;
        }
    }
}
