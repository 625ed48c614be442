// Stands in for the workspace server's merge data: which workspace items a pending merge changed (kept in the workspace's metadata until the checkin).
using System.Collections.Generic;

using Codice.CM.Common;
using StandInServer;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    public interface IChangedItemsMergesFinder
    {
        bool IsChangedByMerge(string workspacePath);
    }

    public static class MergeDataStoreFactory
    {
        public static IChangedItemsMergesFinder BuildChangedItemsMergesFinder(WorkspaceInfo wkInfo)
        {
            return new ChangedItemsMergesFinder(Workspaces.GetMetadata(wkInfo));
        }

        class ChangedItemsMergesFinder : IChangedItemsMergesFinder
        {
            internal ChangedItemsMergesFinder(WorkspaceMetadata metadata)
            {
                if (metadata.PendingMergeLinks.Count == 0)
                    return;

                mPaths.UnionWith(metadata.CheckedOut);
                mPaths.UnionWith(metadata.Added);
            }

            public bool IsChangedByMerge(string workspacePath)
            {
                return mPaths.Contains(workspacePath);
            }

            readonly HashSet<string> mPaths = new HashSet<string>();
        }
    }
}
