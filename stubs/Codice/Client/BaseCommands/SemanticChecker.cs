// Stands in for the client library's semantic merge check: whether a file's extension is among those the semantic tool is set up for.
using System;
using System.IO;

namespace Codice.Client.BaseCommands
{
    public static class SemanticChecker
    {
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

            foreach (string candidate in fileExtensions.Split(
                new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.Equals(candidate.TrimStart('*'), extension, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
