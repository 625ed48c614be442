using System;
using System.Collections.Generic;

using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// What a diff tree and its diff viewer do together: the viewer shows the one selected file,
    /// and shows it again after the viewer saved it.
    /// </summary>
    internal static class DiffWindowOperations
    {
        /// <summary>
        /// With no single file selected the viewer says so. The action, when given, runs once
        /// the diff is asked for.
        /// </summary>
        internal static void OnDelayedSelectionDidChange(
            DiffTreeView diffTreeView, DiffViewer diffViewer, Action afterShowDiff)
        {
            List<ClientDiffInfo> selectedDiffs = diffTreeView.GetSelectedDiffs();

            if (selectedDiffs.Count != 1)
            {
                diffViewer.ShowNoItemsSelectedPanel(true);
                return;
            }

            diffViewer.ShowDiffFromDiff(
                selectedDiffs[0].DiffWithMount.Mount.Mount,
                selectedDiffs[0].DiffWithMount.Difference);

            if (afterShowDiff != null)
                afterShowDiff();
        }

        internal static void AfterSaveChanges(
            string file, DiffTreeView diffTreeView, DiffViewer diffViewer)
        {
            OnDelayedSelectionDidChange(diffTreeView, diffViewer, null);
        }
    }
}
