// Stand-in for the client library's workspace status: compares a workspace folder with its
// metadata through the stand-in server and returns the pending changes the options ask for.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using StandInServer;

namespace Codice.Client.Commands
{
    [Flags]
    public enum WorkspaceStatusOptions
    {
        None = 0,
        Changed = 1,
        Private = 2,
        Deleted = 4,
        Ignored = 8,
        FindMoved = 16,
        Locks = 32,
        LocksInfo = 64,
        LogPendingChanges = 128,
        ViewCloaked = 256,
        ShowHiddenChanges = 512
    }

    public class MovedMatchingOptions
    {
        public double AllowedChangesPerUnit = 0.2;
        public bool bBinMatchingOnlySameExtension = true;
        public bool bTxtMatchingOnlySameExtension = true;
        public bool bPreferSameNameMatch = true;
    }

    public class WorkspaceStatusResult
    {
        public List<ChangeInfo> Changes { get; set; }
    }

    public static class GetStatus
    {
        // What the user chose in the pending changes options, else the built-in set.
        public static WorkspaceStatusOptions DefaultOptions()
        {
            return PlasticGui.WorkspaceWindow.PendingChanges.PendingChangesOptions.GetWorkspaceStatusOptions();
        }

        internal const WorkspaceStatusOptions BUILT_IN_OPTIONS =
            WorkspaceStatusOptions.Changed | WorkspaceStatusOptions.Private
            | WorkspaceStatusOptions.Deleted | WorkspaceStatusOptions.FindMoved
            | WorkspaceStatusOptions.Locks;

        public static WorkspaceStatusResult ForWorkspace(
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options,
            MovedMatchingOptions movedMatchingOptions)
        {
            List<WorkspaceChange> changes = Workspaces.GetStatus(wkInfo);

            if ((options & WorkspaceStatusOptions.FindMoved) != 0 && movedMatchingOptions != null)
                Workspaces.DetectMoves(
                    wkInfo,
                    changes,
                    movedMatchingOptions.AllowedChangesPerUnit,
                    movedMatchingOptions.bBinMatchingOnlySameExtension,
                    movedMatchingOptions.bTxtMatchingOnlySameExtension,
                    movedMatchingOptions.bPreferSameNameMatch);

            List<ChangeInfo> result = new List<ChangeInfo>();
            RepositorySpec repSpec = Workspaces.GetRepositorySpec(wkInfo);
            WorkspaceMetadata metadata = Workspaces.GetMetadata(wkInfo);
            RepositoryData data = Store.Load(repSpec);
            List<string> hiddenRules = (options & WorkspaceStatusOptions.ShowHiddenChanges) != 0
                ? new List<string>() : Workspaces.LoadRules(wkInfo.ClientPath, "hidden_changes.conf");

            foreach (WorkspaceChange change in changes)
            {
                if (!IsShown(change.Type, options))
                    continue;

                // changes the hidden changes rules name stay out of the list
                if ((change.Type & (WorkspaceChangeType.Changed | WorkspaceChangeType.CheckedOut)) != 0
                    && Workspaces.IsIgnored(change.Path, hiddenRules))
                    continue;

                result.Add(new ChangeInfo
                {
                    Path = Workspaces.ToLocalPath(wkInfo.ClientPath, change.Path),
                    OldPath = change.OldPath == null
                        ? null : Workspaces.ToLocalPath(wkInfo.ClientPath, change.OldPath),
                    ChangeTypes = (ChangeTypes)(int)change.Type,
                    RepositorySpec = repSpec,
                    RevInfo = GetLoadedRevision(data, metadata, change.OldPath ?? change.Path)
                });
            }

            return new WorkspaceStatusResult { Changes = result };
        }

        static RevisionInfo GetLoadedRevision(
            RepositoryData data, WorkspaceMetadata metadata, string path)
        {
            if (!metadata.Files.ContainsKey(path))
                return null;

            RevisionInfo result = Revisions.Get(data, metadata.ChangesetId, path);

            if (result != null && metadata.BinaryFiles.Contains(path))
                result.Type = EnumRevisionType.enBinaryFile;

            return result;
        }

        static bool IsShown(WorkspaceChangeType type, WorkspaceStatusOptions options)
        {
            if ((type & WorkspaceChangeType.Private) != 0)
                return (options & WorkspaceStatusOptions.Private) != 0;

            if ((type & WorkspaceChangeType.Ignored) != 0)
                return (options & WorkspaceStatusOptions.Ignored) != 0;

            if ((type & WorkspaceChangeType.Deleted) != 0)
                return (options & WorkspaceStatusOptions.Deleted) != 0;

            if (type == WorkspaceChangeType.Changed)
                return (options & WorkspaceStatusOptions.Changed) != 0;

            return true;
        }
    }
}
