// Stand-in server: replication of a branch between two repositories (on one server or two):
// the branch, its parents and every changeset it needs, their trees, labels, merge links and blobs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Common;

namespace StandInServer
{
    public static class Replication
    {
        // The changesets the branch needs, oldest first: its own and those of its history.
        public static List<ChangesetInfo> GetNeededChangesets(RepositoryData data, BranchInfo branch)
        {
            Dictionary<long, ChangesetInfo> byId = data.Changesets.ToDictionary(c => c.ChangesetId);
            HashSet<long> needed = new HashSet<long>();
            Stack<long> pending = new Stack<long>();

            pending.Push(branch.Changeset);
            foreach (ChangesetInfo changeset in data.Changesets.Where(c => c.BranchId == branch.Id))
                pending.Push(changeset.ChangesetId);

            while (pending.Count > 0)
            {
                long id = pending.Pop();

                if (id < 0 || !needed.Add(id))
                    continue;

                pending.Push(byId[id].ParentId);

                foreach (MergeLinkData link in data.MergeLinks.Where(l => l.DestinationChangesetId == id))
                    pending.Push(link.SourceChangesetId);
            }

            return needed.OrderBy(id => id).Select(id => byId[id]).ToList();
        }

        // True when the destination lacks a changeset that the source branch holds.
        public static bool HasPendingChangesets(RepositoryData source, BranchInfo branch, RepositoryData destination)
        {
            HashSet<Guid> known = new HashSet<Guid>(destination.Changesets.Select(c => c.GUID));

            return GetNeededChangesets(source, branch).Any(c => c.ChangesetId != 0 && !known.Contains(c.GUID));
        }

        public static BranchInfo GetBranch(RepositoryData data, Guid branchGuid)
        {
            BranchInfo result = data.Branches.FirstOrDefault(b => b.GUID == branchGuid);

            if (result == null)
                throw new CmClientException(
                    "The branch {0} does not exist in repository {1}.", branchGuid, data.Info.Name);

            return result;
        }

        // Metadata first (branches, changesets, trees, labels, merge links), then the blobs unless
        // only the metadata is asked for. Returns how many changesets the destination got.
        public static int ReplicateBranch(
            RepositorySpec source, RepositorySpec destination, Guid branchGuid, bool bFetchData)
        {
            if (source.Server == destination.Server && source.Name == destination.Name)
                throw new CmClientException("The source and the destination repository are the same.");

            RepositoryData sourceData = Store.Load(source);
            BranchInfo sourceBranch = GetBranch(sourceData, branchGuid);
            List<ChangesetInfo> changesets = GetNeededChangesets(sourceData, sourceBranch);
            HashSet<string> blobs = new HashSet<string>();

            int introduced = Store.Update(destination, data =>
            {
                Dictionary<long, long> branchIds = new Dictionary<long, long>();
                Dictionary<long, long> changesetIds = new Dictionary<long, long>();

                foreach (long branchId in changesets.Select(c => c.BranchId).Append(sourceBranch.Id).Distinct())
                    MapBranch(sourceData, data, branchId, branchIds);

                int count = 0;

                foreach (ChangesetInfo changeset in changesets)
                {
                    ChangesetInfo existing = changeset.ChangesetId == 0
                        ? data.Changesets.First(c => c.ChangesetId == 0)
                        : data.Changesets.FirstOrDefault(c => c.GUID == changeset.GUID);

                    if (existing != null)
                    {
                        changesetIds[changeset.ChangesetId] = existing.ChangesetId;
                        continue;
                    }

                    ChangesetInfo copy = new ChangesetInfo
                    {
                        Id = data.NewObjectId(),
                        GUID = changeset.GUID,
                        ChangesetId = data.NextChangesetId++,
                        BranchId = branchIds[changeset.BranchId],
                        BranchName = changeset.BranchName,
                        ParentId = changeset.ParentId < 0 ? -1 : changesetIds[changeset.ParentId],
                        Comment = changeset.Comment,
                        Owner = changeset.Owner,
                        UtcTimeStamp = changeset.UtcTimeStamp,
                        RepId = data.Info.Id
                    };
                    data.Changesets.Add(copy);
                    changesetIds[changeset.ChangesetId] = copy.ChangesetId;

                    SortedDictionary<string, string> tree = sourceData.Trees[changeset.ChangesetId];
                    data.Trees[copy.ChangesetId] = new SortedDictionary<string, string>(tree, StringComparer.Ordinal);
                    blobs.UnionWith(tree.Values);
                    count++;
                }

                MoveHeads(sourceData, data, changesets, changesetIds);
                RecordPartner(data, branchGuid, source);
                CopyMergeLinks(sourceData, data, changesetIds);
                CopyLabels(sourceData, data, changesetIds);
                return count;
            });

            Store.Update(source, data => RecordPartner(data, branchGuid, destination));

            if (!bFetchData)
                return introduced;

            foreach (string hash in blobs)
            {
                if (!HasBlob(destination, hash) && HasBlob(source, hash))
                    Store.PutBlob(destination, Store.GetBlob(source, hash));
            }

            return introduced;
        }

