/*
 * Defines how the workspace items tree is shown: its columns, how each column sorts, how each cell
 * is drawn, what text search matches, and which nodes start expanded. Columns, comparers and the
 * cell renderer all use the localized header string as the column's identity, so the same text
 * must be produced in each place. Nodes are identified by RelativePath: AreEqual, the nested
 * EqualityComparer and the expand function all compare it. They cast every IPlasticTreeNode to
 * ExpandedTreeNode and the tree to ExpandedTree. Icons come from the node's icon type; cut paths
 * get a semi-transparent icon, and locked or retained items get a smaller one.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;
using Avalonia.Media;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items
{
    internal static class ItemsTreeDefinition
    {
        internal const string NAME = "ItemsTree";

        /// <summary>
        /// Returns the nine columns in display order. ITEM_COLUMN_INDEX (0), STATUS_COLUMN_INDEX
        /// (1) and BRANCH_COLUMN_INDEX (7) match positions in this array, so reordering or
        /// inserting columns means updating those constants too.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            // Only the item column shows an icon with its text, the status column shows just an
            // icon, and every other column is text only.
            PlasticTableColumn[] result = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn),
                    ITEM_COLUMN_WIDTH,
                    PlasticTableColumn.Render.IconAndText),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn),
                    STATUS_COLUMN_WIDTH,
                    PlasticTableColumn.Render.IconOnly),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn),
                    SIZE_COLUMN_WIDTH,
                    PlasticTableColumn.Render.TextOnly),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DateColumn),
                    DATE_MODIFIED_COLUMN_WIDTH,
                    PlasticTableColumn.Render.TextOnly),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CreatedBy),
                    CREATED_BY_COLUMN_WIDTH,
                    PlasticTableColumn.Render.TextOnly),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.TypeColumn),
                    TYPE_COLUMN_WIDTH,
                    PlasticTableColumn.Render.TextOnly),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.RevisionColumn),
                    CHANGESET_NUMBER_COLUMN_WIDTH,
                    PlasticTableColumn.Render.TextOnly),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn),
                    BRANCH_COLUMN_WIDTH,
                    PlasticTableColumn.Render.TextOnly),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                    REPOSITORY_COLUMN_WIDTH,
                    PlasticTableColumn.Render.TextOnly)
            };
            return result;
        }

        /// <summary>
        /// Gives each column a comparer keyed by the same localized header used in BuildColumns, so
        /// a sort request by header finds its comparer. Each comparer also receives that header,
        /// which selects the column it sorts by. If two headers ever localized to the same text,
        /// the collection initializer's Add would throw ArgumentException.
        /// </summary>
        internal static Dictionary<string, IComparer<ExpandedTreeNode>> BuildColumnComparers(
            WorkspaceInfo wkInfo, LockStatusCache lockStatusCache)
        {
            return new Dictionary<string, IComparer<ExpandedTreeNode>>{
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn),
                        new ExpandedNodesComparer(
                            wkInfo,
                            PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn),
                            lockStatusCache)
                    },

                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn),
                        new ExpandedNodesComparer(
                            wkInfo,
                            PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn),
                            lockStatusCache)
                    },

                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn),
                        new ExpandedNodesComparer(
                            wkInfo,
                            PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn),
                            lockStatusCache)
                    },

                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.DateColumn),
                        new ExpandedNodesComparer(
                            wkInfo,
                            PlasticLocalization.GetString(PlasticLocalization.Name.DateColumn),
                            lockStatusCache)
                    },

                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreatedBy),
                        new ExpandedNodesComparer(
                            wkInfo,
                            PlasticLocalization.GetString(PlasticLocalization.Name.CreatedBy),
                            lockStatusCache)
                    },

                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.TypeColumn),
                        new ExpandedNodesComparer(
                            wkInfo,
                            PlasticLocalization.GetString(PlasticLocalization.Name.TypeColumn),
                            lockStatusCache)
                    },

                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.RevisionColumn),
                        new ExpandedNodesComparer(
                            wkInfo,
                            PlasticLocalization.GetString(PlasticLocalization.Name.RevisionColumn),
                            lockStatusCache)
                    },

                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn),
                        new ExpandedNodesComparer(
                            wkInfo,
                            PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn),
                            lockStatusCache)
                    },

                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                        new ExpandedNodesComparer(
                            wkInfo,
                            PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                            lockStatusCache)
                    }
            };
        }

        /// <summary>
        /// Returns the renderer called for each column and node pair. The headers are looked up
        /// again on every call and compared with columnName, so a cell falls into one of three
        /// cases: item column, status column, or any other column.
        /// </summary>
        internal static Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction(
            WorkspaceInfo wkInfo,
            LockStatusCache lockStatusCache)
        {
            return (columnName, node) =>
            {
                bool isNameColumn = columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn);
                bool isVcsColumn = columnName == PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn);
                
                // The item cell carries text, the node icon and an icon height from
                // GetNodeIconHeight: 14 for a locked or retained item, otherwise 16.
                if (isNameColumn)
                    return new PlasticTableCell(
                        ExpandedTreeNode.GetColumnText(wkInfo, (ExpandedTreeNode)node, lockStatusCache, columnName),
                        GetNodeIcon(wkInfo, lockStatusCache, (ExpandedTreeNode)node),
                        GetNodeIconHeight((ExpandedTreeNode)node, lockStatusCache));

                // The status cell's icon can be null when the node has no VFS state, leaving only
                // dimmed text. The icon is drawn at 11 by 11.
                if (isVcsColumn)
                    return new PlasticTableCell(
                        ExpandedTreeNode.GetColumnText(wkInfo, (ExpandedTreeNode)node, lockStatusCache, columnName),
                        GetStatusIcon((ExpandedTreeNode)node),
                        STATUS_IMAGE_SIZE,
                        STATUS_IMAGE_SIZE,
                        PlasticTableCell.StyleType.DimmedText);

                // All remaining columns are dimmed text. Only Size is right-aligned, so its values
                // line up by their last digit; every other column is left-aligned.
                return new PlasticTableCell(
                    ExpandedTreeNode.GetColumnText(wkInfo, (ExpandedTreeNode)node, lockStatusCache, columnName),
                    PlasticTableCell.StyleType.DimmedText,
                    columnName == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn) ?
                        PlasticTableCell.Alignment.Right :
                        PlasticTableCell.Alignment.Left);
            };
        }

        /// <summary>
        /// Search matches only the item column's text, so typing a branch, date or author does not
        /// filter rows.
        /// </summary>
        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction(
            WorkspaceInfo wkInfo, LockStatusCache lockStatusCache)
        {
            return (node) =>
            {
                return ExpandedTreeNode.GetColumnText(
                    wkInfo, (ExpandedTreeNode)node,
                    lockStatusCache,
                    PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn));
            };
        }

        /// <summary>
        /// Decides which nodes start expanded. The root is always expanded, and any other node is
        /// expanded only when its RelativePath equals one of the cached expanded paths. The
        /// comparison uses string.Equals, so it is exact and case-sensitive. The cache is scanned
        /// once for each node asked about.
        /// </summary>
        internal static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandRootFunction(
            ExpandedPathsCache expandedPathsCache)
        {
            return (tree, node) =>
            {
                if (AreEqual(((ExpandedTree)tree).GetRootNode(), node))
                    return true;

                foreach (string path in expandedPathsCache.GetExpandedPaths())
                {
                    if (((ExpandedTreeNode)node).RelativePath.Equals(path))
                        return true;
                }

                return false;
            };
        }
        
        /// <summary>
        /// Null handling: two nulls are equal, and one null against a node is not. Otherwise, two
        /// nodes are equal when their relative paths match, even if they are different instances. A
        /// node that is not an ExpandedTreeNode makes the cast throw InvalidCastException.
        /// </summary>
        internal static bool AreEqual(IPlasticTreeNode x, IPlasticTreeNode y)
        {
            if (x == null || y == null)
                return x == y;

            return ((ExpandedTreeNode)x).RelativePath.Equals(((ExpandedTreeNode)y).RelativePath);
        }

        /// <summary>
        /// Picks the base icon from the node's icon type and builds the node's full path under the
        /// workspace client path. It returns a semi-transparent copy when that path is currently
        /// cut for a move.
        /// </summary>
        internal static IImage GetNodeIcon(
            WorkspaceInfo wkInfo,
            LockStatusCache lockStatusCache,
            ExpandedTreeNode node)
        {
            ExpandedTreeNode.IconType iconType =
                ExpandedTreeNode.GetIconType(wkInfo, lockStatusCache, node);

            string fullPath = WorkspacePath.ConcatWorkspacePath(wkInfo.ClientPath, node.RelativePath);

            // Only a symlink that is not a directory has its path passed through Platform.GetPath.
            // The resulting path is then used both for the file icon lookup and for the cut check.
            if (ExpandedTreeNode.IsSymlink(node) && !ExpandedTreeNode.IsDirectory(node))
                fullPath = Platform.GetPath(fullPath);

            IImage icon = GetNodeIconFromIconType(node, iconType, fullPath);

            if (MoveOperation.IsPathCut(fullPath))
                return PlasticImages.GetSemiTransparentIcon(icon);

            return icon;
        }

        private static IImage GetNodeIconFromIconType(
            ExpandedTreeNode node,
            ExpandedTreeNode.IconType iconType,
            string fullPath)
        {
            // Each file case receives fullPath, so the icon can depend on the file itself, while
            // each directory case ignores it. An added directory shows the plain directory icon.
            // Offline and VFS files use fixed images.
            switch (iconType)
            {
                case ExpandedTreeNode.IconType.IgnoredDirectory:
                    return PlasticImages.GetIgnoredDirectoryIcon();
                case ExpandedTreeNode.IconType.AddedDirectory:
                    return PlasticImages.GetDirectoryIcon();
                case ExpandedTreeNode.IconType.DeletedDirectory:
                    return PlasticImages.GetDeletedDirectoryIcon();
                case ExpandedTreeNode.IconType.CheckedOutDirectory:
                    return PlasticImages.GetCheckedOutDirectoryIcon();
                case ExpandedTreeNode.IconType.ControlledDirectory:
                    return PlasticImages.GetControlledDirectoryIcon();
                case ExpandedTreeNode.IconType.IgnoredFile:
                    return PlasticImages.GetIgnoredFileIcon(fullPath);
                case ExpandedTreeNode.IconType.AddedFile:
                    return PlasticImages.GetFileIcon(fullPath);
                case ExpandedTreeNode.IconType.DeletedFile:
                    return PlasticImages.GetDeletedFileIcon(fullPath);
                case ExpandedTreeNode.IconType.CheckedOutFile:
                    return PlasticImages.GetCheckedOutFileIcon(fullPath);
                case ExpandedTreeNode.IconType.ChangedFile:
                    return PlasticImages.GetChangedFileIcon(fullPath);
                case ExpandedTreeNode.IconType.ControlledFile:
                    return PlasticImages.GetControlledFileIcon(fullPath);
                case ExpandedTreeNode.IconType.OfflineFile:
                    return PlasticImages.GetImage(PlasticImages.Name.OfflineFile);
                case ExpandedTreeNode.IconType.VfsFile:
                    return PlasticImages.GetImage(PlasticImages.Name.VfsFile);
            }

            // Icon types not listed above fall back to a plain directory or file icon, depending
            // on whether the node is a directory.
            if (ExpandedTreeNode.IsDirectory(node))
                return PlasticImages.GetDirectoryIcon();

            return PlasticImages.GetFileIcon(fullPath);
        }

        /// <summary>
        /// Returns null when the node has no VFS state. Online shows the online placeholder, and
        /// any other state shows the offline placeholder. Both are tinted with the theme's
        /// GrayMedium brush.
        /// </summary>
        internal static IImage GetStatusIcon(ExpandedTreeNode node)
        {
            if (node.VfsFileState == VfsFileState.None)
                return null;

            PlasticImages.Name icon = node.VfsFileState == VfsFileState.Online ?
                PlasticImages.Name.PlaceholderOnline : PlasticImages.Name.PlaceholderOffline;

            return PlasticImages.GetImage(icon, AppUiFramework.Theme.ThemeBrushes.Name.GrayMedium);
        }

        /// <summary>
        /// An uncontrolled node, or one with no cached lock status, gets 16. A controlled node
        /// whose status reports locked or retained gets 14; for example, a file retained on another
        /// branch renders at 14 by default height.
        /// </summary>
        internal static double GetNodeIconHeight(ExpandedTreeNode node, LockStatusCache lockStatusCache)
        {
            if (node.ControlledNode == null)
                return ITEM_IMAGE_SIZE;

            LockStatus status = lockStatusCache.GetLockStatus(node.ControlledNode, node.GetFullPath());

            if (status == null)
                return ITEM_IMAGE_SIZE;

            return (status.IsLocked || status.IsRetained) ? ITEM_LOCK_IMAGE_SIZE : ITEM_IMAGE_SIZE;
        }

        /// <summary>
        /// Equality matches AreEqual, and the hash is the RelativePath hash, so nodes that compare
        /// equal always hash alike in sets and dictionaries. A null obj throws in GetHashCode,
        /// because its RelativePath is read after the cast.
        /// </summary>
        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            bool IEqualityComparer<IPlasticTreeNode>.Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                return AreEqual(x, y);
            }

            int IEqualityComparer<IPlasticTreeNode>.GetHashCode(IPlasticTreeNode obj)
            {
                return ((ExpandedTreeNode)obj).RelativePath.GetHashCode();
            }
        }

        /// <summary>
        /// Heights passed to the item cell by GetNodeIconHeight: lock-state icons are drawn 2 units
        /// smaller than normal ones.
        /// </summary>
        public const double ITEM_IMAGE_SIZE = 16d;
        public const double ITEM_LOCK_IMAGE_SIZE = 14d;

        /// <summary>
        /// Positions of the item, status and branch columns in the array BuildColumns returns.
        /// </summary>
        internal const int ITEM_COLUMN_INDEX = 0;
        internal const int STATUS_COLUMN_INDEX = 1;
        internal const int BRANCH_COLUMN_INDEX = 7;

        /// <summary>
        /// Width and height of the VFS status icon in the status column.
        /// </summary>
        internal const double STATUS_IMAGE_SIZE = 11d;

        /// <summary>
        /// Initial widths passed to each PlasticTableColumn in BuildColumns; the item column is the
        /// widest at 400.
        /// </summary>
        const int ITEM_COLUMN_WIDTH = 400;
        const int STATUS_COLUMN_WIDTH = 116;
        const int SIZE_COLUMN_WIDTH = 80;
        const int DATE_MODIFIED_COLUMN_WIDTH = 160;
        const int CREATED_BY_COLUMN_WIDTH = 100;
        const int TYPE_COLUMN_WIDTH = 80;
        const int CHANGESET_NUMBER_COLUMN_WIDTH = 90;
        const int BRANCH_COLUMN_WIDTH = 150;
        const int REPOSITORY_COLUMN_WIDTH = 150;
    }
}
