// Stand-in for the GUI library's description of one branch replication: which branch, from
// which repository to which, and whether the user confirmed it.
using System;

using Codice.CM.Common;
using Codice.CM.Common.Replication;

namespace PlasticGui.WorkspaceWindow.Replication
{
    public enum ReplicationType
    {
        Push,
        Pull,
        PullRemote,
        // A branch the target doesn't have yet: it comes whole, like a pull.
        Clone
    }

    public class BranchReplicationData
    {
        public bool Result { get; set; }
        public ReplicationType Type { get; set; }
        public BranchInfo BranchInfo { get; set; }
        // Set instead of BranchInfo when only the branch's GUID is known (the sync view).
        public Guid GUID { get; set; }
        public RepositorySpec SourceRepSpec { get; set; }
        public RepositorySpec DestinationRepSpec { get; set; }
        public FetchOptions FetchOptions { get; set; }

        public Guid GetBranchGuid()
        {
            return BranchInfo != null ? BranchInfo.GUID : GUID;
        }
    }

    public interface IReplicationOperation
    {
        void Cancel();
        void Skip();
        void Retry(BranchReplicationData replicationData);
        bool IsSkipOptionAvailable();
    }
}
