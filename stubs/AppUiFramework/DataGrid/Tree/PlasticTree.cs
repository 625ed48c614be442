// Stands in for the UI framework's tree grid: a TreeDataGrid over a tree model, with the cells drawn
// by the caller's function, a text filter that keeps matching nodes and their parents, the caller's
// choice of which nodes start expanded (all, when it has none), and the selection kept across fills.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;

using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Theme;

using PlasticGui;

namespace AppUiFramework.DataGrid.Tree
{
    public class PlasticTree<T> : IFilterableTable, IDisposable
    {
        public TreeDataGrid Tree { get { return mTree; } }
        public HierarchicalTreeDataGridSource<IPlasticTreeNode> Source { get { return mSource; } }
        public bool IsUpdatingOrCollapsing { get { return mbIsUpdating; } }

        /// <summary>
        /// For trees whose column comparers are written for their own node type.
        /// </summary>
        public PlasticTree(
            PlasticTableColumn[] columns,
            Func<string, IPlasticTreeNode, PlasticTableCell> cellRenderFunction,
            Func<IPlasticTreeNode, string> searchValueFunction,
            Func<IPlasticTree, IPlasticTreeNode, bool> expandFunction,
            Func<IPlasticTreeNode, bool> defaultSelectionFunction,
            Func<IPlasticTreeNode, bool> secondarySelectionFunction,
            IEqualityComparer<IPlasticTreeNode> equalityComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            SelectionType selectionType,
            string emptyMessage,
            bool isVirtualized,
            string treeName,
            Thickness borderThickness,
            Action<IEnumerable<IPlasticTreeNode>> updateContent = null,
            Action afterFillAction = null)
            : this(columns, cellRenderFunction, searchValueFunction, expandFunction,
                   defaultSelectionFunction, secondarySelectionFunction, equalityComparer,
                   ToNodeComparers(columnComparers), selectionType, emptyMessage, isVirtualized,
                   treeName, borderThickness, updateContent, afterFillAction)
        {
        }

        static Dictionary<string, IComparer<IPlasticTreeNode>> ToNodeComparers(
            Dictionary<string, IComparer<T>> columnComparers)
        {
            if (columnComparers == null)
                return null;

            Dictionary<string, IComparer<IPlasticTreeNode>> result =
                new Dictionary<string, IComparer<IPlasticTreeNode>>();

            foreach (KeyValuePair<string, IComparer<T>> pair in columnComparers)
            {
                IComparer<T> comparer = pair.Value;
                // Rows of other kinds (categories) keep their order.
                result[pair.Key] = Comparer<IPlasticTreeNode>.Create(
                    (x, y) => x is T && y is T ? comparer.Compare((T)(object)x, (T)(object)y) : 0);
            }

            return result;
        }

        public PlasticTree(
            PlasticTableColumn[] columns,
            Func<string, IPlasticTreeNode, PlasticTableCell> cellRenderFunction,
            Func<IPlasticTreeNode, string> searchValueFunction,
            Func<IPlasticTree, IPlasticTreeNode, bool> expandFunction,
            Func<IPlasticTreeNode, bool> defaultSelectionFunction,
            Func<IPlasticTreeNode, bool> secondarySelectionFunction,
            IEqualityComparer<IPlasticTreeNode> equalityComparer,
            Dictionary<string, IComparer<IPlasticTreeNode>> columnComparers,
            SelectionType selectionType,
            string emptyMessage,
            bool isVirtualized,
            string treeName,
            Thickness borderThickness,
            Action<IEnumerable<IPlasticTreeNode>> updateContent = null,
            Action afterFillAction = null)
        {
            mAfterFillAction = afterFillAction;
            mCellRenderFunction = cellRenderFunction;
            mSearchValueFunction = searchValueFunction;
            mExpandFunction = expandFunction;
            mEqualityComparer = equalityComparer ?? EqualityComparer<IPlasticTreeNode>.Default;
            mColumnComparers = columnComparers ?? new Dictionary<string, IComparer<IPlasticTreeNode>>();
            mUpdateContent = updateContent;

            mSource = new HierarchicalTreeDataGridSource<IPlasticTreeNode>(mRoots);

            for (int i = 0; i < columns.Length; i++)
            {
                IColumn<IPlasticTreeNode> column = BuildColumn(columns[i]);

                mSource.Columns.Add(i > 0 ? column :
                    new HierarchicalExpanderColumn<IPlasticTreeNode>(column, GetVisibleChildren));
            }

            mSource.RowSelection.SingleSelect = selectionType == SelectionType.Single;

            mTree = new TreeDataGrid();
            mTree.Name = treeName;
            mTree.Source = mSource;
            mTree.BorderThickness = borderThickness;
            mTree.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.Border);
        }

