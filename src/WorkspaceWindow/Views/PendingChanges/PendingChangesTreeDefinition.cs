/*
 * Describes the pending changes tree grid through static builders that the grid calls back: three
 * columns (item, status, date), a sort comparer per column, a cell render function, search text,
 * and expansion and default selection rules. Column headers are localized strings and serve as
 * keys, so BuildColumns, BuildColumnComparers and the render function must agree on them. Cell
 * text, icons and dates come from each node's ChangeInfo; icons and dates also read the file
 * system when the grid asks. UpdatePathInlinesInRealizedRows re-applies the moved-path text of
 * visible rows, which otherwise keep the colours chosen when they were rendered.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.Client.Commands;
using Codice.Client.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Theme;

using static PlasticGui.PlasticLocalization;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    /// <summary>
    /// Static definition of the pending changes tree: its columns (item with check box, status,
    /// date), sort comparers, cell rendering, search text, expansion and default selection.
    /// </summary>
    internal static class PendingChangesTreeDefinition
    {
        /// <summary>
        /// The item column comes first, matching ITEM_COLUMN_ORDER, and takes the caller's header
        /// content; it renders a check box, an icon and text.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns(StackPanel itemsHeaderContent)
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    GetString(PlasticLocalization.Name.LblItem),
                    ITEM_COLUMN_WIDTH,
                    itemsHeaderContent,
                    new PlasticTableColumn.Render[]
                    {
                        PlasticTableColumn.Render.CheckBoxIconAndText
                    }),

                new PlasticTableColumn(
                    GetString(PlasticLocalization.Name.LblStatus),
                    STATUS_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Text),

                new PlasticTableColumn(
                    GetString(PlasticLocalization.Name.LblDate),
                    DATE_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Text)
            };
        }

        /// <summary>
        /// Two nodes are equal when their keys are equal, so separate node objects with the same
        /// key match. Two nulls are equal; one null is not.
        /// </summary>
        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            public bool Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                if (x == null || y == null)
                    return object.Equals(x, y);

                return x.GetKey().Equals(y.GetKey());
            }

            public int GetHashCode(IPlasticTreeNode obj)
            {
                return obj.GetKey().GetHashCode();
            }
        }

        /// <summary>
        /// Keys are the same localized headers as in BuildColumns. Items sort by full path and
        /// status by its displayed text. Dates sort by last write time, read from disk on each
        /// comparison, with missing items at DateTime.MinValue.
        /// </summary>
        internal static Dictionary<string, IComparer<PendingChangeInfo>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<PendingChangeInfo>>()
            {
                {
                    GetString(PlasticLocalization.Name.LblItem),
                    BuildPlasticTableComparer<PendingChangeInfo>.Build(
                        PlasticTableColumn.Type.String, c => c.ChangeInfo.Path)
                },
                {
                    GetString(PlasticLocalization.Name.LblStatus),
                    BuildPlasticTableComparer<PendingChangeInfo>.Build(
                        PlasticTableColumn.Type.String, c => GetStatusText(c.ChangeInfo))
                },
                {
                    GetString(PlasticLocalization.Name.LblDate),
                    BuildPlasticTableComparer<PendingChangeInfo>.Build(
                        PlasticTableColumn.Type.DateTime, c => GetModificationDate(c.ChangeInfo))
                }
            };
        }

        /// <summary>
        /// Only the Item column has a check box, an icon and, for moves, the old and new paths.
        /// </summary>
        internal static Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction(
            CheckablePlasticTableCell<IPlasticTreeNode>.OnCheckBoxClicked onCheckBoxClicked,
            Func<bool> isGroupInCategoriesEnabled)
        {
            // Called for each cell with the column header. The item column is rendered for every
            // node, groups included.
            return (columnName, node) =>
            {
                if (columnName == GetString(PlasticLocalization.Name.LblItem))
                {
                    return new CheckablePlasticTableCell<IPlasticTreeNode>(
                        CheckableItems.GetIsCheckedValue(node),
                        GetItemText(node),
                        GetIcon(node),
                        PlasticTableCell.StyleType.Default,
                        PlasticTableCell.ColorType.Default,
                        onCheckBoxClicked,
                        GetInlineCollection(node));
                }

                PendingChangeInfo change = node as PendingChangeInfo;

                // Folders, categories and changelists have no status or date, so their other cells
                // are empty.
                if (change == null)
                    return new PlasticTableCell(string.Empty);

                if (columnName == GetString(PlasticLocalization.Name.LblStatus))
                {
                    return new PlasticTableCell(
                        GetStatusText(change.ChangeInfo),
                        PlasticTableCell.StyleType.Secondary,
                        PlasticTableCell.ColorType.Normal);
                }

                // Any column other than Item and Status falls through to the date. A missing item,
                // such as a deleted file, gives DateTime.MinValue and an empty cell.
                DateTime date = GetModificationDate(change.ChangeInfo);
                return new PlasticTableCell(
                    date == DateTime.MinValue ? string.Empty : date.ToString(),
                    PlasticTableCell.StyleType.Secondary,
                    PlasticTableCell.ColorType.Normal);
            };
        }

        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction()
        {
            // Search runs on the shown item text. Under a folder, only the file name is matched,
            // and group headers match together with their counts.
            return GetItemText;
        }

        /// <summary>
        /// Groups start expanded until the user collapses them; what the user expanded stays so.
        /// </summary>
        internal static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandFunction(
            ExpandedNodesCache expandedNodesCache)
        {
            return (tree, node) =>
            {
                // Change rows never expand. Every other node expands unless the cache marks it
                // collapsed.
                if (node is PendingChangeInfo)
                    return false;

                return !expandedNodesCache.IsCollapsed(node);
            };
        }

        internal static Func<IPlasticTreeNode, bool> BuildDefaultSelectionFunction()
        {
            return node => false;
        }

        /// <summary>
        /// Rebuilds the moved-path inlines of the rows on screen, so their colours follow the
        /// theme; other rows get them from the render function when they are created.
        /// </summary>
        internal static void UpdatePathInlinesInRealizedRows(TreeDataGrid tree)
        {
            // Before the grid has its rows presenter, no rows are realized, so there is nothing to
            // update.
            if (tree.RowsPresenter == null)
                return;

            foreach (Control rowControl in tree.RowsPresenter.GetRealizedElements())
            {
                TreeDataGridRow treeRow = rowControl as TreeDataGridRow;
                if (treeRow == null)
                    continue;

                // Null when the item cell of that row is not realized.
                Control cell = tree.TryGetCell(ITEM_COLUMN_ORDER, treeRow.RowIndex);
                if (cell == null)
                    continue;

                InlineCollection inlines = GetInlineCollection(
                    DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(tree, treeRow.RowIndex));
                TextBlock textBlock = cell.FindDescendantOfType<TextBlock>();

                // Rows without a move get null inlines and keep their plain text.
                if (inlines != null && textBlock != null)
                    textBlock.Inlines = inlines;
            }
        }

        static string GetItemText(IPlasticTreeNode node)
        {
            PendingChangeInfo change = node as PendingChangeInfo;
            // Inside a folder group a change shows only its file name; under any other parent it
            // shows its full path.
            if (change != null)
                return change.GetParent() is PendingChangeFolder ?
                    Path.GetFileName(change.ChangeInfo.Path) : change.ChangeInfo.Path;

            PendingChangeCategory category = node as PendingChangeCategory;
            if (category != null)
                return GetCategoryText(category);

            PendingChangeFolder folder = node as PendingChangeFolder;
            if (folder != null)
                return folder.Name;

            // Any node that is not a change, category or folder is taken to be a changelist. A
            // node of another type would throw InvalidCastException at this cast.
            ChangelistNode changelist = (ChangelistNode)node;
            // The header gets the changelist name and the number of changes beneath it at any
            // depth.
            return GetString(PlasticLocalization.Name.PendingChangesChangelistHeader,
                changelist.ChangelistInfo.Name, CountChanges(changelist));
        }

        static string GetCategoryText(PendingChangeCategory category)
        {
            switch (category.CategoryType)
            {
                case PendingChangeCategory.Type.Added:
                    return GetString(PlasticLocalization.Name.PendingChangesCategoryAdded, category.Changes.Count);
                case PendingChangeCategory.Type.Deleted:
                    return GetString(PlasticLocalization.Name.PendingChangesCategoryDeleted, category.Changes.Count);
                case PendingChangeCategory.Type.Moved:
                    return GetString(PlasticLocalization.Name.PendingChangesCategoryMoved, category.Changes.Count);
                case PendingChangeCategory.Type.Private:
                    return GetString(PlasticLocalization.Name.PendingChangesCategoryPrivate, category.Changes.Count);
                // Every other category type is shown as changed.
                default:
                    return GetString(PlasticLocalization.Name.PendingChangesCategoryChanged, category.Changes.Count);
            }
        }

        /// <summary>
        /// Counts change leaves recursively through folders and categories. For example, a
        /// changelist holding one change and a folder with two changes gives 3.
        /// </summary>
        static int CountChanges(IPlasticTreeNode node)
        {
            if (node is PendingChangeInfo)
                return 1;

            int result = 0;
            foreach (IPlasticTreeNode child in node.GetChildren())
                result += CountChanges(child);
            return result;
        }

        internal static string GetStatusText(ChangeInfo change)
        {
            // The checks run in this order and the first match wins. A change that is both moved
            // and changed reads as moved, and a controlled change with none of these bits reads as
            // checked out.
            if ((change.ChangeTypes & ChangeTypes.Moved) != 0)
                return GetString(PlasticLocalization.Name.PendingChangeMoved);
            if ((change.ChangeTypes & ChangeTypes.Deleted) != 0)
                return GetString(PlasticLocalization.Name.PendingChangeDeleted);
            if ((change.ChangeTypes & ChangeTypes.Added) != 0)
                return GetString(PlasticLocalization.Name.PendingChangeAdded);
            if (!change.IsControlled())
                return GetString(PlasticLocalization.Name.PendingChangePrivate);
            if ((change.ChangeTypes & ChangeTypes.Changed) != 0)
                return GetString(PlasticLocalization.Name.PendingChangeChanged);
            return GetString(PlasticLocalization.Name.PendingChangeCheckedOut);
        }

        static DateTime GetModificationDate(ChangeInfo change)
        {
            // File times come back in local time. A path that is neither a file nor a directory
            // gives DateTime.MinValue.
            if (File.Exists(change.Path))
                return File.GetLastWriteTime(change.Path);
            if (Directory.Exists(change.Path))
                return Directory.GetLastWriteTime(change.Path);
            return DateTime.MinValue;
        }

        static IImage GetIcon(IPlasticTreeNode node)
        {
            PendingChangeInfo change = node as PendingChangeInfo;
            // Group nodes get the directory icon.
            if (change == null)
                return PlasticImages.GetDirectoryIcon();

            // A change that is a directory on disk uses the directory icon whatever its type. A
            // deleted directory is gone from disk, so it falls through to the deleted file icon.
            if (Directory.Exists(change.ChangeInfo.Path))
                return PlasticImages.GetDirectoryIcon();

            if ((change.ChangeInfo.ChangeTypes & ChangeTypes.Deleted) != 0)
                return PlasticImages.GetDeletedFileIcon(change.ChangeInfo.Path);

            if (!change.ChangeInfo.IsControlled())
                return PlasticImages.GetFileIcon(change.ChangeInfo.Path);

            return PlasticImages.GetChangedFileIcon(change.ChangeInfo.Path);
        }

        /// <summary>
        /// Null (plain text) unless the change is a move: then the old path is dimmed before the
        /// new one.
        /// </summary>
        static InlineCollection GetInlineCollection(IPlasticTreeNode node)
        {
            PendingChangeInfo change = node as PendingChangeInfo;
            if (change == null || string.IsNullOrEmpty(change.ChangeInfo.OldPath))
                return null;

            InlineCollection result = new InlineCollection();
            // The brush is read when the inlines are built, so existing runs keep the colour of
            // the theme that was active then.
            result.Add(new Run(change.ChangeInfo.OldPath)
            {
                Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextSecondary)
            });
            // An arrow with a space on each side separates the old and new paths, for example
            // src/a.cs → src/b.cs.
            result.Add(new Run(" \u2192 "));
            result.Add(new Run(change.ChangeInfo.Path));
            return result;
        }

        /// <summary>
        /// Index of the item column in BuildColumns; TryGetCell finds the item cell by this index.
        /// </summary>
        const int ITEM_COLUMN_ORDER = 0;
        const int ITEM_COLUMN_WIDTH = 600;
        const int STATUS_COLUMN_WIDTH = 150;
        const int DATE_COLUMN_WIDTH = 200;
    }
}
