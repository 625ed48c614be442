/*
 * Supplies the column layout, sort comparers and per-cell rendering rules for a merge changes tree
 * shown in an Avalonia TreeDataGrid. Columns and comparers are both keyed by the same localized
 * column titles, so the title passed to the render function picks the text a node shows, and the
 * same title finds its comparer. Tree nodes are either MergeChangesCategory headers or
 * MergeChangeInfo items, and the private helpers branch on that type to choose text, icon, style
 * and color. Conflict categories are colored by how many of their children count as solved.
 * Search, default selection and expansion rules are handed out as lambdas, and
 * UpdatePathInlinesInRealizedRows rebuilds moved-path coloring on rows that are currently
 * realized.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.Client.BaseCommands.Merge;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;
using PlasticGui;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using PlasticGui.WorkspaceWindow.Merge;
using static PlasticGui.WorkspaceWindow.Merge.MergeViewLogic;

using CheckableItems = PlasticGui.CheckableItems;


using Codice.Client.Common;
using System.IO;

using PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Diff;

using static PlasticGui.PlasticLocalization;
using static AppUiFramework.PlasticImages;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    /// <summary>
    /// Stateless helpers: every rule here reads the node and the arguments passed in, and nothing
    /// is cached between calls.
    /// </summary>
    internal static class MergeTreeDefinition
    {
        internal const string NAME = "MergeTree";

        /// <summary>
        /// Upper limit for auto-expanding an ordinary category: 10 children still expand, 11 start
        /// collapsed.
        /// </summary>
        private const int NODES_TO_EXPAND_CATEGORY = 10;

        /// <summary>
        /// Index of the item column, which BuildColumns places first;
        /// UpdatePathInlinesInRealizedRows uses it to find the path cell of a row.
        /// </summary>
        private const int PATH_COLUMN_ORDER = 0;

        /// <summary>
        /// Initial column widths, listed in the same order as the columns in BuildColumns.
        /// </summary>
        private const int PATH_COLUMN_WIDTH = 870;
        private const int SIZE_COLUMN_WIDTH = 100;
        private const int AUTHOR_COLUMN_WIDTH = 200;
        private const int DETAILS_COLUMN_WIDTH = 240;
        private const int RESOLUTION_METHOD_COLUMN_WIDTH = 250;
        private const int DATE_MODIFIED_COLUMN_WIDTH = 215;
        private const int COMMENT_COLUMN_WIDTH = 400;

        /// <summary>
        /// When itemsHeaderContent is given, the item column uses it as its header and renders a
        /// checkbox before the icon and text; when it is null, the item column shows only icon and
        /// text.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns(StackPanel itemsHeaderContent)
        {
            // The array order is the on-screen column order, and PATH_COLUMN_ORDER relies on the
            // item column staying at index 0.
            PlasticTableColumn[] result =
            {
                itemsHeaderContent != null
                    ? new PlasticTableColumn(
                        GetString(PlasticLocalization.Name.LblItem),
                        PATH_COLUMN_WIDTH,
                        itemsHeaderContent,
                        new PlasticTableColumn.Render[]
                        {
                            PlasticTableColumn.Render.CheckBoxIconAndText
                        })
                    : new PlasticTableColumn(
                        GetString(PlasticLocalization.Name.LblItem),
                        PATH_COLUMN_WIDTH,
                        new PlasticTableColumn.Render[]
                        {
                            PlasticTableColumn.Render.IconAndText
                        }),

                new PlasticTableColumn(
                    GetString(PlasticLocalization.Name.LblSize),
                    SIZE_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[]
                    {
                        PlasticTableColumn.Render.Text
                    }),

                new PlasticTableColumn(
                    GetString(PlasticLocalization.Name.LblAuthor),
                    AUTHOR_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[]
                    {
                        PlasticTableColumn.Render.Text
                    }),

                new PlasticTableColumn(
                    GetString(PlasticLocalization.Name.LblDetails),
                    DETAILS_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[]
                    {
                        PlasticTableColumn.Render.Text
                    }),

                new PlasticTableColumn(
                    GetString(PlasticLocalization.Name.LblResolutionStatus),
                    RESOLUTION_METHOD_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[]
                    {
                        PlasticTableColumn.Render.Text
                    }),

                new PlasticTableColumn(
                    GetString(PlasticLocalization.Name.LblDate),
                    DATE_MODIFIED_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[]
                    {
                        PlasticTableColumn.Render.Text
                    }),

                new PlasticTableColumn(
                    GetString(PlasticLocalization.Name.LblComment),
                    COMMENT_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[]
                    {
                        PlasticTableColumn.Render.Text
                    })
            };

            return result;
        }

        /// <summary>
        /// Treats two node instances as the same node when their keys are equal, so a rebuilt tree
        /// can be matched against earlier nodes by key.
        /// </summary>
        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            public bool Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                // With a null on either side, the pair is equal only when both are null.
                if (x == null || y == null)
                    return object.Equals(x, y);

                return x.GetKey().Equals(y.GetKey());
            }

            public int GetHashCode(IPlasticTreeNode obj)
            {
                // Hashes the key, so the hash agrees with Equals.
                return obj.GetKey().GetHashCode();
            }
        }

        /// <summary>
        /// Keys must be exactly the localized titles used in BuildColumns, or a column finds no
        /// comparer.
        /// </summary>
        internal static Dictionary<string, IComparer<MergeChangeInfo>> BuildColumnComparers()
        {
            Dictionary<string, IComparer<MergeChangeInfo>> result =
                new Dictionary<string, IComparer<MergeChangeInfo>>()
                {
                    {
                        GetString(PlasticLocalization.Name.LblItem),
                        BuildPlasticTableComparer<MergeChangeInfo>.Build(
                            PlasticTableColumn.Type.String,
                            m => m.GetPath())
                    },
                    {
                        GetString(PlasticLocalization.Name.LblSize),
                        BuildPlasticTableComparer<MergeChangeInfo>.Build(
                            PlasticTableColumn.Type.Long,
                            m => m.GetSize())
                    },
                    {
                        GetString(PlasticLocalization.Name.LblAuthor),
                        BuildPlasticTableComparer<MergeChangeInfo>.Build(
                            PlasticTableColumn.Type.String,
                            m => m.GetAuthorString())
                    },
                    {
                        GetString(PlasticLocalization.Name.LblDetails),
                        BuildPlasticTableComparer<MergeChangeInfo>.Build(PlasticTableColumn.Type.String,
                            m => m.GetDetailsString())
                    },
                    {
                        GetString(PlasticLocalization.Name.LblResolutionStatus),
                        BuildPlasticTableComparer<MergeChangeInfo>.Build(PlasticTableColumn.Type.String,
                            m => m.GetResolutionString())
                    },
                    {
                        GetString(PlasticLocalization.Name.LblDate),
                        BuildPlasticTableComparer<MergeChangeInfo>.Build(PlasticTableColumn.Type.DateTime,
                            m =>
                            {
                                // An item without a revision sorts as DateTime.MinValue, so in
                                // ascending order it comes before every dated item.
                                RevisionInfo revision = m.GetRevision();
                                if (revision == null)
                                    return DateTime.MinValue;
                                return revision.LocalTimeStamp;
                            })
                    },
                    {
                        GetString(PlasticLocalization.Name.LblComment),
                        BuildPlasticTableComparer<MergeChangeInfo>.Build(PlasticTableColumn.Type.String,
                            m => m.GetComment())
                    }
                };

            return result;
        }

        /// <summary>
        /// The returned function is called once per cell, with the column title and the node of
        /// that row; the solved-conflict state is read from mergeController on each call, so colors
        /// follow the current resolution progress.
        /// </summary>
        internal static Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction(
            string wkPath,
            IMergeController mergeController,
            CheckablePlasticTableCell<IPlasticTreeNode>.OnCheckBoxClicked onCheckBoxClickedDelegate)
        {
            Func<string, IPlasticTreeNode, PlasticTableCell> result =
                (columnName, node) =>
                {
                    // Columns are identified by their localized title, and not by index.
                    bool isColumnItem = columnName == GetString(PlasticLocalization.Name.LblItem);

                    // Only the item column can be checkable, and only when a click handler is
                    // supplied; without a handler the item column becomes a plain cell with icon
                    // and inlines.
                    if (isColumnItem &&
                        onCheckBoxClickedDelegate != null)
                    {
                        return new CheckablePlasticTableCell<IPlasticTreeNode>(
                            CheckableItems.GetIsCheckedValue(node),
                            GetColumnText(columnName, node),
                            GetNodeIcon(wkPath, node),
                            GetStyleType(mergeController.SolvedFileConflicts, node),
                            GetColorType(mergeController.SolvedFileConflicts, node),
                            onCheckBoxClickedDelegate,
                            GetInlineCollection(node));
                    }

                    // The size column is the only right-aligned one.
                    bool isColumnSize = columnName == GetString(PlasticLocalization.Name.LblSize);

                    // Non-item columns get no icon, Secondary style, Normal color and no inlines;
                    // conflict style and color apply only to the item column.
                    return new PlasticTableCell(
                        GetColumnText(columnName, node),
                        isColumnItem ?
                            GetNodeIcon(wkPath, node) : null,
                        isColumnItem ?
                            GetStyleType(mergeController.SolvedFileConflicts, node) : PlasticTableCell.StyleType.Secondary,
                        isColumnItem ?
                            GetColorType(mergeController.SolvedFileConflicts, node) : PlasticTableCell.ColorType.Normal,
                        isColumnSize ?
                            PlasticTableCell.Alignment.Right : PlasticTableCell.Alignment.Normal,
                        isColumnItem ?
                            GetInlineCollection(node) : null);
                };

            return result;
        }

        /// <summary>
        /// Search matches only the item column text, which is the header text for a category and
        /// the item's own item column text for a change.
        /// </summary>
        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction()
        {
            return (node) => GetColumnText(
                GetString(PlasticLocalization.Name.LblItem), node);
        }

        /// <summary>
        /// Preselects items that have an unresolved directory conflict; when filtering is enabled,
        /// an item must also be checked, so an unchecked unresolved conflict is skipped.
        /// </summary>
        internal static Func<IPlasticTreeNode, bool> BuildDefaultSelectionFunction(bool enableFiltering)
        {
            return (node) =>
            {
                // Category rows are never preselected.
                if (!(node is MergeChangeInfo))
                    return false;

                MergeChangeInfo item = (MergeChangeInfo)node;

                // File-only changes without a directory conflict are never preselected, even when
                // unresolved.
                if (item.DirectoryConflict == null)
                    return false;

                if (enableFiltering && ((ICheckablePlasticTreeNode)item).IsChecked() == false)
                    return false;

                return !item.DirectoryConflict.IsResolved();
            };
        }

        /// <summary>
        /// Decides initial expansion; only categories can expand, since items are leaves here.
        /// </summary>
        internal static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandFunction()
        {
            return (tree, node) =>
            {
                if (node is MergeChangeInfo)
                    return false;

                // When the tree reports a single node, that node is expanded regardless of its
                // size.
                if (tree.GetNodesCount() == 1)
                    return true;

                // Any node that is not a MergeChangeInfo is assumed to be a category.
                MergeChangesCategory category = (MergeChangesCategory)node;
                // Conflict categories always open so that conflicts stay visible, whatever their
                // size.
                if (category.CategoryType == MergeChangesCategory.Type.DirectoryConflicts ||
                    category.CategoryType == MergeChangesCategory.Type.FileConflicts)
                    return true;

                // Example: an ordinary category with 25 children stays collapsed, and one with 8
                // children is expanded.
                if (category.GetChildrenCount() > NODES_TO_EXPAND_CATEGORY)
                    return false;

                return true;
            };
        }

        /// <summary>
        /// The category turns SolvedConflict only when every child counts as solved; 3 children
        /// with 2 solved gives Error.
        /// </summary>
        internal static PlasticTableCell.ColorType GetDirectoryConflictsCategoryColorType(
            MergeChangesCategory category)
        {
            int solvedCount = MergeChangesTree.GetSolvedDirectoryConflictsCount(category);

            return category.GetChildrenCount() == solvedCount ?
                PlasticTableCell.ColorType.SolvedConflict :
                PlasticTableCell.ColorType.Error;
        }

        internal static PlasticTableCell.ColorType GetFileConflictsCategoryColorType(
            MergeSolvedFileConflicts solvedFileConflicts,
            MergeChangesCategory category)
        {
            // A missing solved-conflict set counts as zero solved, so any non-empty file conflict
            // category shows Error, while an empty one compares 0 == 0 and gets SolvedConflict.
            int solvedCount = solvedFileConflicts == null ? 0 : solvedFileConflicts.GetCount();

            return category.GetChildrenCount() == solvedCount ?
                PlasticTableCell.ColorType.SolvedConflict :
                PlasticTableCell.ColorType.Error;
        }

        /// <summary>
        /// Highlights the file conflict item that matches the conflict currently being worked on.
        /// </summary>
        internal static PlasticTableCell.StyleType GetFileConflictInfoStyleType(
            MergeSolvedFileConflicts solvedFileConflicts,
            MergeChangeInfo mergeChangeInfo)
        {
            MergeSolvedFileConflicts.CurrentConflict currentConflict;
            // With no tracker, or with no current conflict, no item is highlighted.
            if (solvedFileConflicts == null ||
                !solvedFileConflicts.TryGetCurrentConflict(out currentConflict))
                return PlasticTableCell.StyleType.Normal;

            return IsSameConflict(currentConflict, mergeChangeInfo) ?
                PlasticTableCell.StyleType.SelectedConflict :
                PlasticTableCell.StyleType.Normal;
        }

        /// <summary>
        /// Only realized rows are touched, since a virtualized grid has controls for visible rows
        /// alone; rows realized later are rendered through the normal cell path.
        /// </summary>
        internal static void UpdatePathInlinesInRealizedRows(TreeDataGrid tree)
        {
            // Before the rows presenter exists there are no row controls to update.
            if (tree.RowsPresenter == null)
                return;

            foreach (Control rowControl in tree.RowsPresenter.GetRealizedElements())
            {
                TreeDataGridRow treeRow = (TreeDataGridRow)rowControl;
                if (treeRow == null)
                    continue;

                // Takes the path cell of that row, using its row index.
                Control cell = tree.TryGetCell(
                    PATH_COLUMN_ORDER,
                    treeRow.RowIndex);
                if (cell == null)
                    continue;

                MergeChangeInfo mergeChangeInfo = DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                    tree,
                    treeRow.RowIndex) as MergeChangeInfo;
                // Category rows carry no moved-path coloring and are skipped.
                if (mergeChangeInfo == null)
                    continue;

                // Recolors the first TextBlock found inside the path cell.
                UpdateMovedPathColors(
                    cell.FindDescendantOfType<TextBlock>(),
                    mergeChangeInfo);
            }
        }

        /// <summary>
        /// Rebuilds the path inlines of a moved item from its moved-color regions.
        /// </summary>
        static void UpdateMovedPathColors(
            TextBlock textBlock,
            MergeChangeInfo mergeChangeInfo)
        {
            List<ColorInsideLineTextRegion> movedColors = mergeChangeInfo.GetMovedColors();
            // Items without moved colors keep their current text.
            if (movedColors == null)
                return;

            // ResetMovedColors runs before GetInlineCollection, which reads GetMovedColors again,
            // so the inlines are built from whatever the item holds after the reset.
            mergeChangeInfo.ResetMovedColors();
            textBlock.Inlines = GetInlineCollection(mergeChangeInfo);
        }

        /// <summary>
        /// Items supply their own text for each column; categories show their header text in the
        /// item column and empty text in every other column.
        /// </summary>
        private static string GetColumnText(string columnName, IPlasticTreeNode node)
        {
            if (node is MergeChangeInfo)
                return ((MergeChangeInfo)node).GetColumnText(columnName);

            if (columnName != GetString(PlasticLocalization.Name.LblItem))
                return string.Empty;

            return ((MergeChangesCategory)node).GetHeaderText();
        }

        /// <summary>
        /// Returns null for categories and for items without moved colors; otherwise builds colored
        /// inlines over the path string.
        /// </summary>
        static InlineCollection GetInlineCollection(IPlasticTreeNode node)
        {
            MergeChangeInfo mergeChangeInfo = node as MergeChangeInfo;
            if (mergeChangeInfo == null)
                return null;

            List<ColorInsideLineTextRegion> movedColors =
                mergeChangeInfo.GetMovedColors();

            if (movedColors == null)
                return null;

            return GetInlines.ForMovedItem(
                mergeChangeInfo.GetPathString(),
                movedColors);
        }

        /// <summary>
        /// Only items in the file conflicts category can get the SelectedConflict style; categories
        /// and other items stay Normal.
        /// </summary>
        private static PlasticTableCell.StyleType GetStyleType(
            MergeSolvedFileConflicts solvedFileConflicts,
            IPlasticTreeNode node)
        {
            if (node is MergeChangesCategory)
                return PlasticTableCell.StyleType.Normal;

            MergeChangeInfo mergeChangeInfo = (MergeChangeInfo)node;

            if (mergeChangeInfo.CategoryType !=
                MergeChangesCategory.Type.FileConflicts)
                return PlasticTableCell.StyleType.Normal;

            return GetFileConflictInfoStyleType(
                solvedFileConflicts,
                mergeChangeInfo);
        }

        /// <summary>
        /// Items always use Normal color; only the two conflict categories get solved or error
        /// coloring.
        /// </summary>
        private static PlasticTableCell.ColorType GetColorType(
            MergeSolvedFileConflicts solvedFileConflicts,
            IPlasticTreeNode node)
        {
            if (node is MergeChangeInfo)
                return PlasticTableCell.ColorType.Normal;

            MergeChangesCategory category = (MergeChangesCategory)node;

            if (category.CategoryType == MergeChangesCategory.Type.DirectoryConflicts)
                return GetDirectoryConflictsCategoryColorType(category);

            if (category.CategoryType == MergeChangesCategory.Type.FileConflicts)
                return GetFileConflictsCategoryColorType(solvedFileConflicts, category);

            return PlasticTableCell.ColorType.Normal;
        }

        /// <summary>
        /// Categories get an icon for their type, and items get an icon from their revision and
        /// path.
        /// </summary>
        static IImage GetNodeIcon(string wkPath, IPlasticTreeNode node)
        {
            if (node is MergeChangesCategory)
                return GetCategoryIcon(((MergeChangesCategory)node).CategoryType);

            return GetIcon(wkPath, (MergeChangeInfo)node);
        }

        /// <summary>
        /// Both conflict category types share one icon, and any type not listed gets no icon.
        /// </summary>
        static IImage GetCategoryIcon(MergeChangesCategory.Type categoryType)
        {
            switch (categoryType)
            {
                case MergeChangesCategory.Type.DirectoryConflicts:
                case MergeChangesCategory.Type.FileConflicts:
                    return GetImage(PlasticImages.Name.IconCategoryConflictsDiffTree);
                case MergeChangesCategory.Type.NewCheckedIn:
                    return GetImage(PlasticImages.Name.IconCategoryNewItemsDiffTree);
                case MergeChangesCategory.Type.DeletedCheckedIn:
                    return GetImage(PlasticImages.Name.IconCategoryDeletedItemsDiffTree);
                case MergeChangesCategory.Type.MovedCheckedIn:
                    return GetImage(PlasticImages.Name.IconCategoryMovedItemsDiffTree);
                case MergeChangesCategory.Type.ModifiedCheckedIn:
                    return GetImage(PlasticImages.Name.IconCategoryModifiedItemsDiffTree);
                case MergeChangesCategory.Type.Xlink:
                    return GetImage(PlasticImages.Name.IconCategoryXlinkDiffTree);
                case MergeChangesCategory.Type.Other:
                    return GetImage(PlasticImages.Name.IconCategoryOtherDiffTree);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The order of checks matters: an xlink shows the directory icon first, and a directory
        /// conflict shows its solved or unsolved icon before the plain directory check is reached.
        /// </summary>
        static IImage GetIcon(string wkPath, MergeChangeInfo mergeChangeInfo)
        {
            if (mergeChangeInfo.IsXLink())
                return GetDirectoryIcon();

            // The revision is read for every item that is not an xlink, including items with a
            // directory conflict.
            RevisionInfo revision = mergeChangeInfo.GetRevision();

            bool isDirectory = revision.Type == EnumRevisionType.enDirectory;

            if (mergeChangeInfo.DirectoryConflict != null)
            {
                if (mergeChangeInfo.DirectoryConflict.IsResolved())
                    return GetSolvedDirectoryIcon();
                else
                    return GetUnsolvedDirectoryIcon();
            }

            if (isDirectory)
                return GetDirectoryIcon();

            // Turns the repository path into a workspace path with the platform separator, and
            // picks the file icon from that path.
            string pathToCheckIcon = WorkspacePath.GetWorkspacePathFromCmPath(wkPath,
                mergeChangeInfo.GetPath(),
                Path.DirectorySeparatorChar);

            return GetFileIcon(pathToCheckIcon);
        }

        /// <summary>
        /// The current conflict matches an item only when both the mount id and the item id are
        /// equal; the same item id under another mount is a different conflict.
        /// </summary>
        static bool IsSameConflict(
            MergeSolvedFileConflicts.CurrentConflict currentConflict,
            MergeChangeInfo mergeChangeInfo)
        {
            return currentConflict.MountId.Equals(mergeChangeInfo.GetMount().Id) &&
                currentConflict.ItemId == mergeChangeInfo.GetRevision().ItemId;
        }
    }
}
