// Stand-in for the GUI library's client API implementation, answered by the stand-in server.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;
using Codice.Client.Common;
using StandInServer;

namespace PlasticGui
{
    public class PlasticAPI : IPlasticAPI
    {
        public List<WorkspaceInfo> GetAllWorkspaces()
        {
            return Workspaces.GetAll();
        }

        public WorkspaceInfo[] GetAllWorkspacesArray()
        {
            return Workspaces.GetAll().ToArray();
        }

        // The stand-in's workspace metadata has one format: there is never anything to upgrade.
        public void UpgradeWorkspaceMetadataAfterOrgUnificationNeeded(WorkspaceInfo wkInfo)
        {
        }

        public WorkspaceInfo GetWorkspaceFromPath(string path)
        {
            return Workspaces.FindFromPath(path);
        }

        public WorkspaceInfo CreateWorkspace(string wkName, string wkPath, RepositorySpec repSpec)
        {
            return Workspaces.Create(wkName, wkPath, repSpec);
        }

        public void RenameWorkspace(WorkspaceInfo wkInfo, string newName)
        {
            Workspaces.Rename(wkInfo, newName);
        }

        public void DeleteWorkspace(WorkspaceInfo wkInfo)
        {
            Workspaces.Delete(wkInfo);
        }

        public List<RepositoryInfo> GetAllRepositories(string server)
        {
            return Store.GetRepositories(server);
        }

        public RepositoryInfo CreateRepository(string server, string repName)
        {
            return Store.CreateRepository(server, repName);
        }

        public void RenameRepository(RepositorySpec repSpec, string newName)
        {
            Store.RenameRepository(repSpec, newName);
        }

        public void DeleteRepository(RepositorySpec repSpec)
        {
            Store.DeleteRepository(repSpec);
        }

        public RepositorySpec GetRepositorySpec(WorkspaceInfo wkInfo)
        {
            return Workspaces.GetRepositorySpec(wkInfo);
        }

        public RepositoryInfo GetRootRepositoryInfo(WorkspaceInfo wkInfo)
        {
            return GetRepositoryInfo(Workspaces.GetRepositorySpec(wkInfo));
        }

        public RepositoryInfo GetRootRepositoryInfo(string path)
        {
            WorkspaceInfo wkInfo = Workspaces.FindFromPath(path);

            if (wkInfo == null)
                throw new CmClientException("'{0}' is not in a workspace.", path);

            return GetRootRepositoryInfo(wkInfo);
        }

        public RepositoryInfo GetRepositoryInfo(RepositorySpec repSpec)
        {
            return Store.Load(repSpec).Info;
        }

        public void SetSelector(
            WorkspaceInfo wkInfo, string selector, Codice.Client.BaseCommands.SetSelectorFlags flags)
        {
            long changesetId;
            string branchName;

            if (Codice.Client.BaseCommands.SelectorBuilder.IsChangesetSelector(selector, out changesetId))
            {
                Workspaces.SwitchToChangeset(wkInfo, changesetId);
                return;
            }

            if (!Codice.Client.BaseCommands.SelectorBuilder.IsBranchSelector(selector, out branchName))
                throw new CmClientException("'{0}' is not a selector.", selector);

            Workspaces.SwitchToBranch(wkInfo, branchName);
        }

        // The stand-in server names its content blobs by their SHA-1.
        public Codice.Utils.HashAlgorithmType GetRepositoryHashingAlgorithm(string server, long repId)
        {
            if (!Store.GetRepositories(server).Any(r => r.Id == repId))
                throw new CmClientException("The repository {0} does not exist on {1}.", repId, server);

            return Codice.Utils.HashAlgorithmType.SHA1;
        }

        public BranchInfo GetWorkingBranch(WorkspaceInfo wkInfo)
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(wkInfo);
            return StandInServer.Repository.GetBranch(
                Store.Load(Workspaces.GetRepositorySpec(wkInfo)), metadata.BranchName);
        }

        public long GetWorkingChangeset(RepositorySpec repSpec, WorkspaceInfo wkInfo)
        {
            return Workspaces.GetMetadata(wkInfo).ChangesetId;
        }

        public long GetCurrentChangesetOnWorkspace(WorkspaceInfo wkInfo)
        {
            return Workspaces.GetMetadata(wkInfo).ChangesetId;
        }

        public BranchInfo GetMainBranch(RepositorySpec repSpec)
        {
            return StandInServer.Repository.GetBranch(Store.Load(repSpec), "/main");
        }

        public BranchInfo GetBranchInfo(RepositorySpec repSpec, Guid branchGuid)
        {
            return Store.Load(repSpec).Branches.FirstOrDefault(b => b.GUID == branchGuid);
        }

        public BranchInfo GetBranchInfo(RepositorySpec repSpec, string branchName)
        {
            return StandInServer.Repository.FindBranch(Store.Load(repSpec), branchName);
        }

