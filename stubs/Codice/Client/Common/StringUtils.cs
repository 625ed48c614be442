// Stand-in for the client library's text helpers.
namespace Codice.Client.Common
{
    public static class StringUtils
    {
        public static string AppendWhitespace(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : text + " ";
        }

        public static string PrependWhitespace(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : " " + text;
        }
    }
}
