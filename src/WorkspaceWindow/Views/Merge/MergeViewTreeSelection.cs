/*
 * Static queries over the merge view's selection, either read from the tree or passed in as a list
 * of MergeChangeInfo. Every method makes a single pass or a single index read over its input.
 */
using System.Collections.Generic;

using AppUiFramework.DataGrid.Tree;

using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    internal static class MergeViewTreeSelection
    {
        internal static List<string> GetSelectedMergeChangeInfoPaths(
            PlasticTree<MergeChangeInfo> mergeViewTree)
        {
            var result = new List<string>();

            foreach (MergeChangeInfo md
                in mergeViewTree.GetSelectedNodes())
            {
                result.Add(md.GetPath());
            }

            return result;
        }

        internal static int GetSelectedPendingConflictsCount(List<MergeChangeInfo> selection)
        {
            int result = 0;
            // Skips resolved directory conflicts; for example, three selected items with one
            // resolved give 2.
            foreach (MergeChangeInfo md in selection)
            {
                if (md.DirectoryConflict.IsResolved())
                    continue;

                result++;
            }
            return result;
        }

        internal static MergeChangeInfo GetSingleSelectedMergeChangeInfo(
            List<MergeChangeInfo> selection)
        {
            // An empty selection gives null; with several items selected, the first one is
            // returned.
            if (selection.Count == 0)
                return null;

            return selection[0];
        }

        internal static bool IsDirectoryConflictsSelection(
            List<MergeChangeInfo> selection)
        {
            // An empty selection gives false; otherwise the result is true only if every item is
            // in the DirectoryConflict category.
            if (selection.Count == 0)
                return false;

            foreach (MergeChangeInfo md
                     in selection)
            {
                if (md.CategoryType !=
                    MergeChangesCategory.Type.DirectoryConflict)
                    return false;
            }

            return true;
        }
    }
}
