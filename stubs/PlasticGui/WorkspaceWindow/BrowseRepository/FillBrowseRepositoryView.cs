// Stands in for the GUI library's loader of the repository browser: a changeset's tree read in the background, then the branch names of the shown items.
using System.Collections.Generic;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.Tree;

namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    public class FillBrowseRepositoryView
    {
        public interface IUpdateView
        {
            void UpdateTree(TreeContent treeContent, BrowseRepositoryTree browseRepositoryTree);
            void UpdateBranches();
        }

        public bool IsUpdating { get { return mbIsUpdating; } }

        public void FillView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            long csetId,
            IUpdateView updateView,
            IProgressControls progressControls)
        {
            mbIsUpdating = true;
            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.LoadingMessage));

            TreeContent treeContent = null;
            BrowseRepositoryTree tree = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    treeContent = TreeContent.Load(repSpec, csetId);
                    tree = new BrowseRepositoryTree(treeContent);

                    BrowseRepositoryTree.QueueBranchLoadIfNecessary(tree.GetRootNode());
                    foreach (BrowseRepositoryTreeNode child in tree.GetRootNode().Children)
                        BrowseRepositoryTree.QueueBranchLoadIfNecessary(child);
                },
                delegate
                {
                    mbIsUpdating = false;
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    mTree = tree;
                    updateView.UpdateTree(treeContent, tree);
                });
        }

        /// <summary>
        /// Reads the branches of the queued items and tells the view once they are known.
        /// </summary>
        public void LoadQueuedBranches(IUpdateView updateView)
        {
            if (mTree == null)
                return;

            List<BrowseRepositoryTreeNode> nodes = mTree.TakePendingBranchLoads();
            if (nodes.Count == 0)
                return;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    foreach (BrowseRepositoryTreeNode node in nodes)
                        BranchInfoCache.GetBranch(node.RepSpec, node.Node.RevInfo.BranchId);
                },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(waiter.Exception);
                        return;
                    }

                    updateView.UpdateBranches();
                });
        }

        bool mbIsUpdating;
        BrowseRepositoryTree mTree;
    }
}
