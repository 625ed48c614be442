using Codice.Client.Common;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Model;

namespace SemanticMergeAvalonia
{
    /// <summary>
    /// Picks the semantic parser for a tool request.
    /// </summary>
    internal static class SemanticMergeLauncher
    {
        /// <summary>
        /// False, after telling the user, when no parser reads the request's language.
        /// </summary>
        internal static bool TryGetParser(SemanticToolInfo semanticToolInfo, out IParser parser)
        {
            parser = Parsers.Get(semanticToolInfo.FileLanguage);

            if (parser != null)
                return true;

            GuiMessage.ShowError(SemanticLocalization.GetString(
                SemanticLocalization.Name.NoParserForLanguage, semanticToolInfo.FileLanguage));
            return false;
        }
    }
}
