// Stands in for the workspace server's merge data: which workspace items a pending merge changed (kept in the workspace's metadata until the checkin).
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using StandInServer;

namespace Codice.CM.WorkspaceServer.DataStore.Merge
{
    public interface IChangedItemsMergesFinder
    {
        bool IsChangedByMerge(string localPath);
    }

    public static class MergeDataStoreFactory
    {
        public static IChangedItemsMergesFinder BuildChangedItemsMergesFinder(WorkspaceInfo wkInfo)
        {
            return new ChangedItemsMergesFinder(wkInfo.ClientPath, Workspaces.GetMetadata(wkInfo));
        }

        class ChangedItemsMergesFinder : IChangedItemsMergesFinder
        {
            internal ChangedItemsMergesFinder(string root, WorkspaceMetadata metadata)
            {
                if (metadata.PendingMergeLinks.Count == 0)
                    return;

                foreach (string path in metadata.CheckedOut.Concat(metadata.Added))
                    mPaths.Add(Workspaces.ToLocalPath(root, path));
            }

            public bool IsChangedByMerge(string localPath)
            {
                return mPaths.Contains(localPath);
            }

            readonly HashSet<string> mPaths = new HashSet<string>();
        }
    }
}
