// Stands in for the semantic engine's language list: which parser a file gets, from its extension.
using System;
using System.IO;

namespace Codice.Tree
{
    public enum Language
    {
        Unknown,
        CSharp
    }

    public static class LanguageFromFile
    {
        public static Language Get(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return Language.Unknown;

            return string.Equals(Path.GetExtension(fileName), ".cs", StringComparison.OrdinalIgnoreCase) ?
                Language.CSharp : Language.Unknown;
        }
    }
}