        public BranchInfo GetBranchInfo(RepositoryInfo repInfo, long branchId)
        {
            return Store.Load(repInfo.GetRepSpec()).Branches.FirstOrDefault(b => b.Id == branchId);
        }

        public ChangesetInfo GetChangesetInfo(RepositorySpec repSpec, Guid changesetGuid)
        {
            return Store.Load(repSpec).Changesets.FirstOrDefault(c => c.GUID == changesetGuid);
        }

        public ChangesetInfo GetChangesetInfoFromId(RepositorySpec repSpec, long changesetId)
        {
            return Store.Load(repSpec).Changesets.FirstOrDefault(c => c.ChangesetId == changesetId);
        }

        public RevisionInfo GetRevisionInfo(RepositorySpec repSpec, long revisionId)
        {
            return StandInServer.Revisions.Find(Store.Load(repSpec), revisionId);
        }

        // null when the item isn't in the changeset
        public RevisionInfo GetRevisionInfoOnChangeset(RepositorySpec repSpec, long changesetId, string cmPath)
        {
            return StandInServer.Revisions.Get(Store.Load(repSpec), changesetId, cmPath);
        }

        public MarkerInfo GetMarkerInfo(RepositorySpec repSpec, long labelId)
        {
            return Store.Load(repSpec).Labels.FirstOrDefault(l => l.Id == labelId);
        }

        public Guid GetProjectGuid(RepositorySpec repSpec)
        {
            return Store.Load(repSpec).Info.GUID;
        }

        public QueryResult FindQuery(WorkspaceInfo wkInfo, string query)
        {
            // Without a workspace, the query names its repository.
            return Find(wkInfo == null ? null : Workspaces.GetRepositorySpec(wkInfo), query);
        }

        /// <summary>
        /// The stand-in server configures no issue tracker for any repository.
        /// </summary>
        public IIssueTrackerExtension GetIssueTracker(
            Codice.Client.BaseCommands.Config.IGlobalConfig globalConfig, RepositorySpec repSpec)
        {
            return new IssueTrackerExtension(null, ClientConfiguration.GetUser());
        }

        public IIssueTrackerExtension GetIssueTracker(
            Codice.Client.BaseCommands.Config.IGlobalConfig globalConfig, WorkspaceInfo wkInfo)
        {
            return GetIssueTracker(globalConfig, Workspaces.GetRepositorySpec(wkInfo));
        }

        /// <summary>
        /// The tracker's current data of each task; a task it no longer lists keeps its id alone.
        /// </summary>
        public List<Codice.Client.IssueTracker.PlasticTask> LoadTasks(
            Codice.Client.IssueTracker.IPlasticIssueTrackerExtension extension, List<string> taskIds)
        {
            Dictionary<string, Codice.Client.IssueTracker.PlasticTask> known =
                extension.GetPendingTasks(null).ToDictionary(t => t.Id);

            return taskIds.Select(id => known.ContainsKey(id) ?
                known[id] : new Codice.Client.IssueTracker.PlasticTask { Id = id }).ToList();
        }

        public AttributeRealizationInfo[] GetAttributeRealizations(RepositorySpec repSpec, long objectId)
        {
            return Store.Load(repSpec).AttributeValues.Where(v => v.ObjectId == objectId).ToArray();
        }

        public void SetAttribute(RepositorySpec repSpec, long attributeId, long objectId, string value)
        {
            StandInServer.Repository.SetAttribute(repSpec, attributeId, objectId, value);
        }

        public void RemoveAttributeRealization(RepositorySpec repSpec, AttributeRealizationInfo realization)
        {
            StandInServer.Repository.RemoveAttribute(repSpec, realization.Id);
        }

        public QueryResult FindQuery(RepositorySpec repSpec, string query)
        {
            return Find(repSpec, query);
        }

        public void DeleteShelve(RepositorySpec repSpec, ChangesetInfo shelve)
        {
            StandInServer.Repository.DeleteObject(repSpec, shelve.Id);
        }

        public void UpdateObjectComment(RepositorySpec repSpec, RepObjectInfo repObject, string comment)
        {
            StandInServer.Repository.UpdateComment(repSpec, repObject.Id, comment);
            repObject.Comment = comment;
        }

        public string ResolveServerFromUserInput(string server)
        {
            if (string.IsNullOrWhiteSpace(server))
                return ClientConfiguration.GetServer();

            return server.Trim();
        }

        // Cloud organizations are spelt "organization@cloud".
        public bool IsCloud(string server)
        {
            return server != null && server.EndsWith("@cloud", StringComparison.Ordinal);
        }

        public ResolvedUser GetCurrentUser(string server)
        {
            string user = ClientConfiguration.GetUser();
            return new ResolvedUser(new SEID(user), user);
        }

        public string GetUserName(string server, SEID seid)
        {
            return seid == null ? null : seid.Data;
        }