        /// <summary>
        /// Shows the model's nodes that pass the filter (with the parents of those that do), expands
        /// the ones the tree's expand function asks for, and selects the given nodes.
        /// </summary>
        public void FillItemsAndSelectRows(
            IPlasticTree model, List<IPlasticTreeNode> nodesToSelect, Filter filter)
        {
            mModel = model;
            Fill(nodesToSelect, filter);
        }

        public void FillItems(IPlasticTree model, Filter filter)
        {
            FillItemsAndSelectRows(model, null, filter);
        }

        public void ApplyFilter(Filter filter)
        {
            Fill(GetAllSelection(), filter);
        }

        public List<IPlasticTreeNode> GetAllSelection()
        {
            return mSource.RowSelection.SelectedItems.Where(n => n != null).ToList();
        }

        /// <summary>
        /// The selected rows that are entries of the tree's kind (categories left out).
        /// </summary>
        public List<T> GetSelectedNodes()
        {
            return GetAllSelection().OfType<T>().ToList();
        }

        // The selected row when it is an entry of the tree's kind.
        public T GetSelectedNode()
        {
            IPlasticTreeNode selected = mSource.RowSelection.SelectedItem;
            return selected is T ? (T)selected : default(T);
        }

        public int GetSelectedRowsCount()
        {
            return GetAllSelection().Count;
        }

        public bool HasSelectedRows()
        {
            return GetSelectedRowsCount() > 0;
        }

        public void ExpandAll()
        {
            foreach (KeyValuePair<IPlasticTreeNode, IndexPath> path in GetPaths())
            {
                if (mVisibleChildren[path.Key].Count > 0)
                    mSource.Expand(path.Value);
            }
        }

        public void CollapseAll()
        {
            foreach (KeyValuePair<IPlasticTreeNode, IndexPath> path in GetPaths().Reverse())
                mSource.Collapse(path.Value);
        }

        public void ExpandOrCollapseRecursive(HierarchicalRow<IPlasticTreeNode> row)
        {
            bool bExpand = row.IsExpanded;

            foreach (KeyValuePair<IPlasticTreeNode, IndexPath> path in GetPaths())
            {
                if (!IsDescendant(path.Value, row.ModelIndexPath) || mVisibleChildren[path.Key].Count == 0)
                    continue;

                if (bExpand)
                    mSource.Expand(path.Value);
                else
                    mSource.Collapse(path.Value);
            }
        }

        public void Dispose()
        {
            mSource.Dispose();
        }

        void Fill(List<IPlasticTreeNode> nodesToSelect, Filter filter)
        {
            mbIsUpdating = true;
            try
            {
                mFilter = filter;
                mVisibleChildren.Clear();

                mSource.RowSelection.Clear();
                mRoots.Clear();

                if (mModel != null)
                {
                    foreach (IPlasticTreeNode node in mModel.GetNodes())
                    {
                        if (IsVisible(node, filter))
                            mRoots.Add(node);
                    }
                }

                Dictionary<IPlasticTreeNode, IndexPath> paths = GetPaths();

                foreach (KeyValuePair<IPlasticTreeNode, IndexPath> path in paths)
                {
                    bool bExpand = filter != null && !filter.IsEmpty || mExpandFunction == null ||
                        mExpandFunction(mModel, path.Key);

                    if (bExpand && mVisibleChildren[path.Key].Count > 0)
                        mSource.Expand(path.Value);
                }

                Select(paths, nodesToSelect);
            }
            finally
            {
                mbIsUpdating = false;
            }

            mUpdateContent?.Invoke(mRoots);
            mAfterFillAction?.Invoke();
        }

        bool IsVisible(IPlasticTreeNode node, Filter filter)
        {
            List<IPlasticTreeNode> visibleChildren = new List<IPlasticTreeNode>();

            foreach (IPlasticTreeNode child in node.GetChildren() ?? new List<IPlasticTreeNode>())
            {
                if (IsVisible(child, filter))
                    visibleChildren.Add(child);
            }

            mVisibleChildren[node] = visibleChildren;

            if (filter == null || filter.IsEmpty || visibleChildren.Count > 0)
                return true;

            return filter.MatchFull(mSearchValueFunction == null ? null : mSearchValueFunction(node));
        }

