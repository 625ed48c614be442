// Stand-in for the GUI library's client API: the calls the program makes to the server and
// to its workspaces.
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;
using Codice.Client.Common;

namespace PlasticGui
{
    public interface IPlasticAPI
    {
        List<WorkspaceInfo> GetAllWorkspaces();
        WorkspaceInfo[] GetAllWorkspacesArray();
        WorkspaceInfo GetWorkspaceFromPath(string path);
        void UpgradeWorkspaceMetadataAfterOrgUnificationNeeded(WorkspaceInfo wkInfo);
        WorkspaceInfo CreateWorkspace(string wkName, string wkPath, RepositorySpec repSpec);
        void RenameWorkspace(WorkspaceInfo wkInfo, string newName);
        void DeleteWorkspace(WorkspaceInfo wkInfo);
        List<RepositoryInfo> GetAllRepositories(string server);
        RepositoryInfo CreateRepository(string server, string repName);
        void RenameRepository(RepositorySpec repSpec, string newName);
        void DeleteRepository(RepositorySpec repSpec);
        RepositorySpec GetRepositorySpec(WorkspaceInfo wkInfo);
        RepositoryInfo GetRootRepositoryInfo(WorkspaceInfo wkInfo);
        RepositoryInfo GetRootRepositoryInfo(string path);
        RepositoryInfo GetRepositoryInfo(RepositorySpec repSpec);
        void SetSelector(
            WorkspaceInfo wkInfo, string selector, Codice.Client.BaseCommands.SetSelectorFlags flags);
        Codice.Utils.HashAlgorithmType GetRepositoryHashingAlgorithm(string server, long repId);
        BranchInfo GetWorkingBranch(WorkspaceInfo wkInfo);
        long GetWorkingChangeset(RepositorySpec repSpec, WorkspaceInfo wkInfo);
        long GetCurrentChangesetOnWorkspace(WorkspaceInfo wkInfo);
        BranchInfo GetMainBranch(RepositorySpec repSpec);
        BranchInfo GetBranchInfo(RepositorySpec repSpec, Guid branchGuid);
        BranchInfo GetBranchInfo(RepositorySpec repSpec, string branchName);
        BranchInfo GetBranchInfo(RepositoryInfo repInfo, long branchId);
        ChangesetInfo GetChangesetInfo(RepositorySpec repSpec, Guid changesetGuid);
        ChangesetInfo GetChangesetInfoFromId(RepositorySpec repSpec, long changesetId);
        RevisionInfo GetRevisionInfo(RepositorySpec repSpec, long revisionId);
        RevisionInfo GetRevisionInfoOnChangeset(RepositorySpec repSpec, long changesetId, string cmPath);
        MarkerInfo GetMarkerInfo(RepositorySpec repSpec, long labelId);
        Guid GetProjectGuid(RepositorySpec repSpec);
        QueryResult FindQuery(WorkspaceInfo wkInfo, string query);
        AttributeRealizationInfo[] GetAttributeRealizations(RepositorySpec repSpec, long objectId);
        void SetAttribute(RepositorySpec repSpec, long attributeId, long objectId, string value);
        void RemoveAttributeRealization(RepositorySpec repSpec, AttributeRealizationInfo realization);
        IIssueTrackerExtension GetIssueTracker(
            Codice.Client.BaseCommands.Config.IGlobalConfig globalConfig, RepositorySpec repSpec);
        IIssueTrackerExtension GetIssueTracker(
            Codice.Client.BaseCommands.Config.IGlobalConfig globalConfig, WorkspaceInfo wkInfo);
        List<Codice.Client.IssueTracker.PlasticTask> LoadTasks(
            Codice.Client.IssueTracker.IPlasticIssueTrackerExtension extension, List<string> taskIds);
        QueryResult FindQuery(RepositorySpec repSpec, string query);
        void UpdateObjectComment(RepositorySpec repSpec, RepObjectInfo repObject, string comment);
        void DeleteShelve(RepositorySpec repSpec, ChangesetInfo shelve);
        string ResolveServerFromUserInput(string server);
        bool IsCloud(string server);
        ResolvedUser GetCurrentUser(string server);
        string GetUserName(string server, SEID seid);
        List<ResolvedUser> GetUserNames(string server, List<SEID> seids);
        void SendLicense(string server, byte[] license);
        IDictionary<MountPoint, IList<PendingMergeLink>> GetPendingMergeLinks(WorkspaceInfo wkInfo);
        BrExLayout GetBranchExplorerLayout(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, FilterCollection filters,
            DisplayOptions displayOptions, WorkingObjectInfo workingObjectInfo, out BrExTree tree);
        BrExLayout GetBranchExplorerLayout(
            RepositorySpec repSpec, BrExTree tree, DisplayOptions displayOptions);
        BrExLayout GetBranchExplorerLayout(
            WorkspaceInfo wkInfo, PlasticGui.WorkspaceWindow.BranchExplorer.RepositoryExplainMergeData explainMergeData,
            DisplayOptions displayOptions, out BrExTree tree);
        void EditMergeRequestStatus(RepositorySpec repSpec, long reviewId, MergeRequestStatus status, long mergeChangesetId);
    }
}
