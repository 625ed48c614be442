/*
 * Returns the viewer's cached DiffViewEntry for the first selected diff in the tree, or null when
 * nothing is selected. Any further selected diffs are ignored.
 */
using System.Collections.Generic;

using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.Diff;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges
{
    internal static class SelectedDiffViewEntry
    {
        internal static DiffViewEntry GetSingle(
            DiffTreeView diffTreeView,
            DiffViewer diffViewer)
        {
            List<PlasticGui.WorkspaceWindow.Diff.ClientDiffInfo> selectedDiffs =
                diffTreeView.GetSelectedDiffs();

            if (selectedDiffs.Count == 0)
                return null;

            return diffViewer.GetCachedDiffViewEntry(
                selectedDiffs[0].DiffWithMount.Mount.Mount,
                selectedDiffs[0].DiffWithMount.Difference);
        }
    }
}
