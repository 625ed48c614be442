// Stands in for the GUI library's merge entry: one file of a merge, in its category, with its conflict if it has one.
using System.Collections.Generic;

using Codice.Client.BaseCommands.Merge;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeChangeInfo : ICheckablePlasticTreeNode
    {
        public MergeChangesCategory.Type CategoryType { get; private set; }
        public MergeItem Item { get; private set; }
        public FileConflict FileConflict { get; private set; }
        public DirectoryConflict DirectoryConflict { get; private set; }

        /// <summary>
        /// The stand-in server has no Xlinks: always null.
        /// </summary>
        public object Xlink { get { return null; } }

        public MergeChangeInfo(MergeChangesCategory.Type categoryType, MergeItem item)
            : this(categoryType, item, null, null, null)
        {
        }

        /// <summary>
        /// The revision is the contributor's the merge brings (the destination's when the
        /// source deleted the file).
        /// </summary>
        public MergeChangeInfo(
            MergeChangesCategory.Type categoryType,
            MergeItem item,
            MergeChangesCategory category,
            MountPointWithPath mount,
            RevisionInfo revision)
            : this(categoryType, item, category, mount, revision, null, null, null)
        {
        }

        public MergeChangeInfo(
            MergeChangesCategory.Type categoryType,
            MergeItem item,
            MergeChangesCategory category,
            MountPointWithPath mount,
            RevisionInfo revision,
            RevisionInfo baseRevision,
            RevisionInfo srcRevision,
            RevisionInfo dstRevision)
        {
            CategoryType = categoryType;
            Item = item;
            mCategory = category;
            mMount = mount;
            mRevision = revision;

            if (categoryType == MergeChangesCategory.Type.FileConflicts)
                FileConflict = new FileConflict(item, baseRevision, srcRevision, dstRevision);
            if (categoryType == MergeChangesCategory.Type.DirectoryConflicts)
                DirectoryConflict = new DirectoryConflict(item, baseRevision, srcRevision, dstRevision);
        }

        public string GetPath()
        {
            return Item.Path;
        }

        public string GetPathString()
        {
            return Item.Path;
        }

        public MountPointWithPath GetMount()
        {
            return mMount;
        }

        public RevisionInfo GetRevision()
        {
            return mRevision;
        }

        public long GetSize()
        {
            return mRevision == null ? 0 : mRevision.Size;
        }

        public string GetAuthorString()
        {
            return mRevision == null || mRevision.Owner == null ? string.Empty : mRevision.Owner.Data;
        }

        public string GetComment()
        {
            return mRevision == null ? string.Empty : mRevision.Comment ?? string.Empty;
        }

        public string GetDetailsString()
        {
            switch (Item.Kind)
            {
                case MergeItemKind.Added:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffAddedItem);
                case MergeItemKind.Deleted:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffDeletedItem);
                case MergeItemKind.Changed:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangedItem);
                case MergeItemKind.FileConflict:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MergeFileConflictCaption);
                default:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.MergeDirectoryConflictCaption);
            }
        }

        /// <summary>
        /// Only conflicts have a resolution: pending until solved.
        /// </summary>
        public string GetResolutionString()
        {
            bool isResolved;
            if (DirectoryConflict != null)
                isResolved = DirectoryConflict.IsResolved();
            else if (FileConflict != null && mCategory != null && mCategory.SolvedFileConflicts != null)
                isResolved = mCategory.SolvedFileConflicts.IsSolved(Item.Path);
            else if (FileConflict != null)
                isResolved = false;
            else
                return string.Empty;

            return PlasticLocalization.GetString(isResolved ?
                PlasticLocalization.Name.ResolvedStatus : PlasticLocalization.Name.PendingStatus);
        }

        public string GetColumnText(string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblItem))
                return GetPathString();
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblSize))
                return mRevision == null ? string.Empty : GetSize().ToString();
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblAuthor))
                return GetAuthorString();
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblDetails))
                return GetDetailsString();
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblResolutionStatus))
                return GetResolutionString();
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblDate))
                return mRevision == null ? string.Empty : mRevision.LocalTimeStamp.ToString();
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblComment))
                return GetComment();
            return string.Empty;
        }

        /// <summary>
        /// The stand-in server finds no moves, so no path has moved regions to colour.
        /// </summary>
        public List<ColorInsideLineTextRegion> GetMovedColors()
        {
            return null;
        }

        public void ResetMovedColors()
        {
        }

        public bool IsXLink()
        {
            return CategoryType == MergeChangesCategory.Type.Xlink;
        }

        public object GetKey()
        {
            return CategoryType + ":" + Item.Path;
        }

        public bool IsChecked()
        {
            return mIsChecked;
        }

        public void UpdateCheckedState(bool isChecked)
        {
            mIsChecked = isChecked;
        }

        List<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return new List<IPlasticTreeNode>();
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return mCategory;
        }

        readonly MergeChangesCategory mCategory;
        readonly MountPointWithPath mMount;
        readonly RevisionInfo mRevision;
        bool mIsChecked = true;
    }
}
