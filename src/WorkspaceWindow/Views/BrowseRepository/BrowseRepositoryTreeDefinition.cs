/*
 * Supplies the column layout, per-column sorters, cell renderer, search key and expansion rule for
 * a tree grid that lists repository items. Each column is identified by the localized text
 * returned for its PlasticLocalization name: that text is the column title, the key of the
 * comparer dictionary, and the value the render function tests to choose icon, style and
 * alignment. Every node or tree handed to these functions is cast to BrowseRepositoryTreeNode or
 * BrowseRepositoryTree, so any other implementation throws InvalidCastException. Node identity is
 * the node's RelativePath, shared by AreEqual, EqualityComparer and the expansion function.
 */
using System;
using System.Collections.Generic;

using Avalonia.Media;

using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using PlasticGui;
using PlasticGui.WorkspaceWindow.BrowseRepository;
using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository
{
    internal static class BrowseRepositoryTreeDefinition
    {
        /// <summary>
        /// Eight columns in a fixed order: Name, Size, Type, Branch, Changeset, Owner, Creation
        /// date, Repository. Only Name uses the BeforeNameColumn render; the rest are body columns.
        /// BRANCH_COLUMN_INDEX depends on this order.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
                    NAME_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.BeforeNameColumn }),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn),
                    SIZE_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.BodyColumn }),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.TypeColumn),
                    TYPE_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.BodyColumn }),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn),
                    BRANCH_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.BodyColumn }),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn),
                    CHANGESET_NUMBER_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.BodyColumn }),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.OwnerColumn),
                    OWNER_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.BodyColumn }),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn),
                    CREATION_DATE_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.BodyColumn }),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                    REPOSITORY_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.BodyColumn }),
            };
        }

        /// <summary>
        /// Compact layout with only the Name column, using the same width and render mode as the
        /// first column of BuildColumns.
        /// </summary>
        internal static PlasticTableColumn[] BuildSinglePathColumn()
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
                    NAME_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.BeforeNameColumn })
            };
        }

        /// <summary>
        /// Each comparer receives the same header text it is keyed by, so it knows which column to
        /// sort on. The collection initializer calls Add, so two columns that localize to identical
        /// text would make this throw ArgumentException.
        /// </summary>
        internal static Dictionary<string, IComparer<BrowseRepositoryTreeNode>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<BrowseRepositoryTreeNode>>
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
                    new BrowseRepositoryTreeNodeComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn),
                    new BrowseRepositoryTreeNodeComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.TypeColumn),
                    new BrowseRepositoryTreeNodeComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.TypeColumn))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn),
                    new BrowseRepositoryTreeNodeComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn),
                    new BrowseRepositoryTreeNodeComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.OwnerColumn),
                    new BrowseRepositoryTreeNodeComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.OwnerColumn))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn),
                    new BrowseRepositoryTreeNodeComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                    new BrowseRepositoryTreeNodeComparer(
                        PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn))
                },
            };
        }

        internal static Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction()
        {
            // Text for every column comes from BrowseRepositoryInfoView.GetColumnText using the
            // node's Node, its RepSpec and the header text, so columnName must be the localized
            // header and not an index.
            return (columnName, node) =>
            {
                // The Name cell is the only one with an icon and the Large style.
                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
                {
                    return new PlasticTableCell(
                        BrowseRepositoryInfoView.GetColumnText(((BrowseRepositoryTreeNode)node).Node, ((BrowseRepositoryTreeNode)node).RepSpec, columnName),
                        GetNodeIcon(((BrowseRepositoryTreeNode)node).Node), PlasticTableCell.StyleType.Large);
                }

                // Other cells use the Normal style. Only Size is right-aligned: a cell for the
                // Size header gets Alignment.Right, while Owner, Branch and the rest get
                // Alignment.Left.
                return (new PlasticTableCell(
                    BrowseRepositoryInfoView.GetColumnText(((BrowseRepositoryTreeNode)node).Node, ((BrowseRepositoryTreeNode)node).RepSpec, columnName),
                    PlasticTableCell.StyleType.Normal,
                    columnName == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn) ?
                        PlasticTableCell.Alignment.Right : PlasticTableCell.Alignment.Left));
            };
        }

        /// <summary>
        /// Search matches the Name column text only, so typing a branch or owner finds nothing
        /// unless it also appears in the name.
        /// </summary>
        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction()
        {
            return (node) => BrowseRepositoryInfoView.GetColumnText(
                ((BrowseRepositoryTreeNode)node).Node,
                ((BrowseRepositoryTreeNode)node).RepSpec,
                PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn));
        }

        /// <summary>
        /// The returned lambda keeps the cache object, not a copy of its paths, so each call reads
        /// whatever paths the cache holds at that moment.
        /// </summary>
        internal static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandRootFunction(ExpandedPathsCache expandedPathsCache)
        {
            return (tree, node) =>
            {
                // The root always starts expanded. It is matched by path through AreEqual, so a
                // rebuilt root node with the same RelativePath still counts.
                if (AreEqual(((BrowseRepositoryTree)tree).GetRootNode(), node))
                    return true;

                // Linear scan: a node is expanded when its RelativePath equals any cached path, so
                // the cost grows with the number of cached paths for every node checked.
                foreach (string path in expandedPathsCache.GetExpandedPaths())
                {
                    if (((BrowseRepositoryTreeNode)node).RelativePath.Equals(path))
                        return true;
                }

                return false;
            };
        }

        /// <summary>
        /// Two nulls are equal and one null is not; otherwise nodes match on RelativePath alone,
        /// whatever their other data.
        /// </summary>
        internal static bool AreEqual(IPlasticTreeNode x, IPlasticTreeNode y)
        {
            if (x == null || y == null)
                return x == y;

            return ((BrowseRepositoryTreeNode)x).RelativePath.Equals(((BrowseRepositoryTreeNode)y).RelativePath);
        }

        /// <summary>
        /// Directories all share one icon; files get an icon looked up from the node's Name.
        /// </summary>
        static IImage GetNodeIcon(TreeNode node)
        {
            if (BrowseRepositoryInfoView.IsDirectory(node))
                return (PlasticImages.GetBrowseRepositoryDirectoryIcon());

            return (PlasticImages.GetBrowseRepositoryFileIcon((node).Name));
        }

        internal const string NAME = "BrowseRepositoryTree";
        internal const string SINGLE_COLUMN_NAME = "BrowseRepositoryTreeSingleColumn";

        /// <summary>
        /// Zero-based position of Branch in BuildColumns (Name 0, Size 1, Type 2, Branch 3);
        /// reordering those columns requires changing this value.
        /// </summary>
        internal const int BRANCH_COLUMN_INDEX = 3;

        /// <summary>
        /// Initial widths passed to PlasticTableColumn; the single-column layout reuses
        /// NAME_COLUMN_WIDTH.
        /// </summary>
        const int NAME_COLUMN_WIDTH = 300;
        const int SIZE_COLUMN_WIDTH = 80;
        const int TYPE_COLUMN_WIDTH = 80;
        const int CHANGESET_NUMBER_COLUMN_WIDTH = 90;
        const int OWNER_COLUMN_WIDTH = 200;
        const int CREATION_DATE_COLUMN_WIDTH = 170;
        const int BRANCH_COLUMN_WIDTH = 150;
        const int REPOSITORY_COLUMN_WIDTH = 200;

        /// <summary>
        /// Same equality rule as AreEqual, with the hash taken from RelativePath so that equal
        /// nodes hash alike in sets and dictionaries.
        /// </summary>
        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            public bool Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                if (x == null || y == null)
                    return x == y;

                return ((BrowseRepositoryTreeNode)x).RelativePath.Equals(((BrowseRepositoryTreeNode)y).RelativePath);
            }

            /// <summary>
            /// Unlike Equals, this does not accept null: a null obj casts to null and reading
            /// RelativePath throws NullReferenceException.
            /// </summary>
            public int GetHashCode(IPlasticTreeNode obj)
            {
                return ((BrowseRepositoryTreeNode)obj).RelativePath.GetHashCode();
            }
        }
    }
}
