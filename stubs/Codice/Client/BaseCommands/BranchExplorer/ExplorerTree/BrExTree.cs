// Stand-in for the client library's branch explorer tree: the branches, changesets, labels and
// merge links of a repository read from the stand-in server, with the workspace's position.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using StandInServer;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerTree
{
    public class BrExTree
    {
        public long CurrentChangesetId { get; private set; } = -1;
        public string CurrentBranchName { get; private set; }
        public List<BrExMergeLink> MergeLinks { get { return mMergeLinks; } }

        public static BrExTree Build(RepositorySpec repSpec, FilterCollection filters)
        {
            RepositoryData data = Store.Load(repSpec);
            BrExTree result = new BrExTree();
            result.mRepInfo = data.Info;
            result.mRepSpec = repSpec;

            foreach (BranchInfo branch in data.Branches)
            {
                if (filters != null && !filters.IsVisible(branch.Id))
                    continue;

                result.mBranches.Add(new BrExBranch
                {
                    Id = branch.Id,
                    ObjectId = branch.Id,
                    Guid = branch.GUID,
                    Owner = branch.Owner,
                    TimeStamp = branch.LocalTimeStamp,
                    SourceRepInfo = data.Info,
                    Name = branch.Name.Substring(branch.Name.LastIndexOf('/') + 1),
                    FullName = branch.Name,
                    ParentBranchId = branch.ParentId,
                    BaseChangesetId = GetBaseChangesetId(data, branch),
                    IsHidden = branch.IsHidden
                });
            }

            // what the diagram loads is what the cache answers, e.g. a changeset's branch name
            PlasticGui.WorkspaceWindow.BranchInfoCache.Put(repSpec, data.Branches);

            foreach (ChangesetInfo changeset in data.Changesets.OrderBy(c => c.UtcTimeStamp).ThenBy(c => c.ChangesetId))
            {
                if (filters != null && !filters.IsVisible(changeset.BranchId))
                    continue;

                result.mChangesets.Add(new BrExChangeset
                {
                    Id = changeset.ChangesetId,
                    ObjectId = changeset.Id,
                    Guid = changeset.GUID,
                    Owner = changeset.Owner,
                    TimeStamp = changeset.LocalTimeStamp,
                    SourceRepInfo = data.Info,
                    BranchId = changeset.BranchId,
                    ParentId = changeset.ParentId
                });
            }

            foreach (MarkerExtendedInfo label in data.Labels)
            {
                result.mLabels.Add(new BrExLabel
                {
                    Id = label.Id,
                    ObjectId = label.Id,
                    Guid = label.GUID,
                    Owner = label.Owner,
                    TimeStamp = label.LocalTimeStamp,
                    SourceRepInfo = data.Info,
                    Name = label.Name,
                    ChangesetId = label.Changeset
                });
            }

            foreach (MergeLinkData link in data.MergeLinks)
                result.mMergeLinks.Add(BuildMergeLink(link, false));

            return result;
        }

        public void AddPendingMergeLinks(IEnumerable<MergeLinkData> pendingLinks)
        {
            foreach (MergeLinkData link in pendingLinks)
                mMergeLinks.Add(BuildMergeLink(link, true));
        }

        public List<BrExBranch> GetBranches()
        {
            return mBranches;
        }

        public List<BrExLabel> GetLabels()
        {
            return mLabels;
        }

        public List<BrExChangeset> GetChangesetsSortedByDate()
        {
            return mChangesets;
        }

        public RepositoryInfo GetMainRepInfo()
        {
            return mRepInfo;
        }

        public RepositorySpec GetMainRepSpec()
        {
            return mRepSpec;
        }

        // Every changeset comes from the main repository: the stand-in server does not replicate.
        public List<RepositorySpec> GetReplicationSources()
        {
            return new List<RepositorySpec> { mRepSpec };
        }

        public void SetCurrentBranchAndChangeset(
            long changesetId, string branchName, out RepObjectInfo homeObjectInfo)
        {
            CurrentChangesetId = changesetId;
            CurrentBranchName = branchName;

            BrExChangeset changeset = mChangesets.FirstOrDefault(c => c.Id == changesetId);
            homeObjectInfo = changeset == null ? null : new ChangesetInfo
            {
                ChangesetId = changeset.Id,
                Id = changeset.ObjectId,
                GUID = changeset.Guid,
                Owner = changeset.Owner,
                BranchId = changeset.BranchId,
                ParentId = changeset.ParentId
            };
        }

        /// <summary>
        /// Relevant changesets: the first and last of each branch, the bases of branches, the
        /// ends of merge links, labelled changesets and the workspace's changeset.
        /// </summary>
        public void CalculateRelevantChangesets()
        {
            mRelevant.Clear();

            foreach (IGrouping<long, BrExChangeset> branch in mChangesets.GroupBy(c => c.BranchId))
            {
                mRelevant.Add(branch.First().Id);
                mRelevant.Add(branch.Last().Id);
            }

            foreach (BrExBranch branch in mBranches)
                mRelevant.Add(branch.BaseChangesetId);

            foreach (BrExMergeLink link in mMergeLinks)
            {
                mRelevant.Add(link.SourceChangesetId);
                mRelevant.Add(link.DestinationChangesetId);
            }

            foreach (BrExLabel label in mLabels)
                mRelevant.Add(label.ChangesetId);

            mRelevant.Add(CurrentChangesetId);
        }

        public bool IsRelevant(long changesetId)
        {
            if (mRelevant.Count == 0)
                CalculateRelevantChangesets();

            return mRelevant.Contains(changesetId);
        }

        // A branch with a changeset newer than the last one merged from it into another branch.
        public bool IsPendingToMerge(BrExBranch branch)
        {
            List<BrExChangeset> own = mChangesets.Where(c => c.BranchId == branch.Id).ToList();

            if (own.Count == 0 || branch.ParentBranchId == -1)
                return false;

            HashSet<long> ownIds = new HashSet<long>(own.Select(c => c.Id));
            long lastMerged = mMergeLinks.Where(l => !l.Pending && ownIds.Contains(l.SourceChangesetId))
                .Select(l => l.SourceChangesetId).DefaultIfEmpty(-1).Max();

            return own.Last().Id > lastMerged;
        }

        // The parent of the branch's first changeset; an empty branch's head is its base.
        static long GetBaseChangesetId(RepositoryData data, BranchInfo branch)
        {
            ChangesetInfo first = data.Changesets.Where(c => c.BranchId == branch.Id)
                .OrderBy(c => c.ChangesetId).FirstOrDefault();

            return first == null ? branch.Changeset : first.ParentId;
        }

        static BrExMergeLink BuildMergeLink(MergeLinkData link, bool bPending)
        {
            MergeType mergeType;
            if (!Enum.TryParse(link.Type, true, out mergeType))
                mergeType = MergeType.Merge;

            return new BrExMergeLink
            {
                SourceChangesetId = link.SourceChangesetId,
                DestinationChangesetId = link.DestinationChangesetId,
                MergeType = mergeType,
                Pending = bPending
            };
        }

        RepositoryInfo mRepInfo;
        RepositorySpec mRepSpec;
        readonly List<BrExBranch> mBranches = new List<BrExBranch>();
        readonly List<BrExChangeset> mChangesets = new List<BrExChangeset>();
        readonly List<BrExLabel> mLabels = new List<BrExLabel>();
        readonly List<BrExMergeLink> mMergeLinks = new List<BrExMergeLink>();
        readonly HashSet<long> mRelevant = new HashSet<long>();
    }
}
