// Stand-in for the merge tools' localization (texts in MergetoolLocalization.txt).
using PlasticGui;

namespace MergetoolGui
{
    public static class MergetoolLocalization
    {
        public enum Name
        {
            AddSelectedTextToDiffSelection,
            BaseTitle,
            BinaryFileChanged,
            BinaryFileUnchanged,
            BinaryMergeHelp,
            BinaryMergeLong,
            BinaryMergeShort,
            CantLaunchImageMerge,
            ConflictPosition,
            ConflictsLeft,
            Copy,
            DestinationTitle,
            DiffSelectedTextWithPreviousSelection,
            DiffWindowTitle,
            DifferencesCount,
            Find,
            GoToLine,
            GoToLineNumber,
            MergeWindowTitle,
            NextConflict,
            NextDifference,
            NoConflicts,
            PreviousConflict,
            PreviousDifference,
            ResultTitle,
            SaveAndExit,
            SelectAll,
            SourceTitle,
            TakeBase,
            TakeBoth,
            TakeDestination,
            TakeSource,
            UsageDescription,
            UsageDialogTitle,
            UsageTitle
        }

        public static string GetString(Name name, params object[] args)
        {
            return mStrings.GetString(name.ToString(), args);
        }

        static readonly LocalizedStrings mStrings = new LocalizedStrings("MergetoolLocalization.txt");
    }
}
