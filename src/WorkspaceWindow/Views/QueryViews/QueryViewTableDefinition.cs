/*
 * Builds what a table of query results needs from a view type and a source of the repository spec:
 * column headers and widths, a cell renderer, per-column comparers, a search-value function and a
 * text filter. Each of them reaches the object through GetRepObject and the repository through
 * GetRepSpec, and reads values through GetColumnText. Text that is shown, searched, filtered and
 * sorted is therefore the same, apart from the sort keys for dates and changeset ids. Columns are
 * identified by their localized header text throughout. UpdateFontWeightsForRealizedElements
 * separately bolds the working changeset's row in the visible part of a grid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.QueryViews;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews
{
    /// <summary>
    /// Columns, cells, search values, sorting and text filtering shared by the tables of the query
    /// views. A row is a repository object, or an ExtendedRepObjectInfo that carries its own
    /// repository when the query spans several.
    /// </summary>
    internal static class QueryViewTableDefinition
    {
        /// <summary>
        /// The fill classes hand the table their repository through this; views hand it through
        /// the GUI library's own IGetRepositorySpec, which this one answers as well.
        /// </summary>
        internal interface IGetRepositorySpec : PlasticGui.IGetRepositorySpec
        {
            new RepositorySpec Get();

            /// <summary>
            /// Default body forwarding the library's Get to the new one, so each implementer writes
            /// a single Get.
            /// </summary>
            RepositorySpec PlasticGui.IGetRepositorySpec.Get()
            {
                return Get();
            }
        }

        /// <summary>
        /// Same forwarding as IGetRepositorySpec, for the working object of a view.
        /// </summary>
        internal interface IGetWorkingObject : PlasticGui.WorkspaceWindow.QueryViews.IGetWorkingObject
        {
            new object Get();

            object PlasticGui.WorkspaceWindow.QueryViews.IGetWorkingObject.Get()
            {
                return Get();
            }
        }

        internal static PlasticTableColumn[] BuildColumns(ViewType viewType)
        {
            List<string> names = GetColumnNames(viewType);

            PlasticTableColumn[] result = new PlasticTableColumn[names.Count];

            for (int i = 0; i < names.Count; i++)
            {
                // The comment column is marked Autoexpanded with width 0; every other column is
                // Normal at COLUMN_WIDTH.
                result[i] = new PlasticTableColumn(
                    names[i],
                    names[i] == Localized(PlasticLocalization.Name.CommentColumn) ? 0 : COLUMN_WIDTH,
                    names[i] == Localized(PlasticLocalization.Name.CommentColumn) ?
                        new[] { PlasticTableColumn.Render.Autoexpanded } :
                        new[] { PlasticTableColumn.Render.Normal });
            }

            return result;
        }

        internal static Func<string, object, PlasticTableCell> BuildCellRenderFunction(
            PlasticGui.IGetRepositorySpec getRepositorySpec,
            PlasticImages.Name icon,
            string iconColumnName,
            Func<string, object, PlasticTableCell.ColorType> getTextColor = null,
            Func<string, object, IImage> getIcon = null)
        {
            return (columnName, row) =>
            {
                // The spec is resolved per row, so rows of several repositories show their own
                // owner and repository.
                string text = GetColumnText(columnName, row, GetRepSpec(row, getRepositorySpec));

                PlasticTableCell.ColorType color = getTextColor == null ?
                    PlasticTableCell.ColorType.Default : getTextColor(columnName, row);

                // Only the icon column gets an image; getIcon may return null for a row, which
                // falls back to the fixed icon.
                if (columnName != iconColumnName)
                    return new PlasticTableCell(text, null, PlasticTableCell.StyleType.Default, color);

                IImage image = getIcon == null ? null : getIcon(columnName, row);

                return new PlasticTableCell(
                    text,
                    image ?? PlasticImages.GetImage(icon),
                    PlasticTableCell.StyleType.Default,
                    color);
            };
        }

        internal static Func<object, string> BuildSearchValueFunction(
            PlasticGui.IGetRepositorySpec getRepositorySpec, string columnName)
        {
            // Search uses the displayed text of one column, so only the first line of a comment is
            // searched.
            return row => GetColumnText(columnName, row, GetRepSpec(row, getRepositorySpec));
        }

        internal static Dictionary<string, IComparer<object>> BuildColumnComparers(
            ViewType viewType, PlasticGui.IGetRepositorySpec getRepositorySpec)
        {
            Dictionary<string, IComparer<object>> result = new Dictionary<string, IComparer<object>>();

            foreach (string columnName in GetColumnNames(viewType))
            {
                // Each comparer lambda captures its own column name.
                string column = columnName;

                // Every comparer is of String type but keyed by GetSortValue, which for dates and
                // changeset names returns a timestamp or a number rather than text.
                result[column] = BuildPlasticTableComparer<object>.Build(
                    PlasticTableColumn.Type.String,
                    row => GetSortValue(column, row, GetRepSpec(row, getRepositorySpec)));
            }

            return result;
        }

        /// <summary>
        /// Plain text matches a row when any column holds it; "column:text" parts must each match
        /// their column.
        /// </summary>
        internal static Func<string, IList<object>, IList<object>> BuildFilterFunction(
            PlasticGui.IGetRepositorySpec getRepositorySpec)
        {
            return (filterText, rows) =>
            {
                // The filter text is parsed once per call, then tested against every row.
                Filter filter = new Filter(filterText);

                return rows.Where(row => IsMatch(
                    filter, row, GetRepSpec(row, getRepositorySpec))).ToList();
            };
        }

        /// <summary>
        /// The row of the working changeset is written in bold; only the rows on screen are
        /// redrawn, the others get their weight when they are realized.
        /// </summary>
        internal static void UpdateFontWeightsForRealizedElements(
            TreeDataGrid tree, int columnIndex, ChangesetInfo workingChangeset)
        {
            // Before the grid has a rows presenter there are no realized rows to update.
            if (tree.RowsPresenter == null)
                return;

            foreach (Control rowControl in tree.RowsPresenter.GetRealizedElements())
            {
                TreeDataGridRow row = rowControl as TreeDataGridRow;
                if (row == null)
                    continue;

                Control cell = tree.TryGetCell(columnIndex, row.RowIndex);
                TextBlock text = cell == null ? null : cell.FindDescendantOfType<TextBlock>();
                if (text == null)
                    continue;

                // Rows that are not changesets get null here and are set to normal weight.
                ChangesetInfo changeset = GetRepObject(
                    DataGridOperations.GetNodeAtRow<object>(tree, row.RowIndex)) as ChangesetInfo;

                text.FontWeight = IsWorkingChangeset(changeset, workingChangeset) ?
                    FontWeight.Bold : FontWeight.Normal;
            }
        }

        static bool IsWorkingChangeset(ChangesetInfo changeset, ChangesetInfo workingChangeset)
        {
            // The repository id is compared too, so a changeset with the same id in another
            // repository is not bolded; with no working changeset every row is normal.
            return changeset != null && workingChangeset != null &&
                changeset.ChangesetId == workingChangeset.ChangesetId &&
                changeset.RepId == workingChangeset.RepId;
        }

        internal static string GetColumnText(string columnName, object row, RepositorySpec repSpec)
        {
            // Rows that are neither repository objects nor extended rows give empty text in every
            // column.
            RepObjectInfo repObject = GetRepObject(row);

            if (repObject == null)
                return string.Empty;

            // Checks run in order; the name, label, attribute and title-name headers all give the
            // object's name.
            if (IsNameColumn(columnName))
                return RepObjectPropertiesView.GetName(repObject);

            if (columnName == Localized(PlasticLocalization.Name.CommentColumn))
                return GetFirstLine(RepObjectPropertiesView.GetComment(repObject));

            if (columnName == Localized(PlasticLocalization.Name.CreationDateColumn))
                return RepObjectPropertiesView.GetCreationDateString(repObject);

            // Owner and repository need a spec; without one, meaning no single repository and no
            // extended row, they are empty.
            if (columnName == Localized(PlasticLocalization.Name.OwnerColumn))
                return repSpec == null ? string.Empty :
                    RepObjectPropertiesView.GetOwner(repSpec.Server, repObject);

            if (columnName == Localized(PlasticLocalization.Name.BranchColumn))
                return GetBranchName(repObject);

            // Only labels fill this column: a label on changeset 42 gives "42" in invariant
            // culture, and other objects give empty text.
            if (columnName == Localized(PlasticLocalization.Name.ChangesetColumn))
                return repObject is MarkerInfo ?
                    ((MarkerInfo)repObject).Changeset.ToString(CultureInfo.InvariantCulture) :
                    string.Empty;

            if (columnName == Localized(PlasticLocalization.Name.RepositoryColumn))
                return repSpec == null ? string.Empty : repSpec.ToDisplayString();

            return string.Empty;
        }

        static object GetSortValue(string columnName, object row, RepositorySpec repSpec)
        {
            RepObjectInfo repObject = GetRepObject(row);

            // Dates sort by UTC timestamp rather than the displayed string, and changeset names by
            // numeric id, so changeset 10 sorts after 9, where text order would put "10" first.
            if (repObject != null && columnName == Localized(PlasticLocalization.Name.CreationDateColumn))
                return repObject.UtcTimeStamp;

            if (repObject is ChangesetInfo && IsNameColumn(columnName))
                return ((ChangesetInfo)repObject).ChangesetId;

            return GetColumnText(columnName, row, repSpec);
        }

        static bool IsMatch(Filter filter, object row, RepositorySpec repSpec)
        {
            if (filter.IsEmpty)
                return true;

            // Tests every header any view uses, not only the current view's columns.
            List<string> columns = GetAllColumnNames();

            if (filter.IsNonParameterizedFilter)
                return columns.Any(c => filter.MatchFull(GetColumnText(c, row, repSpec)));

            // Every column must pass MatchParameter given its own header, so the Filter decides
            // per column whether a "column:text" part applies.
            return columns.All(c => filter.MatchParameter(GetColumnText(c, row, repSpec), c));
        }

        static List<string> GetColumnNames(ViewType viewType)
        {
            List<string> result = new List<string>();

            // Example: LabelsView gives Label, Changeset, Comment, Creation date, Owner, Branch,
            // Repository; AttributesView gives Attribute, Comment, Creation date, Owner,
            // Repository.
            switch (viewType)
            {
                case ViewType.LabelsView:
                    result.Add(Localized(PlasticLocalization.Name.ColumnLabel));
                    result.Add(Localized(PlasticLocalization.Name.ChangesetColumn));
                    break;
                case ViewType.LabelView:
                    result.Add(Localized(PlasticLocalization.Name.NameColumn));
                    result.Add(Localized(PlasticLocalization.Name.ChangesetColumn));
                    break;
                case ViewType.AttributesView:
                    result.Add(Localized(PlasticLocalization.Name.AttributeLabel));
                    break;
                default:
                    result.Add(Localized(PlasticLocalization.Name.NameColumn));
                    break;
            }

            result.Add(Localized(PlasticLocalization.Name.CommentColumn));
            result.Add(Localized(PlasticLocalization.Name.CreationDateColumn));
            result.Add(Localized(PlasticLocalization.Name.OwnerColumn));

            if (viewType == ViewType.ChangesetView || viewType == ViewType.ChangesetsView ||
                viewType == ViewType.LabelView || viewType == ViewType.LabelsView)
                result.Add(Localized(PlasticLocalization.Name.BranchColumn));

            result.Add(Localized(PlasticLocalization.Name.RepositoryColumn));
            return result;
        }

        static List<string> GetAllColumnNames()
        {
            // LabelView's list already has Name, Changeset and Branch, so adding Label and
            // Attribute covers the headers of every view.
            List<string> result = GetColumnNames(ViewType.LabelView);
            result.Add(Localized(PlasticLocalization.Name.ColumnLabel));
            result.Add(Localized(PlasticLocalization.Name.AttributeLabel));
            return result;
        }

        static bool IsNameColumn(string columnName)
        {
            return columnName == Localized(PlasticLocalization.Name.NameColumn)
                || columnName == Localized(PlasticLocalization.Name.ColumnLabel)
                || columnName == Localized(PlasticLocalization.Name.AttributeLabel)
                || columnName == Localized(PlasticLocalization.Name.ColumnTitleName);
        }

        static string GetBranchName(RepObjectInfo repObject)
        {
            // Only changesets and extended labels carry a branch name; other objects give empty
            // text.
            if (repObject is ChangesetInfo)
                return ((ChangesetInfo)repObject).BranchName;

            if (repObject is MarkerExtendedInfo)
                return ((MarkerExtendedInfo)repObject).BranchName;

            return string.Empty;
        }

        static string GetFirstLine(string text)
        {
            // Cuts at the first CR or LF: "Fix build\r\nmore" becomes "Fix build".
            int newLine = text.IndexOfAny(new[] { '\r', '\n' });
            return newLine < 0 ? text : text.Substring(0, newLine);
        }

        internal static RepObjectInfo GetRepObject(object row)
        {
            ViewQueryResult.ExtendedRepObjectInfo extended = row as ViewQueryResult.ExtendedRepObjectInfo;

            // Null for a row of any other type.
            return extended != null ? extended.RepObjectInfo : row as RepObjectInfo;
        }

        internal static RepositorySpec GetRepSpec(object row, PlasticGui.IGetRepositorySpec getRepositorySpec)
        {
            ViewQueryResult.ExtendedRepObjectInfo extended = row as ViewQueryResult.ExtendedRepObjectInfo;

            // An extended row's own spec wins over the view's getter; a null getter gives null.
            if (extended != null)
                return extended.RepSpec;

            return getRepositorySpec == null ? null : getRepositorySpec.Get();
        }

        /// <summary>
        /// Column identity rests on these strings, so headers are compared by their text in the
        /// current UI language.
        /// </summary>
        static string Localized(PlasticLocalization.Name name)
        {
            return PlasticLocalization.GetString(name);
        }

        const double COLUMN_WIDTH = 150;
    }
}
