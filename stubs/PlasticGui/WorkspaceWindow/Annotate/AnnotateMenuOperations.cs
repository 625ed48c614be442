// Stands in for the GUI library's rules of the annotate context menu, from the line under the
// pointer.
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.SemanticMerge;
using Codice.Tree;

namespace PlasticGui.WorkspaceWindow.Annotate
{
    public static class AnnotateMenuOperations
    {
        public static string GetChangesetName(AnnotatedLine line)
        {
            if (line == null)
                return string.Empty;

            return line.Changeset.ChangesetId.ToString();
        }

        public static bool IsDiffMenuEnabled(AnnotatedLine line)
        {
            return line != null;
        }

        public static bool IsAnnotateParentChangesetMenuEnabled(AnnotatedLine line)
        {
            return IsDiffMenuEnabled(line) && line.Changeset.ParentId >= 0;
        }

        public static bool IsShowSemanticHistoryMenuEnabled(AnnotatedLine line, string cmPath)
        {
            return IsDiffMenuEnabled(line)
                && Parsers.Get(LanguageFromFile.Get(cmPath)) != null;
        }
    }

    public static class AnnotateBranchName
    {
        public static string GetBranchName(AnnotatedLine line)
        {
            if (line == null || line.BranchName == null)
                return string.Empty;

            return line.BranchName;
        }
    }
}
