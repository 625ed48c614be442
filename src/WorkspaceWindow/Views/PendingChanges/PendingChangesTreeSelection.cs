using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.Commands;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

using AppUiFramework.DataGrid.Tree;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    /// <summary>
    /// What the selected rows of the pending changes tree mean to its operations: their changes,
    /// paths and changelists. Category and changelist rows select nothing on their own.
    /// </summary>
    internal static class PendingChangesTreeSelection
    {
        internal static SelectedChangesGroupInfo GetSelectedChangesGroupInfo(
            string wkPath, List<PendingChangeInfo> selectedNodes)
        {
            SelectedChangesGroupInfo result = new SelectedChangesGroupInfo();

            foreach (PendingChangeInfo node in selectedNodes)
            {
                result.SelectedChanges.Add(node.ChangeInfo);

                ChangelistNode changelist = GetChangelistAncestor.ForNode(node);
                if (changelist != null &&
                    !result.ChangelistsWithSelectedChanges.Contains(changelist.ChangelistInfo))
                    result.ChangelistsWithSelectedChanges.Add(changelist.ChangelistInfo);
            }

            return result;
        }

        /// <summary>
        /// A diff with the workspace content needs one selected file that has a base to compare
        /// with: not private, not added, not deleted.
        /// </summary>
        internal static bool IsApplicableDiffWorkspaceContent(PlasticTree<PendingChangeInfo> tree)
        {
            ChangeInfo change = GetSelectedChange(tree);

            if (change == null || !change.IsControlled())
                return false;

            if ((change.ChangeTypes & (ChangeTypes.Added | ChangeTypes.Deleted)) != 0)
                return false;

            return File.Exists(change.Path);
        }

        internal static List<string> GetSelectedPaths(PlasticTree<PendingChangeInfo> tree)
        {
            return tree.GetSelectedNodes().Select(n => n.ChangeInfo.Path).ToList();
        }

        internal static string GetSelectedPath(PlasticTree<PendingChangeInfo> tree)
        {
            ChangeInfo change = GetSelectedChange(tree);
            return change == null ? null : change.Path;
        }

        // null unless exactly one change is selected
        internal static ChangeInfo GetSelectedChange(PlasticTree<PendingChangeInfo> tree)
        {
            List<PendingChangeInfo> nodes = tree.GetSelectedNodes();

            if (nodes.Count != 1 || tree.GetSelectedRowsCount() != 1)
                return null;

            return nodes[0].ChangeInfo;
        }

        internal static List<ChangeInfo> GetSelectedChanges(List<PendingChangeInfo> selectedNodes)
        {
            return GetSelectedChanges(selectedNodes, false);
        }

        internal static List<ChangeInfo> GetSelectedChanges(
            List<PendingChangeInfo> selectedNodes, bool bExcludePrivates)
        {
            return selectedNodes
                .Select(n => n.ChangeInfo)
                .Where(c => !bExcludePrivates || c.IsControlled())
                .ToList();
        }

        /// <summary>
        /// Deleted items can't be deleted again. Of the rest, those with changes are returned as
        /// well in selectedChangedPaths, so they are undone before they leave the disk.
        /// </summary>
        internal static bool GetSelectedPathsToDelete(
            PlasticTree<PendingChangeInfo> tree,
            out List<string> selectedPaths,
            out List<string> selectedChangedPaths)
        {
            selectedPaths = new List<string>();
            selectedChangedPaths = new List<string>();

            foreach (PendingChangeInfo node in tree.GetSelectedNodes())
            {
                ChangeInfo change = node.ChangeInfo;

                if ((change.ChangeTypes & ChangeTypes.Deleted) != 0)
                    continue;

                selectedPaths.Add(change.Path);

                if (change.IsControlled())
                    selectedChangedPaths.Add(change.Path);
            }

            return selectedPaths.Count > 0;
        }
    }
}
