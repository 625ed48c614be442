// Stand-in for the client library's workspace status: compares a workspace folder with its
// metadata through the stand-in server and returns the pending changes the options ask for.
using System;
using System.Collections.Generic;
using System.IO;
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
        public static WorkspaceStatusOptions DefaultOptions()
        {
            return WorkspaceStatusOptions.Changed | WorkspaceStatusOptions.Private
                | WorkspaceStatusOptions.Deleted | WorkspaceStatusOptions.FindMoved
                | WorkspaceStatusOptions.Locks;
        }

        public static WorkspaceStatusResult ForWorkspace(
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options,
            MovedMatchingOptions movedMatchingOptions)
        {
            List<WorkspaceChange> changes = Workspaces.GetStatus(wkInfo);

            if ((options & WorkspaceStatusOptions.FindMoved) != 0 && movedMatchingOptions != null)
                MatchMoves(wkInfo, changes, movedMatchingOptions);

            List<ChangeInfo> result = new List<ChangeInfo>();

            foreach (WorkspaceChange change in changes)
            {
                if (!IsShown(change.Type, options))
                    continue;

                result.Add(new ChangeInfo
                {
                    Path = Workspaces.ToLocalPath(wkInfo.ClientPath, change.Path),
                    OldPath = change.OldPath == null
                        ? null : Workspaces.ToLocalPath(wkInfo.ClientPath, change.OldPath),
                    ChangeTypes = (ChangeTypes)(int)change.Type
                });
            }

            return new WorkspaceStatusResult { Changes = result };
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

        // A deleted file and a private file are one move when their contents match within the
        // allowed share of changed lines.
        static void MatchMoves(
            WorkspaceInfo wkInfo, List<WorkspaceChange> changes, MovedMatchingOptions options)
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(wkInfo);
            RepositorySpec repSpec = Workspaces.GetRepositorySpec(wkInfo);

            List<WorkspaceChange> privates = changes
                .Where(c => c.Type == WorkspaceChangeType.Private).ToList();

            foreach (WorkspaceChange deleted in changes
                .Where(c => c.Type == WorkspaceChangeType.Deleted).ToList())
            {
                string[] oldLines = ReadLines(Store.GetBlob(repSpec, metadata.Files[deleted.Path]));

                IEnumerable<WorkspaceChange> candidates = privates.Where(p =>
                    !IsExtensionRequired(oldLines, options)
                    || Path.GetExtension(p.Path) == Path.GetExtension(deleted.Path));

                if (options.bPreferSameNameMatch)
                    candidates = candidates.OrderBy(p =>
                        Path.GetFileName(p.Path) == Path.GetFileName(deleted.Path) ? 0 : 1);

                WorkspaceChange match = candidates.FirstOrDefault(p => IsSimilar(
                    oldLines,
                    metadata.Files[deleted.Path],
                    Workspaces.ToLocalPath(wkInfo.ClientPath, p.Path),
                    options.AllowedChangesPerUnit));

                if (match == null)
                    continue;

                privates.Remove(match);
                changes.Remove(match);
                deleted.OldPath = deleted.Path;
                deleted.Path = match.Path;
                deleted.Type = WorkspaceChangeType.Moved;
            }
        }

        static bool IsExtensionRequired(string[] lines, MovedMatchingOptions options)
        {
            return lines == null ? options.bBinMatchingOnlySameExtension : options.bTxtMatchingOnlySameExtension;
        }

        static bool IsSimilar(
            string[] oldLines, string oldHash, string newFile, double allowedChangesPerUnit)
        {
            if (oldLines == null)
                return Store.HashFile(newFile) == oldHash;

            string[] newLines = ReadLines(File.ReadAllBytes(newFile));

            if (newLines == null)
                return false;

            int total = Math.Max(oldLines.Length, newLines.Length);

            if (total == 0)
                return true;

            HashSet<string> newSet = new HashSet<string>(newLines);
            int changed = oldLines.Count(l => !newSet.Contains(l)) + Math.Abs(newLines.Length - oldLines.Length);
            return (double)changed / total <= allowedChangesPerUnit;
        }

        // null for binary content
        static string[] ReadLines(byte[] content)
        {
            if (Array.IndexOf(content, (byte)0) >= 0)
                return null;

            return System.Text.Encoding.UTF8.GetString(content).Split('\n');
        }
    }
}
