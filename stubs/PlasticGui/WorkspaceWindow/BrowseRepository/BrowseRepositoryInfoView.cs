// Stands in for the GUI library's texts of the repository browser's columns and their sort order.
using System;
using System.Collections.Generic;
using System.Globalization;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    public static class BrowseRepositoryInfoView
    {
        public static bool IsDirectory(TreeNode node)
        {
            return node.IsDirectory();
        }

        /// <summary>
        /// A text that names no column asks for the branch, with that text standing in while the
        /// branch name is not loaded yet.
        /// </summary>
        public static string GetColumnText(TreeNode node, RepositorySpec repSpec, string columnName)
        {
            RevisionInfo revision = node.RevInfo;

            if (columnName == Column(PlasticLocalization.Name.NameColumn))
                return node.Name.Length == 0 ? "/" : node.Name;

            if (columnName == Column(PlasticLocalization.Name.SizeColumn))
                return node.IsDirectory() ? string.Empty : ExpandedTreeNode.GetSizeText(revision.Size);

            if (columnName == Column(PlasticLocalization.Name.TypeColumn))
                return GetTypeText(revision.Type);

            if (columnName == Column(PlasticLocalization.Name.ChangesetColumn))
                return revision.ChangesetId.ToString(CultureInfo.InvariantCulture);

            if (columnName == Column(PlasticLocalization.Name.OwnerColumn))
                return revision.Owner == null ? string.Empty : revision.Owner.Data;

            if (columnName == Column(PlasticLocalization.Name.CreationDateColumn))
                return revision.LocalTimeStamp.ToString("g", CultureInfo.CurrentCulture);

            if (columnName == Column(PlasticLocalization.Name.RepositoryColumn))
                return repSpec.Name;

            string branchName;
            if (BranchInfoCache.TryGetBranchName(repSpec, revision.BranchId, out branchName))
                return branchName;

            return columnName == Column(PlasticLocalization.Name.BranchColumn) ?
                Column(PlasticLocalization.Name.GettingBranch) : columnName;
        }

        static string GetTypeText(EnumRevisionType type)
        {
            switch (type)
            {
                case EnumRevisionType.enDirectory:
                    return Column(PlasticLocalization.Name.ItemTypeDirectory);
                case EnumRevisionType.enBinaryFile:
                    return Column(PlasticLocalization.Name.ItemTypeBinary);
                default:
                    return Column(PlasticLocalization.Name.ItemTypeText);
            }
        }

        static string Column(PlasticLocalization.Name name)
        {
            return PlasticLocalization.GetString(name);
        }
    }

    /// <summary>
    /// Directories go before files; then the column's value, numbers and dates by their value.
    /// </summary>
    public class BrowseRepositoryTreeNodeComparer : IComparer<BrowseRepositoryTreeNode>
    {
        public BrowseRepositoryTreeNodeComparer(string columnName)
        {
            mColumnName = columnName;
        }

        public int Compare(BrowseRepositoryTreeNode x, BrowseRepositoryTreeNode y)
        {
            if (x.Node.IsDirectory() != y.Node.IsDirectory())
                return x.Node.IsDirectory() ? -1 : 1;

            RevisionInfo left = x.Node.RevInfo;
            RevisionInfo right = y.Node.RevInfo;

            if (mColumnName == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn))
                return left.Size.CompareTo(right.Size);

            if (mColumnName == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
                return left.ChangesetId.CompareTo(right.ChangesetId);

            if (mColumnName == PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn))
                return left.UtcTimeStamp.CompareTo(right.UtcTimeStamp);

            return string.Compare(
                BrowseRepositoryInfoView.GetColumnText(x.Node, x.RepSpec, mColumnName),
                BrowseRepositoryInfoView.GetColumnText(y.Node, y.RepSpec, mColumnName),
                StringComparison.CurrentCultureIgnoreCase);
        }

        readonly string mColumnName;
    }
}
