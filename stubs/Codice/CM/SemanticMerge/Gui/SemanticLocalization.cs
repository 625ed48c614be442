// Stand-in for the semantic merge tool's localization (texts in SemanticLocalization.txt).
using PlasticGui;

namespace Codice.CM.SemanticMerge.Gui
{
    public static class SemanticLocalization
    {
        public enum Name
        {
            BaseHeader,
            ConflictsCount,
            DestinationHeader,
            DiffWindowTitle,
            DifferenceAdded,
            DifferenceChanged,
            DifferenceDeleted,
            DifferenceMoved,
            DifferencesCount,
            KeepBaseButton,
            KeepDestinationButton,
            KeepSourceButton,
            MergeWindowTitle,
            NoParserForLanguage,
            ResultHeader,
            SaveAndExitButton,
            SaveResultFileTitle,
            SourceHeader,
            Unresolved,
            UsageDialogTitle,
            UsageText,
            WelcomeTitle
        }

        public static string GetString(Name name, params object[] args)
        {
            return mStrings.GetString(name.ToString(), args);
        }

        static readonly LocalizedStrings mStrings = new LocalizedStrings("SemanticLocalization.txt");
    }
}
