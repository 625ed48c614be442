using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

using AppUiFramework.DataGrid.Tree;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    /// <summary>
    /// Dragging pending changes onto a changelist moves them into it: only changes can be
    /// dragged, only while the tree shows changelists, and only onto a row inside a changelist.
    /// </summary>
    internal static class DragDropHelper
    {
        internal static bool IsDragAllowed(
            WorkspaceInfo wkInfo, TreeDataGridRowDragStartedEventArgs e)
        {
            if (!PlasticGuiConfig.Get().Configuration.CommitUseChangeLists)
                return false;

            List<object> models = e.Models.ToList();
            return models.Count > 0 && models.All(m => m is PendingChangeInfo);
        }

        internal static bool IsDropAllowed(
            TreeDataGridRowDragEventArgs e,
            PlasticTree<PendingChangeInfo> tree,
            out TreeDataGridRowDropPosition newPosition)
        {
            newPosition = TreeDataGridRowDropPosition.Inside;

            if (e.TargetRow == null ||
                GetChangelistAncestor.ForNode(e.TargetRow.Model as IPlasticTreeNode) == null)
                return false;

            List<PendingChangeInfo> changes = GetChangeInfos(e.Inner.Data, tree);
            return changes != null && changes.Count > 0;
        }

        /// <summary>
        /// The rows a tree drag carries are the tree's selected ones; a drag of files from
        /// outside carries none.
        /// </summary>
        internal static List<PendingChangeInfo> GetChangeInfos(
            IDataObject data, PlasticTree<PendingChangeInfo> tree)
        {
            if (data == null || !data.Contains(TREE_DRAG_FORMAT))
                return null;

            return tree.GetSelectedNodes();
        }

        // the data format a tree grid gives the rows it drags
        const string TREE_DRAG_FORMAT = "TreeDataGridDragInfo";
    }
}
