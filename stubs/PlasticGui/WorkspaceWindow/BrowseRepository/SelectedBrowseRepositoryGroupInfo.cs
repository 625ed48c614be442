// Stands in for the GUI library's summary of the repository browser's selection and the menu operations it allows.
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    public interface IBrowseRepositoryViewMenuOperations
    {
        SelectedBrowseRepositoryGroupInfo GetSelectedBrowseRepositoryGroupInfo();
        void SaveRevisionAs();
        void DiffWithPrevious();
        void ShowHistory();
    }

    [Flags]
    public enum BrowseRepositoryMenuOperations
    {
        None = 0,
        SaveRevisionAs = 1,
        DiffWithPrevious = 2,
        ViewHistory = 4
    }

    public class SelectedBrowseRepositoryGroupInfo
    {
        public int SelectedCount { get; private set; }
        public int SelectedDirectoriesCount { get; private set; }
        public bool IsRootSelected { get; private set; }
        public bool IsTemporaryWorkspace { get; private set; }

        public static SelectedBrowseRepositoryGroupInfo BuildFromSelection(
            List<BrowseRepositoryTreeNode> nodes, WorkspaceInfo wkInfo)
        {
            SelectedBrowseRepositoryGroupInfo result = new SelectedBrowseRepositoryGroupInfo();
            result.SelectedCount = nodes.Count;
            result.SelectedDirectoriesCount = nodes.FindAll(n => n.Node.IsDirectory()).Count;
            result.IsRootSelected = nodes.Exists(n => BrowseRepositoryTreeNode.IsRootNode(n.RelativePath));
            result.IsTemporaryWorkspace = wkInfo != null && wkInfo.IsTemporary;
            return result;
        }

        public static bool HasDirectories(List<BrowseRepositoryTreeNode> nodes)
        {
            return nodes.Exists(n => n.Node.IsDirectory());
        }
    }

    public static class BrowseRepositoryMenuUpdater
    {
        /// <summary>
        /// Saving and diffing take one file; the history takes any one item.
        /// </summary>
        public static BrowseRepositoryMenuOperations GetAvailableMenuOperations(
            SelectedBrowseRepositoryGroupInfo info)
        {
            if (info.SelectedCount != 1)
                return BrowseRepositoryMenuOperations.None;

            if (info.SelectedDirectoriesCount > 0)
                return BrowseRepositoryMenuOperations.ViewHistory;

            return BrowseRepositoryMenuOperations.SaveRevisionAs |
                BrowseRepositoryMenuOperations.DiffWithPrevious |
                BrowseRepositoryMenuOperations.ViewHistory;
        }
    }
}
