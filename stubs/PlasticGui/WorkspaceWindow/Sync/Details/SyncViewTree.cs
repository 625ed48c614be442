// Stand-in for the GUI library's tree of a sync view: sources, their targets, and under each
// target the outgoing, incoming and excluded branches, or a status row while they are worked out.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Sync.Details
{
    public enum StatusType
    {
        NotCalculated,
        Loading,
        Calculating,
        Normal,
        UpdatedStatus,
        Error,
        Warning,
        Info,
        // A target whose branches are calculated and can be replicated.
        Success = Normal
    }

    public class Status : IPlasticTreeNode
    {
        public StatusType Type { get; private set; }
        public string Message { get; private set; }

        public Status(IPlasticTreeNode parent, StatusType type, string message)
        {
            mParent = parent;
            Type = type;
            Message = message;
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return new List<IPlasticTreeNode>();
        }

        internal static string GetDefaultMessage(StatusType type)
        {
            switch (type)
            {
                case StatusType.NotCalculated:
                    return "Not calculated yet";
                case StatusType.Loading:
                case StatusType.Calculating:
                    return "Calculating...";
                case StatusType.UpdatedStatus:
                    return "Up to date: nothing to push or pull";
                default:
                    return string.Empty;
            }
        }

        readonly IPlasticTreeNode mParent;
    }

    public class SyncViewTree : IPlasticTree
    {
        public static SyncViewTree BuildTree(SyncView syncView, bool showExcludedBranches)
        {
            SyncViewTree result = new SyncViewTree();

            // no sync view to select (none made yet): the table shows an empty tree
            if (syncView == null)
                return result;

            foreach (SyncReplicationSource source in syncView.ReplicationSources)
                result.mNodes.Add(new SyncReplicationSourceCategory(source, showExcludedBranches));

            return result;
        }

        public List<IPlasticTreeNode> GetNodes()
        {
            return mNodes.ConvertAll(n => (IPlasticTreeNode)n);
        }

        readonly List<SyncReplicationSourceCategory> mNodes = new List<SyncReplicationSourceCategory>();
    }

    public static class FindSyncViewTreeNode
    {
        public static List<SyncReplicationTargetCategory> GetAllTargetCategories(SyncViewTree tree)
        {
            return tree.GetNodes().Cast<SyncReplicationSourceCategory>()
                .SelectMany(s => s.GetNodes()).ToList();
        }

        public static List<SyncReplicationTargetCategory> GetTargetCategories(SyncViewTree tree)
        {
            return GetAllTargetCategories(tree);
        }

        public static SyncReplicationTargetCategory GetTargetCategoryFromTarget(
            SyncViewTree tree, SyncReplicationTarget target)
        {
            return GetAllTargetCategories(tree).FirstOrDefault(t => t.SyncReplicationTarget == target);
        }
    }

    public class SyncReplicationSourceCategory : IPlasticTreeNode
    {
        public SyncReplicationSource SyncReplicationSource { get; private set; }

        public SyncReplicationSourceCategory(SyncReplicationSource source, bool showExcludedBranches)
        {
            SyncReplicationSource = source;

            foreach (SyncReplicationTarget target in source.Targets)
                mTargets.Add(new SyncReplicationTargetCategory(this, target, showExcludedBranches));
        }

        public List<SyncReplicationTargetCategory> GetNodes()
        {
            return mTargets;
        }

        public IPlasticTreeNode GetParent()
        {
            return null;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return mTargets.ConvertAll(t => (IPlasticTreeNode)t);
        }

        readonly List<SyncReplicationTargetCategory> mTargets = new List<SyncReplicationTargetCategory>();
    }

    public class SyncReplicationTargetCategory : IPlasticTreeNode
    {
        public SyncReplicationTarget SyncReplicationTarget { get; private set; }
        public Status Status { get; private set; }
        public PendingBranchCategory OutgoingCategory { get; private set; }
        public PendingBranchCategory IncomingCategory { get; private set; }
        public ExcludedBranchCategory ExcludedCategory { get; private set; }

        public SyncReplicationTargetCategory(
            SyncReplicationSourceCategory parent, SyncReplicationTarget target, bool showExcludedBranches)
        {
            mParent = parent;
            SyncReplicationTarget = target;
            mbShowExcludedBranches = showExcludedBranches;

            OutgoingCategory = new PendingBranchCategory(this, PendingBranchCategory.Type.Outgoing);
            IncomingCategory = new PendingBranchCategory(this, PendingBranchCategory.Type.Incoming);
            ExcludedCategory = new ExcludedBranchCategory(this);

            UpdateStatus(StatusType.NotCalculated);
        }

        public void UpdateStatus(StatusType type)
        {
            Status = new Status(this, type, Status.GetDefaultMessage(type));
            ReloadChildren();
        }

        public void SetErrorStatus(string error)
        {
            Status = new Status(this, StatusType.Error, error);
            ReloadChildren();
        }

        public void ClearAllCategories()
        {
            OutgoingCategory.SetPendingBranches(new List<PendingBranch>(), new List<PendingBranch>());
            IncomingCategory.SetPendingBranches(new List<PendingBranch>(), new List<PendingBranch>());
            ReloadChildren();
        }

        public void UpdateShowExcludedBranches(bool showExcludedBranches)
        {
            mbShowExcludedBranches = showExcludedBranches;
            ReloadChildren();
        }

        // Branch categories show once the branches are calculated; before, a status row does.
        public void ReloadChildren()
        {
            mChildren = new List<IPlasticTreeNode>();

            if (Status.Type != StatusType.Normal)
            {
                mChildren.Add(Status);
                return;
            }

            if (OutgoingCategory.GetAllPendingBranches().Count > 0)
                mChildren.Add(OutgoingCategory);

            if (IncomingCategory.GetAllPendingBranches().Count > 0)
                mChildren.Add(IncomingCategory);

            if (mbShowExcludedBranches && ExcludedCategory.GetCount() > 0)
                mChildren.Add(ExcludedCategory);
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return mChildren;
        }

        List<IPlasticTreeNode> mChildren = new List<IPlasticTreeNode>();
        bool mbShowExcludedBranches;
        readonly SyncReplicationSourceCategory mParent;
    }

    public class PendingBranchCategory : IPlasticTreeNode
    {
        public enum Type
        {
            Outgoing,
            Incoming
        }

        public Type CategoryType { get; private set; }

        public PendingBranchCategory(SyncReplicationTargetCategory parent, Type type)
        {
            mParent = parent;
            CategoryType = type;
        }

        public void SetPendingBranches(List<PendingBranch> branches, List<PendingBranch> incomingChangedBranches)
        {
            HashSet<Guid> changed = new HashSet<Guid>(incomingChangedBranches.Select(b => b.Branch.GUID));

            mBranches = branches.Select(b => new PendingBranchInfo(this, b, changed.Contains(b.Branch.GUID))).ToList();
        }

        public void RemovePendingBranches(List<PendingBranchInfo> branches)
        {
            HashSet<Guid> removed = new HashSet<Guid>(branches.Select(b => b.PendingBranch.Branch.GUID));
            mBranches.RemoveAll(b => removed.Contains(b.PendingBranch.Branch.GUID));
        }

        public List<PendingBranchInfo> GetAllPendingBranches()
        {
            return mBranches.ToList();
        }

        // The branches the category shows now: the excluded ones are already out of it.
        public List<PendingBranchInfo> GetCurrentPendingBranches()
        {
            return mBranches.ToList();
        }

        public string GetHeaderText()
        {
            return string.Format(
                CategoryType == Type.Outgoing ? "Outgoing ({0})" : "Incoming ({0})", mBranches.Count);
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return mBranches.ConvertAll(b => (IPlasticTreeNode)b);
        }

        List<PendingBranchInfo> mBranches = new List<PendingBranchInfo>();
        readonly SyncReplicationTargetCategory mParent;
    }

    public class PendingBranchInfo : IPlasticTreeNode
    {
        public PendingBranch PendingBranch { get; private set; }
        // Changed on both sides: pushing or pulling it needs a merge first.
        public bool HasOutgoingIncomingConflict { get; private set; }

        public PendingBranchInfo(PendingBranchCategory parent, PendingBranch pendingBranch, bool bHasConflict)
        {
            mParent = parent;
            PendingBranch = pendingBranch;
            HasOutgoingIncomingConflict = bHasConflict;
        }

        public string GetServer()
        {
            return PendingBranch.Repository.Server;
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return new List<IPlasticTreeNode>();
        }

        readonly PendingBranchCategory mParent;
    }

    public class ExcludedBranch : IPlasticTreeNode
    {
        public BranchInfo Branch { get; private set; }
        public RepositorySpec Repository { get; private set; }
        public DateTime UtcDate { get { return Branch.UtcTimeStamp; } }

        public ExcludedBranch(BranchInfo branch, RepositorySpec repository)
        {
            Branch = branch;
            Repository = repository;
        }

        public string GetServer()
        {
            return Repository.Server;
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            return new List<IPlasticTreeNode>();
        }

        internal void SetParent(ExcludedBranchCategory parent)
        {
            mParent = parent;
        }

        ExcludedBranchCategory mParent;
    }

    public class ExcludedBranchCategory : IPlasticTreeNode
    {
        public Status Status { get; private set; }

        public ExcludedBranchCategory(SyncReplicationTargetCategory parent)
        {
            mParent = parent;
            UpdateStatus(StatusType.NotCalculated);
        }

        public void UpdateStatus(StatusType type)
        {
            Status = new Status(this, type, Status.GetDefaultMessage(type));
        }

        public void SetErrorStatus(string error)
        {
            Status = new Status(this, StatusType.Error, error);
        }

        // Reloading is what the tree asks of the category: its rows come from GetChildren.
        public void ReloadChildren()
        {
            mParent.ReloadChildren();
        }

        public void UpdateForcedExcludedBranchesCount(int count)
        {
            mForcedCount = count;
            mParent.ReloadChildren();
        }

        public void SetExcludedBranches(List<ExcludedBranch> branches)
        {
            mBranches = new List<ExcludedBranch>();
            AddExcludedBranches(branches);
        }

        public void AddExcludedBranches(List<ExcludedBranch> branches)
        {
            foreach (ExcludedBranch branch in branches)
            {
                if (mBranches.Any(b => b.Branch.GUID == branch.Branch.GUID))
                    continue;

                branch.SetParent(this);
                mBranches.Add(branch);
            }
        }

        public void RemoveExcludedBranches(List<ExcludedBranch> branches)
        {
            mBranches.RemoveAll(b => branches.Any(r => r.Branch.GUID == b.Branch.GUID));
        }

        public void ClearExcludedBranches()
        {
            mBranches.Clear();
        }

        public int GetCount()
        {
            return Math.Max(mForcedCount, mBranches.Count);
        }

        public string GetHeaderText()
        {
            return string.Format("Excluded ({0})", GetCount());
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        public List<IPlasticTreeNode> GetChildren()
        {
            if (Status.Type != StatusType.Normal)
                return new List<IPlasticTreeNode> { Status };

            return mBranches.ConvertAll(b => (IPlasticTreeNode)b);
        }

        List<ExcludedBranch> mBranches = new List<ExcludedBranch>();
        int mForcedCount;
        readonly SyncReplicationTargetCategory mParent;
    }
}
