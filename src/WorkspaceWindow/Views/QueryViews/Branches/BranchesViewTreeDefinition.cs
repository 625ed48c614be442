/*
 * Supplies the branches grid with its columns and with the functions it calls per cell, per search
 * and per sort. Every column is identified by its localized header text: BuildColumns creates the
 * headers and the render, search and comparer functions compare against the same localized
 * strings, with GetColumnText mapping a header to a branch's text. Render and search functions
 * call their getters on each use, so they follow the current working branch, view mode and
 * hidden-branch setting. ForEachRealizedCell walks only the rows currently on screen, and the two
 * Update methods use it to change those cells in place after state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Tree;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    /// <summary>
    /// Columns, cells, search values and sorting of the branches tree. In tree mode a branch shows
    /// only its own name under its parent; in list mode its full name.
    /// </summary>
    internal static class BranchesViewTreeDefinition
    {
        /// <summary>
        /// Branches are equal by GUID, so the same branch from separate loads counts as one node;
        /// null equals only null. Both nodes must be BranchTreeNode, or the cast in GetBranch
        /// throws.
        /// </summary>
        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            public bool Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                if (x == null || y == null)
                    return x == y;

                return GetBranch(x).GUID == GetBranch(y).GUID;
            }

            /// <summary>
            /// Hashes the same GUID that Equals compares, so the two always agree.
            /// </summary>
            public int GetHashCode(IPlasticTreeNode obj)
            {
                return GetBranch(obj).GUID.GetHashCode();
            }
        }

        /// <summary>
        /// The order is name, merge requests when asked for, repository, owner, creation date and
        /// comment; the comment column has no fixed width.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns(bool bShowMergeRequests)
        {
            List<PlasticTableColumn> result = new List<PlasticTableColumn>();

            // Name must stay first so the merge requests column, when present, lands at
            // MERGE_REQUEST_COLUMN_INDEX.
            result.Add(BuildColumn(PlasticLocalization.Name.NameColumn, NAME_WIDTH));

            if (bShowMergeRequests)
                result.Add(BuildColumn(PlasticLocalization.Name.MergeRequestExtendedInfoHeaderTitle, COLUMN_WIDTH));

            result.Add(BuildColumn(PlasticLocalization.Name.RepositoryColumn, COLUMN_WIDTH));
            result.Add(BuildColumn(PlasticLocalization.Name.OwnerColumn, COLUMN_WIDTH));
            result.Add(BuildColumn(PlasticLocalization.Name.CreationDateColumn, COLUMN_WIDTH));
            result.Add(new PlasticTableColumn(
                Localized(PlasticLocalization.Name.CommentColumn), 0,
                new[] { PlasticTableColumn.Render.Autoexpanded }));

            return result.ToArray();
        }

        /// <summary>
        /// The working branch shows in bold, and hidden branches dimmed unless only hidden ones are
        /// listed.
        /// </summary>
        internal static Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction(
            Func<BranchInfo> getWorkingBranch,
            Func<FillBranchesView.ViewMode> getViewMode,
            Func<bool> isShowingHiddenBranches,
            AsyncMergeRequestLoader mergeRequestLoader)
        {
            // Called once per cell, so the working branch and hidden setting are read anew each
            // time a cell is drawn.
            return (columnName, node) =>
            {
                BranchTreeNode branchNode = (BranchTreeNode)node;
                BranchInfo working = getWorkingBranch();

                // Compared by GUID, so a working branch object loaded separately still matches its
                // row.
                bool bIsWorking = working != null && working.GUID == branchNode.BranchInfo.GUID;

                PlasticTableCell.StyleType style = bIsWorking ?
                    PlasticTableCell.StyleType.ImageTextEmphasis : PlasticTableCell.StyleType.Default;
                // Example: a hidden branch while the view lists only hidden branches gets Default;
                // the same branch in the normal list gets Disabled.
                PlasticTableCell.ColorType color =
                    branchNode.BranchInfo.IsHidden && !isShowingHiddenBranches() ?
                        PlasticTableCell.ColorType.Disabled : PlasticTableCell.ColorType.Default;

                // The merge requests column takes its text from the loader; every other column
                // goes through GetColumnText with the current view mode.
                string text = columnName == Localized(PlasticLocalization.Name.MergeRequestExtendedInfoHeaderTitle) ?
                    GetMergeRequestText(mergeRequestLoader, branchNode.BranchInfo) :
                    GetColumnText(columnName, branchNode, getViewMode());

                // Only the name column carries the branch image; all others are text only.
                if (columnName != Localized(PlasticLocalization.Name.NameColumn))
                    return new PlasticTableCell(text, null, style, color);

                return new PlasticTableCell(
                    text, PlasticImages.GetImage(PlasticImages.Name.Branch), style, color);
            };
        }

        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction(
            Func<FillBranchesView.ViewMode> getViewMode)
        {
            // Joins the texts of the five search columns with spaces; the merge request text is
            // not part of it. In tree mode the name searched is the short name that is shown.
            return node => string.Join(" ", GetSearchColumns().Select(c =>
                GetColumnText(c, (BranchTreeNode)node, getViewMode())));
        }

        /// <summary>
        /// Sorting always uses list mode, so names sort by their full path even in tree mode. The
        /// creation date sorts by its UTC timestamp instead of its display text, so dates order in
        /// time rather than alphabetically.
        /// </summary>
        internal static Dictionary<string, IComparer<IPlasticTreeNode>> BuildColumnComparers()
        {
            Dictionary<string, IComparer<IPlasticTreeNode>> result =
                new Dictionary<string, IComparer<IPlasticTreeNode>>();

            foreach (string column in GetSearchColumns())
            {
                // Each lambda captures its own copy of the column name.
                string columnName = column;

                result[columnName] = BuildPlasticTableComparer<IPlasticTreeNode>.Build(
                    PlasticTableColumn.Type.String,
                    node => columnName == Localized(PlasticLocalization.Name.CreationDateColumn) ?
                        (object)GetBranch(node).UtcTimeStamp :
                        GetColumnText(columnName, (BranchTreeNode)node, FillBranchesView.ViewMode.List));
            }

            return result;
        }

        // In tree mode a branch opens again as the user left it.
        internal static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandFunction(
            ExpandedNodesCache expandedNodesCache)
        {
            // Expansion comes only from the cache, looked up by node.
            return (tree, node) => expandedNodesCache.IsExpanded(node);
        }

        /// <summary>
        /// Only the rows on screen are redrawn: the working branch in bold, the others normal.
        /// </summary>
        internal static void UpdateFontWeightsForRealizedElements(
            TreeDataGrid tree, int columnIndex, BranchInfo workingBranch)
        {
            // Runs only on cells already realized; rows drawn later get their weight from the
            // render function, which reads the same working branch.
            ForEachRealizedCell(tree, columnIndex, (cell, branch) =>
            {
                TextBlock text = cell.FindDescendantOfType<TextBlock>();
                if (text == null)
                    return;

                // Compared by GUID; with no working branch every row is normal weight.
                text.FontWeight = workingBranch != null && branch.GUID == workingBranch.GUID ?
                    FontWeight.SemiBold : FontWeight.Normal;
            });
        }

        /// <summary>
        /// Once the merge requests are loaded, the rows on screen show them and get the hover
        /// popup of their merge requests.
        /// </summary>
        internal static void UpdateMergeRequestCellsForRealizedElements(
            TreeDataGrid tree, AsyncMergeRequestLoader mergeRequestLoader, Action<Control> attachHover)
        {
            // The column is found by position, so this relies on BuildColumns having put the merge
            // requests column right after the name one.
            ForEachRealizedCell(tree, MERGE_REQUEST_COLUMN_INDEX, (cell, branch) =>
            {
                TextBlock text = cell.FindDescendantOfType<TextBlock>();
                if (text != null)
                    text.Text = GetMergeRequestText(mergeRequestLoader, branch);

                // The hover callback is optional; with null only the text is refreshed.
                if (attachHover != null)
                    attachHover(cell);
            });
        }

        static void ForEachRealizedCell(
            TreeDataGrid tree, int columnIndex, Action<Control, BranchInfo> action)
        {
            // With no rows presenter there are no realized rows to update.
            if (tree.RowsPresenter == null)
                return;

            foreach (Control rowControl in tree.RowsPresenter.GetRealizedElements())
            {
                TreeDataGridRow row = rowControl as TreeDataGridRow;
                if (row == null)
                    continue;

                // Rows whose node is not a branch, or whose cell is missing, are skipped.
                BranchTreeNode node = DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                    tree, row.RowIndex) as BranchTreeNode;
                Control cell = tree.TryGetCell(columnIndex, row.RowIndex);

                if (node != null && cell != null)
                    action(cell, node.BranchInfo);
            }
        }

        internal static string GetColumnText(
            string columnName, BranchTreeNode node, FillBranchesView.ViewMode viewMode)
        {
            BranchInfo branch = node.BranchInfo;

            if (columnName == Localized(PlasticLocalization.Name.NameColumn))
                return viewMode == FillBranchesView.ViewMode.Tree && node.Parent != null ?
                    branch.Name.Substring(branch.Name.LastIndexOf('/') + 1) : branch.Name;

            if (columnName == Localized(PlasticLocalization.Name.RepositoryColumn))
                return node.RepositorySpec == null ? string.Empty : node.RepositorySpec.ToDisplayString();

            if (columnName == Localized(PlasticLocalization.Name.OwnerColumn))
                return node.RepositorySpec == null ? string.Empty :
                    RepObjectPropertiesView.GetOwner(node.RepositorySpec.Server, branch);

            if (columnName == Localized(PlasticLocalization.Name.CreationDateColumn))
                return RepObjectPropertiesView.GetCreationDateString(branch);

            if (columnName == Localized(PlasticLocalization.Name.CommentColumn))
                return RepObjectPropertiesView.GetComment(branch);

            // Any header not listed here, such as the merge requests one, gives an empty text.
            return string.Empty;
        }

        static string GetMergeRequestText(AsyncMergeRequestLoader loader, BranchInfo branch)
        {
            if (loader == null)
                return string.Empty;

            // Asked on every call; until the loader has results the list is empty and the cell
            // stays blank, to be filled later by UpdateMergeRequestCellsForRealizedElements.
            loader.RequestMergeRequestsForBranch(branch.Id);

            List<MergeRequestData> mergeRequests = loader.GetMergeRequests(branch.Id);

            if (mergeRequests.Count == 0)
                return string.Empty;

            int additional = loader.GetAdditionalMergeRequestsCount(branch.Id);

            // Example: a first merge request titled "Fix build" with two more gives "Fix build
            // +2"; with none more, just the title.
            return additional == 0 ? mergeRequests[0].Info.Title :
                string.Format("{0} +{1}", mergeRequests[0].Info.Title, additional);
        }

        /// <summary>
        /// The five text columns; merge requests are left out, so they are neither searched nor
        /// sorted.
        /// </summary>
        static List<string> GetSearchColumns()
        {
            return new List<string>
            {
                Localized(PlasticLocalization.Name.NameColumn),
                Localized(PlasticLocalization.Name.RepositoryColumn),
                Localized(PlasticLocalization.Name.OwnerColumn),
                Localized(PlasticLocalization.Name.CreationDateColumn),
                Localized(PlasticLocalization.Name.CommentColumn)
            };
        }

        static BranchInfo GetBranch(IPlasticTreeNode node)
        {
            return ((BranchTreeNode)node).BranchInfo;
        }

        static PlasticTableColumn BuildColumn(PlasticLocalization.Name name, double width)
        {
            return new PlasticTableColumn(
                Localized(name), width, new[] { PlasticTableColumn.Render.Normal });
        }

        /// <summary>
        /// The localized text is both the column header and the key that every lookup in this class
        /// compares with.
        /// </summary>
        static string Localized(PlasticLocalization.Name name)
        {
            return PlasticLocalization.GetString(name);
        }

        // The merge requests column comes right after the name one.
        const int MERGE_REQUEST_COLUMN_INDEX = 1;
        /// <summary>
        /// Name is wider than the other fixed columns; the comment column takes the remaining
        /// space.
        /// </summary>
        const double NAME_WIDTH = 250;
        const double COLUMN_WIDTH = 150;
    }
}
