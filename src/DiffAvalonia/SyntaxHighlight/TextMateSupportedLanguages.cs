/*
 * Builds the list of Language values offered for highlighting: every enum value whose
 * TextMateLanguageId.Get result is non-null, plus Language.unknown.
 */
using XDiffGui.Options;

namespace DiffAvalonia.SyntaxHighlight
{
    internal static class TextMateSupportedLanguages
    {
        internal static System.Collections.Generic.IEnumerable<Language> Get()
        {
            System.Collections.Generic.List<Language> result =
                new System.Collections.Generic.List<Language>();

            foreach (Language value in System.Enum.GetValues(typeof(Language)))
            {
                // unknown is kept explicitly because Get returns null for it through its default
                // case.
                if ((value == Language.unknown)
                    || (TextMateLanguageId.Get(value) != null))
                    result.Add(value);
            }
            return result;
        }
    }
}
