// Stand-in for the GUI library's parser of a text with one link written as [text](target).
using System.Text.RegularExpressions;

namespace PlasticGui
{
    public class LinkText
    {
        public string PlainText { get; set; }
        public int LinkPosition { get; set; }
        public int LinkLength { get; set; }
        public string LinkAction { get; set; }
    }

    public static class LinkParser
    {
        public static LinkText ParseString(string text)
        {
            Match match = mLinkRegex.Match(text ?? string.Empty);

            if (!match.Success)
                return new LinkText { PlainText = text ?? string.Empty };

            string linkText = match.Groups["text"].Value;

            return new LinkText
            {
                PlainText = text.Substring(0, match.Index) + linkText
                    + text.Substring(match.Index + match.Length),
                LinkPosition = match.Index,
                LinkLength = linkText.Length,
                LinkAction = match.Groups["target"].Value
            };
        }

        static readonly Regex mLinkRegex = new Regex(@"\[(?<text>[^\]]*)\]\((?<target>[^)]*)\)");
    }
}