        public List<ResolvedUser> GetUserNames(string server, List<SEID> seids)
        {
            return seids.Distinct().Select(s => new ResolvedUser(s, GetUserName(server, s))).ToList();
        }

        public void SendLicense(string server, byte[] license)
        {
            License.Install(server, license);
        }

        public IDictionary<MountPoint, IList<PendingMergeLink>> GetPendingMergeLinks(WorkspaceInfo wkInfo)
        {
            Dictionary<MountPoint, IList<PendingMergeLink>> result =
                new Dictionary<MountPoint, IList<PendingMergeLink>>();

            List<PendingMergeLink> links = Workspaces.GetMetadata(wkInfo).PendingMergeLinks
                .Select(l => new PendingMergeLink { SourceChangesetId = l.SourceChangesetId, MergeType = l.Type })
                .ToList();

            if (links.Count > 0)
                result.Add(new MountPoint(Workspaces.GetRepositorySpec(wkInfo), "/"), links);

            return result;
        }

        public void EditMergeRequestStatus(
            RepositorySpec repSpec, long reviewId, MergeRequestStatus status, long mergeChangesetId)
        {
            Reviews.EditMergeRequestStatus(repSpec, reviewId, status, mergeChangesetId);
        }

        static QueryResult Find(RepositorySpec defaultRepSpec, string text)
        {
            Query query = Query.Parse(text);

            RepositorySpec repSpec = query.Repository == null
                ? defaultRepSpec
                : Store.ParseRepSpec(query.Repository,
                    defaultRepSpec == null ? ClientConfiguration.GetServer() : defaultRepSpec.Server);

            RepositoryData data = Store.Load(repSpec);

            return new QueryResult
            {
                RepInfos = new[] { data.Info },
                Result = new[] { query.Run(data, ClientConfiguration.GetUser()) }
            };
        }

        public BrExLayout GetBranchExplorerLayout(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, FilterCollection filters,
            DisplayOptions displayOptions, WorkingObjectInfo workingObjectInfo, out BrExTree tree)
        {
            tree = BrExTree.Build(repSpec, filters);

            if (wkInfo != null)
                tree.AddPendingMergeLinks(Workspaces.GetMetadata(wkInfo).PendingMergeLinks);

            RepObjectInfo homeObjectInfo;
            tree.SetCurrentBranchAndChangeset(
                workingObjectInfo.GetChangesetId(),
                workingObjectInfo.BranchInfo != null ? workingObjectInfo.BranchInfo.Name : string.Empty,
                out homeObjectInfo);
            tree.CalculateRelevantChangesets();

            return BrExLayoutBuilder.Build(tree, displayOptions);
        }

        public BrExLayout GetBranchExplorerLayout(
            RepositorySpec repSpec, BrExTree tree, DisplayOptions displayOptions)
        {
            return BrExLayoutBuilder.Build(tree, displayOptions);
        }

        /// <summary>
        /// A merge explanation draws only the branches of the merge's contributors, with the
        /// workspace's pending merge links and the destination as the current changeset.
        /// </summary>
        public BrExLayout GetBranchExplorerLayout(
            WorkspaceInfo wkInfo, PlasticGui.WorkspaceWindow.BranchExplorer.RepositoryExplainMergeData explainMergeData,
            DisplayOptions displayOptions, out BrExTree tree)
        {
            RepositoryData data = Store.Load(explainMergeData.RepSpec);

            List<long> contributors = new List<long>(explainMergeData.BaseCsets);
            contributors.Add(explainMergeData.SrcCset);
            contributors.Add(explainMergeData.DstCset);

            FilterCollection filters = new FilterCollection();
            filters.IncludedBranchIds = new HashSet<long>(data.Changesets
                .Where(c => contributors.Contains(c.ChangesetId))
                .Select(c => c.BranchId));

            tree = BrExTree.Build(explainMergeData.RepSpec, filters);

            if (wkInfo != null)
                tree.AddPendingMergeLinks(Workspaces.GetMetadata(wkInfo).PendingMergeLinks);

            RepObjectInfo homeObjectInfo;
            tree.SetCurrentBranchAndChangeset(explainMergeData.DstCset, string.Empty, out homeObjectInfo);
            tree.CalculateRelevantChangesets();

            BrExLayout layout = BrExLayoutBuilder.Build(tree, displayOptions);

            foreach (ChangesetDrawInfo changeset in layout.ChangesetDraws)
            {
                long id = ((BrExChangeset)changeset.Tag).Id;

                if (explainMergeData.BaseCsets.Contains(id))
                    changeset.ContributorRole |= ContributorRole.Base;
                if (id == explainMergeData.DstCset)
                    changeset.ContributorRole |= ContributorRole.Destination;
                if (id == explainMergeData.SrcCset)
                    changeset.ContributorRole |= ContributorRole.Incoming;
            }

            return layout;
        }
    }
}
