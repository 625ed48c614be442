/*
 * Reads and changes the selection of the workspace items tree. It turns selected rows into full
 * paths, repository specs, diff info and split delete lists, and it also selects rows again from
 * paths. The getters take the PlasticTree wrapper and ask ExpandedTree to resolve paths. The
 * selecting methods work on the Avalonia TreeDataGrid directly. To select a path, the code walks
 * it one segment at a time through ExpandedTree, expanding each folder on the way, then expands
 * the grid rows along a computed IndexPath, selects the model index and scrolls to it later on the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Threading;

using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Threading;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items
{
    internal static partial class ItemsSelection
    {
        /// <summary>
        /// Returns the full paths of the selected nodes, one per node in the order GetSelectedNodes
        /// gives them, and an empty list when nothing is selected. When bResolveSymlinks is set,
        /// only nodes inside a symlink have their path passed through Platform.GetSymLinkPath.
        /// </summary>
        internal static List<string> GetSelectedPaths(
            PlasticTree<ExpandedTreeNode> itemsTree,
            ExpandedTree expandedTree,
            bool bResolveSymlinks)
        {
            List<string> result = new List<string>();

            if (!itemsTree.HasSelectedRows())
                return result;

            foreach (ExpandedTreeNode node in itemsTree.GetSelectedNodes())
            {
                string path = expandedTree.GetFullPath(node);

                if (bResolveSymlinks && ExpandedTreeNode.IsNodeInsideSymlink(node))
                    path = Codice.Client.Common.Platform.GetSymLinkPath(path);

                result.Add(path);
            }

            return result;
        }

        internal static WorkspaceTreeNode GetSelectedControlled(
            PlasticTree<ExpandedTreeNode> itemsTree,
            out string cmPath)
        {
            // cmPath is assigned before the null check so the out parameter has a value even when
            // nothing is selected.
            cmPath = string.Empty;
            ExpandedTreeNode selectedNode = itemsTree.GetSelectedNode();
            if (selectedNode == null)
                return null;

            // A selected private item still yields its relative path, but the returned
            // ControlledNode is null.
            cmPath = selectedNode.RelativePath;
            return selectedNode.ControlledNode;
        }

        internal static string GetSelectedPathToRename(
            PlasticTree<ExpandedTreeNode> itemsTree,
            ExpandedTree expandedTree,
            out bool bIsDirectory,
            out bool bIsControlled)
        {
            // With no selection both flags stay false and the method returns null.
            bIsDirectory = false;
            bIsControlled = false;

            ExpandedTreeNode selectedNode = itemsTree.GetSelectedNode();
            if (selectedNode == null)
                return null;

            bIsControlled = selectedNode.ControlledNode != null;
            bIsDirectory = ExpandedTreeNode.IsDirectory(selectedNode);
            return expandedTree.GetFullPath(selectedNode);
        }

        /// <summary>
        /// Sorts the selected nodes into three lists and returns false only when no row is
        /// selected; the three lists are then empty but never null.
        /// </summary>
        internal static bool GetSelectedPathsToDelete(
            PlasticTree<ExpandedTreeNode> itemsTree,
            ExpandedTree expandedTree,
            out List<string> controlled,
            out List<string> privateDirectories,
            out List<string> privateFiles)
        {
            controlled = new List<string>();
            privateDirectories = new List<string>();
            privateFiles = new List<string>();

            if (!itemsTree.HasSelectedRows())
                return false;

            foreach (ExpandedTreeNode node in itemsTree.GetSelectedNodes())
            {
                // Controlled items are checked first, so a controlled directory or symlink always
                // lands in controlled.
                if (node.ControlledNode != null)
                {
                    controlled.Add(expandedTree.GetFullPath(node));
                    continue;
                }

                // The symlink test comes before the directory test, so a private symlink to a
                // folder goes to privateFiles, not privateDirectories.
                if (!ExpandedTreeNode.IsSymlink(node) && ExpandedTreeNode.IsDirectory(node))
                {
                    privateDirectories.Add(expandedTree.GetFullPath(node));
                    continue;
                }

                privateFiles.Add(expandedTree.GetFullPath(node));
            }

            return true;
        }

        internal static SelectedPathsGroupInfo GetSelectedGroupInfo(
            PlasticTree<ExpandedTreeNode> itemsTree,
            ExpandedTree expandedTree)
        {
            // An empty selection gets a default SelectedPathsGroupInfo instead of a call into
            // ExpandedTree with no nodes.
            if (!itemsTree.HasSelectedRows())
                return new SelectedPathsGroupInfo();

            return expandedTree.GetSelectedGroupInfo(itemsTree.GetSelectedNodes());
        }

        internal static DiffInfo GetSelectedDiffInfoForDiffWithPrevious(
            PlasticTree<ExpandedTreeNode> itemsTree,
            ExpandedTree expandedTree)
        {
            ExpandedTreeNode selectedNode = itemsTree.GetSelectedNode();
            if (selectedNode == null)
                return null;

             return expandedTree.GetDiffInfoForDiffWithPrevious(selectedNode);
        }

        /// <summary>
        /// Only a selected controlled directory can be a destination; no selection, a private item
        /// or a file each return null.
        /// </summary>
        internal static string GetSelectedDestinationPath(
            PlasticTree<ExpandedTreeNode> itemsTree,
            ExpandedTree expandedTree)
        {
            ExpandedTreeNode selectedNode = itemsTree.GetSelectedNode();
            if (selectedNode == null)
                return null;

            if (selectedNode.ControlledNode == null)
                return null;

            if (!ExpandedTreeNode.IsDirectory(selectedNode))
                return null;

            return expandedTree.GetFullPath(selectedNode);
        }

        internal static RepositorySpec GetSelectedRepositorySpec(
            PlasticTree<ExpandedTreeNode> itemsTree)
        {
            ExpandedTreeNode selectedNode = itemsTree.GetSelectedNode();
            if (selectedNode == null)
                return null;

            return ExpandedTreeNode.GetRepositorySpec(selectedNode);
        }

        /// <summary>
        /// Adds one spec per selected node, and duplicates are kept when several nodes share a
        /// repository.
        /// </summary>
        internal static List<RepositorySpec> GetSelectedRepositorySpecs(
            PlasticTree<ExpandedTreeNode> itemsTree)
        {
            List<RepositorySpec> result = new List<RepositorySpec>();

            if (!itemsTree.HasSelectedRows())
                return result;

            foreach (ExpandedTreeNode node in itemsTree.GetSelectedNodes())
            {
                result.Add(ExpandedTreeNode.GetRepositorySpec(node));
            }

            return result;
        }

        /// <summary>
        /// Returns false for a null or empty list without touching the selection. Otherwise it
        /// clears the selection once and adds each path with clearing off, so every path that is
        /// found stays selected. It returns true if at least one was found. Parents are never
        /// reloaded here, so items created after a folder was loaded are not found.
        /// </summary>
        internal static bool SelectPaths(
            List<string> pathsToSelect,
            TreeDataGrid itemsTree,
            ExpandedTree expandedTree,
            Vector? preferredScrollPosition)
        {
            if (pathsToSelect == null || pathsToSelect.Count == 0)
                return false;

            itemsTree.RowSelection.Clear();

            bool bIsSelected = false;

            foreach (string path in pathsToSelect)
            {
                if (FindAndSelectPath(
                        path,
                        itemsTree,
                        expandedTree,
                        bReloadParentIfNotFound: false,
                        bClearExistingSelection: false,
                        preferredScrollPosition))
                {
                    bIsSelected = true;
                }
            }

            return bIsSelected;
        }

        /// <summary>
        /// Returns false when some segment of the path has no matching child.
        /// bClearExistingSelection is false when SelectPaths calls it, so the results add up.
        /// </summary>
        internal static bool FindAndSelectPath(
            string pathToFind,
            TreeDataGrid itemsTree,
            ExpandedTree expandedTree,
            bool bReloadParentIfNotFound,
            bool bClearExistingSelection,
            Vector? preferredScrollPosition)
        {
            if (bClearExistingSelection)
                itemsTree.RowSelection.Clear();

            ExpandedTreeNode foundedNode = expandedTree.GetRootNode();

            // The root path is selected straight from the root node, with no walking or expanding.
            if (expandedTree.IsRootNode(pathToFind))
            {
                itemsTree.RowSelection.Select(
                    TreeOperations.FindModelIndex(
                        itemsTree,
                        foundedNode,
                        ItemsTreeDefinition.AreEqual));

                return true;
            }

            // The root is expanded first so its children exist for the lookup of the first
            // segment.
            expandedTree.ExpandNodeIfNotExpanded(foundedNode);

            foundedNode = SearchChildByExpanding(
                expandedTree,
                foundedNode,
                expandedTree.GetRelativePath(pathToFind),
                bReloadParentIfNotFound);

            if (foundedNode == null)
                return false;

            // The parent's IndexPath is passed to TreeOperations.Expand so the rows leading down
            // to the node are expanded before FindModelIndex looks for it; a node without a parent
            // skips this step.
            ExpandedTreeNode parentNode = (ExpandedTreeNode)((IPlasticTreeNode)foundedNode).GetParent();

            if (parentNode != null)
                TreeOperations.Expand(itemsTree, GetModelIndexPath(expandedTree, parentNode));

            IndexPath modelIndex = TreeOperations.FindModelIndex(
                itemsTree,
                foundedNode,
                ItemsTreeDefinition.AreEqual);

            itemsTree.RowSelection.Select(modelIndex);

            // Use a delay to bring into view so we make sure the tree nodes
            // are already expanded
            PlasticDispatcher.InvokeAsync(() =>
            {
                // The preferred offset is applied before BringIntoView, so the row is only
                // scrolled further if it is still out of view. The row index is computed inside
                // the callback, after the expansion has produced the rows.
                if (preferredScrollPosition.HasValue && itemsTree.Scroll != null)
                    itemsTree.Scroll.Offset = preferredScrollPosition.Value;

                itemsTree.RowsPresenter?.BringIntoView(
                    itemsTree.Rows.ModelIndexToRowIndex(modelIndex),
                    null);
            },
            DispatcherPriority.Background);

            return true;
        }

        /// <summary>
        /// Picks the node to move to after the selected items go away. It tries the first free row
        /// after the last selected row, then the nearest free sibling before the first selected
        /// item, then that item's parent, which is null for the root. It returns null when nothing
        /// is selected.
        /// </summary>
        internal static ExpandedTreeNode FindUnselectedSibilingOrParent(
            TreeDataGrid tree)
        {
            if (tree.RowSelection.Count == 0)
                return null;

            ExpandedTreeNode result = FindUnselectedForwards(tree);

            if (result != null)
                return result;

            result = FindUnselectedSiblingBackwards(tree);

            if (result != null)
                return result;

            return (ExpandedTreeNode)((IPlasticTreeNode)tree.RowSelection.SelectedItems.First()).GetParent();
        }

        /// <summary>
        /// Builds the grid IndexPath of a node: 0 for the root row, then for each path segment the
        /// index of the child whose name matches under PathHelper.IsSameName. For example,
        /// RelativePath "src/app", with root children [docs, src] and src children [app], gives [0,
        /// 1, 0]. A segment with no match adds nothing and keeps currentNode, so the path comes out
        /// shorter.
        /// </summary>
        static IndexPath GetModelIndexPath(
            ExpandedTree expandedTree,
            ExpandedTreeNode targetNode)
        {
            List<int> result = new List<int>();
            result.Add(0);

            // RemoveEmptyEntries drops leading and doubled separators, so an empty or root-only
            // RelativePath gives just [0].
            string[] levels = targetNode.RelativePath.Split(
                System.IO.Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);

            if (levels.Length == 0)
                return new IndexPath(result);

            ExpandedTreeNode currentNode = expandedTree.GetRootNode();

            for (int i = 0; i < levels.Length; i++)
            {
                List<ExpandedTreeNode> children = currentNode.GetChildren();

                for (int j = 0; j < children.Count; j++)
                {
                    string name = ExpandedTreeNode.GetName(children[j]);

                    if (PathHelper.IsSameName(name, levels[i]))
                    {
                        result.Add(j);
                        currentNode = children[j];
                        break;
                    }
                }

                // Each folder except the last is expanded so GetChildren has content on the next
                // pass; the target itself is left as it is.
                if (i != levels.Length - 1)
                    expandedTree.ExpandNodeIfNotExpanded(currentNode);
            }

            return new IndexPath(result);
        }

        /// <summary>
        /// Resolves a relative path segment by segment from currentNode. It returns null for an
        /// empty path or at the first missing segment, and expands every folder it passes through
        /// except the final node.
        /// </summary>
        static ExpandedTreeNode SearchChildByExpanding(
            ExpandedTree expandedTree,
            ExpandedTreeNode currentNode,
            string fullPath,
            bool bReloadParentIfNotFound)
        {
            string[] levels = fullPath.Split(
                System.IO.Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);

            if (levels.Length == 0)
                return null;

            for (int i = 0; i < levels.Length; i++)
            {
                currentNode = GetChildNode(
                    expandedTree, currentNode, levels[i], bReloadParentIfNotFound);

                if (currentNode == null)
                    return null;

                if (i != levels.Length - 1)
                    expandedTree.ExpandNodeIfNotExpanded(currentNode);
            }

            return currentNode;
        }

        static ExpandedTreeNode GetChildNode(
            ExpandedTree expandedTree,
            ExpandedTreeNode parentNode,
            string name,
            bool bReloadParentIfNotFound)
        {
            // try without reloading the node
            ExpandedTreeNode result = expandedTree.GetChild(parentNode, name);

            if (result != null)
                return result;

            // Without the reload flag a failed lookup returns null at once.
            if (!bReloadParentIfNotFound)
                return result;

            // Reloading the parent lists its children again, so an item made after they were
            // loaded is found when the lookup is repeated once.
            expandedTree.ReloadNode(parentNode);
            // The lookup is retried only once, so a name still missing after one reload gives
            // null.
            return expandedTree.GetChild(parentNode, name);
        }
        /// <summary>
        /// The first row after the last selected one that is neither selected nor inside a
        /// selected item.
        /// </summary>
        static ExpandedTreeNode FindUnselectedForwards(TreeDataGrid tree)
        {
            // Scans all visible rows and keeps the index of the last one that is selected. If no
            // selected item is a visible row, last stays -1 and the search below starts at row 0.
            List<IPlasticTreeNode> selected = tree.GetSelectedNodesOfType<IPlasticTreeNode>();
            int last = -1;

            for (int i = 0; i < tree.Rows.Count; i++)
            {
                if (selected.Contains((IPlasticTreeNode)tree.Rows[i].Model))
                    last = i;
            }

            for (int i = last + 1; i < tree.Rows.Count; i++)
            {
                IPlasticTreeNode node = (IPlasticTreeNode)tree.Rows[i].Model;

                // Rows inside a selected folder are skipped as well as selected rows. With rows A,
                // A/x, A/y, B and A selected, last is 0, rows 1 and 2 are inside A, and B is
                // returned.
                if (!IsInsideAny(node, selected))
                    return node as ExpandedTreeNode;
            }

            return null;
        }

        /// <summary>
        /// The closest unselected item before the first selected one in its folder.
        /// </summary>
        static ExpandedTreeNode FindUnselectedSiblingBackwards(TreeDataGrid tree)
        {
            // Only the folder of the first selected item is searched, and the root (which has no
            // parent) gives null.
            List<IPlasticTreeNode> selected = tree.GetSelectedNodesOfType<IPlasticTreeNode>();
            IPlasticTreeNode first = selected.First();
            IPlasticTreeNode parent = first.GetParent();

            if (parent == null)
                return null;

            List<IPlasticTreeNode> siblings = parent.GetChildren();

            // The walk goes leftwards from the first selected item. If that item is not among its
            // parent's children, IndexOf gives -1, the loop starts at -2 and null comes back.
            for (int i = siblings.IndexOf(first) - 1; i >= 0; i--)
            {
                if (!selected.Contains(siblings[i]))
                    return siblings[i] as ExpandedTreeNode;
            }

            return null;
        }

        /// <summary>
        /// True when the node itself or any of its ancestors is in the list. It climbs through
        /// GetParent until null and compares with the list's Contains.
        /// </summary>
        static bool IsInsideAny(IPlasticTreeNode node, List<IPlasticTreeNode> nodes)
        {
            for (IPlasticTreeNode current = node; current != null; current = current.GetParent())
            {
                if (nodes.Contains(current))
                    return true;
            }

            return false;
        }
    }
}
