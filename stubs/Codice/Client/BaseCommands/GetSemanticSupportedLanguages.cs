// Stand-in for the client library's list of languages the semantic tool parses on this platform.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Tree;

namespace Codice.Client.BaseCommands
{
    public static class GetSemanticSupportedLanguages
    {
        public static List<Language> ForPlatform()
        {
            return Enum.GetValues<Language>().Where(l => l != Language.Unknown).ToList();
        }
    }
}