        // Unfiltered, a row that opens shows what its node holds now, so the items a model lists
        // again for a node (as the explorer does when a folder opens) are shown.
        IEnumerable<IPlasticTreeNode> GetVisibleChildren(IPlasticTreeNode node)
        {
            List<IPlasticTreeNode> result;
            if (!mVisibleChildren.TryGetValue(node, out result))
                return new List<IPlasticTreeNode>();

            if ((mFilter == null || mFilter.IsEmpty) && !result.Select(c => c.GetKey()).SequenceEqual(
                    (node.GetChildren() ?? new List<IPlasticTreeNode>()).Select(c => c.GetKey())))
                IsVisible(node, mFilter);

            return mVisibleChildren[node];
        }

        void Select(Dictionary<IPlasticTreeNode, IndexPath> paths, List<IPlasticTreeNode> nodesToSelect)
        {
            if (nodesToSelect == null || nodesToSelect.Count == 0)
                return;

            mSource.RowSelection.BeginBatchUpdate();
            foreach (KeyValuePair<IPlasticTreeNode, IndexPath> path in paths)
            {
                if (nodesToSelect.Contains(path.Key, mEqualityComparer))
                    mSource.RowSelection.Select(path.Value);
            }
            mSource.RowSelection.EndBatchUpdate();
        }

        Dictionary<IPlasticTreeNode, IndexPath> GetPaths()
        {
            Dictionary<IPlasticTreeNode, IndexPath> result = new Dictionary<IPlasticTreeNode, IndexPath>();

            for (int i = 0; i < mRoots.Count; i++)
                AddPaths(mRoots[i], new IndexPath(i), result);

            return result;
        }

        void AddPaths(IPlasticTreeNode node, IndexPath path, Dictionary<IPlasticTreeNode, IndexPath> result)
        {
            result[node] = path;

            List<IPlasticTreeNode> children = mVisibleChildren[node];
            for (int i = 0; i < children.Count; i++)
                AddPaths(children[i], path.Append(i), result);
        }

        static bool IsDescendant(IndexPath path, IndexPath ancestor)
        {
            if (path.Count < ancestor.Count)
                return false;

            for (int i = 0; i < ancestor.Count; i++)
            {
                if (path[i] != ancestor[i])
                    return false;
            }

            return true;
        }

        IColumn<IPlasticTreeNode> BuildColumn(PlasticTableColumn column)
        {
            IComparer<IPlasticTreeNode> comparer;
            mColumnComparers.TryGetValue(column.Name, out comparer);

            TemplateColumnOptions<IPlasticTreeNode> options = new TemplateColumnOptions<IPlasticTreeNode>();
            if (comparer != null)
            {
                options.CompareAscending = (x, y) => comparer.Compare(x, y);
                options.CompareDescending = (x, y) => comparer.Compare(y, x);
            }

            GridLength width = column.Has(PlasticTableColumn.Render.Autoexpanded) || column.Width <= 0 ?
                new GridLength(1, GridUnitType.Star) : new GridLength(column.Width, GridUnitType.Pixel);

            return new TemplateColumn<IPlasticTreeNode>(
                column.HeaderContent ?? column.Name,
                new FuncDataTemplate<IPlasticTreeNode>((node, nameScope) => node == null ? null :
                    PlasticTableCellBuilder.Build(mCellRenderFunction(column.Name, node), node)),
                null,
                width,
                options);
        }

        readonly Func<string, IPlasticTreeNode, PlasticTableCell> mCellRenderFunction;
        readonly Func<IPlasticTreeNode, string> mSearchValueFunction;
        readonly Func<IPlasticTree, IPlasticTreeNode, bool> mExpandFunction;
        readonly IEqualityComparer<IPlasticTreeNode> mEqualityComparer;
        readonly Dictionary<string, IComparer<IPlasticTreeNode>> mColumnComparers;
        readonly Action<IEnumerable<IPlasticTreeNode>> mUpdateContent;
        readonly Action mAfterFillAction;

        readonly ObservableCollection<IPlasticTreeNode> mRoots = new ObservableCollection<IPlasticTreeNode>();
        readonly Dictionary<IPlasticTreeNode, List<IPlasticTreeNode>> mVisibleChildren =
            new Dictionary<IPlasticTreeNode, List<IPlasticTreeNode>>(ReferenceEqualityComparer.Instance);
        readonly HierarchicalTreeDataGridSource<IPlasticTreeNode> mSource;
        readonly TreeDataGrid mTree;

        IPlasticTree mModel;
        Filter mFilter;
        bool mbIsUpdating;
    }
}