        public static ReplicationSourceData GetLatestPartner(RepositorySpec repSpec, Guid? branchGuid)
        {
            return Store.Load(repSpec).ReplicationSources
                .Where(r => branchGuid == null || r.BranchGuid == branchGuid)
                .OrderByDescending(r => r.UtcDate)
                .FirstOrDefault();
        }

        static int RecordPartner(RepositoryData data, Guid branchGuid, RepositorySpec partner)
        {
            data.ReplicationSources.Add(new ReplicationSourceData
            {
                BranchGuid = branchGuid,
                Server = partner.Server,
                Repository = partner.Name,
                UtcDate = DateTime.UtcNow
            });
            return data.ReplicationSources.Count;
        }

        static void MapBranch(
            RepositoryData source, RepositoryData destination, long branchId, Dictionary<long, long> branchIds)
        {
            if (branchId < 0 || branchIds.ContainsKey(branchId))
                return;

            BranchInfo branch = source.Branches.First(b => b.Id == branchId);
            MapBranch(source, destination, branch.ParentId, branchIds);

            BranchInfo existing = destination.Branches.FirstOrDefault(b => b.GUID == branch.GUID);

            if (existing == null)
            {
                if (Repository.FindBranch(destination, branch.Name) != null)
                    throw new CmClientException(
                        "The branch {0} exists in the destination as another branch.", branch.Name);

                existing = new BranchInfo
                {
                    Id = destination.NewObjectId(),
                    GUID = branch.GUID,
                    Name = branch.Name,
                    Comment = branch.Comment,
                    Owner = branch.Owner,
                    UtcTimeStamp = branch.UtcTimeStamp,
                    RepId = destination.Info.Id,
                    ParentId = branch.ParentId < 0 ? -1 : branchIds[branch.ParentId],
                    Changeset = -1
                };
                destination.Branches.Add(existing);
            }

            branchIds[branchId] = existing.Id;
        }

        // A branch head moves forward when the destination head is in the source's history;
        // a destination head that the source doesn't know means both sides changed the branch.
        static void MoveHeads(
            RepositoryData source,
            RepositoryData destination,
            List<ChangesetInfo> changesets,
            Dictionary<long, long> changesetIds)
        {
            HashSet<long> sourceHistory = new HashSet<long>(changesetIds.Values);

            foreach (BranchInfo sourceBranch in source.Branches)
            {
                if (!changesetIds.TryGetValue(sourceBranch.Changeset, out long head))
                    continue;

                BranchInfo branch = destination.Branches.FirstOrDefault(b => b.GUID == sourceBranch.GUID);

                if (branch == null || branch.Changeset == head)
                    continue;

                if (branch.Changeset >= 0 && !sourceHistory.Contains(branch.Changeset))
                    throw new CmClientException(
                        "The branch {0} has changesets in the destination that the source doesn't have.",
                        branch.Name);

                branch.Changeset = head;
            }
        }

        static void CopyMergeLinks(
            RepositoryData source, RepositoryData destination, Dictionary<long, long> changesetIds)
        {
            foreach (MergeLinkData link in source.MergeLinks)
            {
                if (!changesetIds.TryGetValue(link.SourceChangesetId, out long src) ||
                    !changesetIds.TryGetValue(link.DestinationChangesetId, out long dst))
                    continue;

                if (destination.MergeLinks.Any(l => l.SourceChangesetId == src && l.DestinationChangesetId == dst))
                    continue;

                destination.MergeLinks.Add(new MergeLinkData
                {
                    SourceChangesetId = src,
                    DestinationChangesetId = dst,
                    Type = link.Type
                });
            }
        }

        static void CopyLabels(
            RepositoryData source, RepositoryData destination, Dictionary<long, long> changesetIds)
        {
            foreach (MarkerExtendedInfo label in source.Labels)
            {
                if (!changesetIds.TryGetValue(label.Changeset, out long changesetId) ||
                    destination.Labels.Any(l => l.GUID == label.GUID || l.Name == label.Name))
                    continue;

                ChangesetInfo changeset = destination.Changesets.First(c => c.ChangesetId == changesetId);

                destination.Labels.Add(new MarkerExtendedInfo
                {
                    Id = destination.NewObjectId(),
                    GUID = label.GUID,
                    Name = label.Name,
                    Comment = label.Comment,
                    Owner = label.Owner,
                    UtcTimeStamp = label.UtcTimeStamp,
                    RepId = destination.Info.Id,
                    Changeset = changesetId,
                    BranchId = changeset.BranchId,
                    BranchName = changeset.BranchName
                });
            }
        }

        static bool HasBlob(RepositorySpec repSpec, string hash)
        {
            try
            {
                Store.GetBlob(repSpec, hash);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
