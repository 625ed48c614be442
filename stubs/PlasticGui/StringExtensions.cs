// Stand-in for the GUI library's string helpers.
namespace PlasticGui
{
    public static class StringExtensions
    {
        public static string PrependWhitespace(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : " " + text;
        }

        public static string ReplaceTabsBySpaces(this string text)
        {
            return text == null ? null : text.Replace("\t", "    ");
        }
    }
}
