// Stand-in for the GUI library's string helpers.
namespace PlasticGui
{
    public static class StringExtensions
    {

        public static string ReplaceTabsBySpaces(this string text)
        {
            return text == null ? null : text.Replace("\t", "    ");
        }
    }
}
