/*
 * Turns the diff tree's selection into a single diff entry. It returns the viewer's cached entry
 * for the first selected diff, or null when nothing is selected.
 */
using System.Collections.Generic;

using Codice.CM.Common;

using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges
{
    internal static class SelectedDiffViewEntry
    {
        internal static DiffViewEntry GetSingle(
             DiffTreeView diffTreeView,
             DiffViewer mDiffViewer)
        {
            List<ClientDiffInfo> infos = diffTreeView.GetSelectedDiffs();
            if (infos == null || infos.Count == 0)
                return null;

            // When several diffs are selected, all but the first are ignored.
            return mDiffViewer.GetCachedDiffViewEntry(
                infos[0].DiffWithMount.Mount.Mount,
                infos[0].DiffWithMount.Difference);
        }
    }
}
