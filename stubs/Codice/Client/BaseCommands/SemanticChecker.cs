// Stands in for the client library's semantic merge check: whether a file's extension is among those the semantic tool is set up for.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Tree;

namespace Codice.Client.BaseCommands
{
    public static class SemanticChecker
    {
        // Once languages are enabled, a file must be in one of them too.
        public static void EnableLanguages(List<Language> languages)
        {
            mEnabledLanguages = languages;
        }

        /// <summary>
        /// fileExtensions lists extensions such as ".cs;.java" (';', ',' or spaces between them,
        /// a leading '*' allowed).
        /// </summary>
        public static bool ShouldLaunchSemanticMerge(string fileExtensions, string fileName)
        {
            if (string.IsNullOrEmpty(fileExtensions) || string.IsNullOrEmpty(fileName))
                return false;

            string extension = Path.GetExtension(fileName);
            if (extension.Length == 0)
                return false;

            if (mEnabledLanguages != null && !mEnabledLanguages.Contains(LanguageFromFile.Get(fileName)))
                return false;

            foreach (string candidate in fileExtensions.Split(
                new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.Equals(candidate.TrimStart('*'), extension, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        static List<Language> mEnabledLanguages;
    }
}
