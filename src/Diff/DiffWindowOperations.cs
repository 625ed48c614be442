using System;
using System.Collections.Generic;

using PlasticGui.WorkspaceWindow.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;

namespace PlasticAvalonia.Diff
{
    /// <summary>
    /// What a diff list's selection does to the diff viewer beside it.
    /// </summary>
    internal static class DiffWindowOperations
    {
        /// <summary>
        /// One selected difference is shown; with none or several, the viewer says so.
        /// </summary>
        internal static void OnDelayedSelectionDidChange(
            DiffTreeView diffTreeView,
            DiffViewer diffViewer,
            Action afterShowDiff)
        {
            List<ClientDiffInfo> selected = diffTreeView.GetSelectedDiffs();

            if (selected.Count != 1)
            {
                diffViewer.ShowNoItemsSelectedPanel(true);
                return;
            }

            diffViewer.ShowDiffFromDiff(
                selected[0].DiffWithMount.Mount.Mount,
                selected[0].DiffWithMount.Difference);

            if (afterShowDiff != null)
                afterShowDiff();
        }

        /// <summary>
        /// The selected difference is shown again, with the content just saved.
        /// </summary>
        internal static void AfterSaveChanges(
            string file,
            DiffTreeView diffTreeView,
            DiffViewer diffViewer)
        {
            OnDelayedSelectionDidChange(diffTreeView, diffViewer, null);
        }
    }
}
