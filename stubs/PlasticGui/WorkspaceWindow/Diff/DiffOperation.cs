// Stands in for the GUI library's file diff operation: a workspace file against the revision it was loaded from, through the diff tool launcher.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class DiffOperation
    {
        /// <summary>
        /// The loaded revision (of the old path, for a move) goes to a temporary file; added
        /// files compare with nothing, deleted ones with nothing on the right.
        /// </summary>
        public static void DiffWorkspaceContent(
            WorkspaceInfo wkInfo,
            ChangeInfo change,
            ChangeInfo changedForMoved,
            IProgressControls progressControls,
            IToolLauncher diffLauncher,
            IToolLauncher imageDiffLauncher)
        {
            string left = null;
            string right = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    string basePath = change.OldPath ?? change.Path;
                    string tempDir = Path.Combine(Path.GetTempPath(), "diff-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(tempDir);

                    left = Path.Combine(tempDir, Path.GetFileName(basePath));
                    File.WriteAllBytes(left, GetLoadedContent(wkInfo, basePath));

                    right = change.Path;
                    if (!File.Exists(right))
                    {
                        right = Path.Combine(tempDir, "deleted", Path.GetFileName(change.Path));
                        Directory.CreateDirectory(Path.GetDirectoryName(right));
                        File.WriteAllBytes(right, new byte[0]);
                    }
                },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        if (progressControls != null)
                            progressControls.ShowError(waiter.Exception.Message);
                        else
                            ExceptionsHandler.HandleException(waiter.Exception);
                        return;
                    }

                    diffLauncher.Launch(null, string.Format(
                        "--left=\"{0}\" --right=\"{1}\" --leftname=\"{2}\" --rightname=\"{3}\"",
                        left, right,
                        PlasticLocalization.GetString(PlasticLocalization.Name.DiffLoadedRevisionName,
                            Path.GetFileName(change.OldPath ?? change.Path)),
                        change.Path), null);
                });
        }

        /// <summary>
        /// Each revision's content goes to a temporary file named after its path and changeset;
        /// a missing revision compares as empty. Incoming merges diff the same way.
        /// </summary>
        public static void DiffRevisions(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RevisionInfo leftRevision,
            RevisionInfo rightRevision,
            string leftPath,
            string rightPath,
            bool isIncomingMerge,
            IToolLauncher diffLauncher,
            IToolLauncher imageDiffLauncher)
        {
            string left = null;
            string right = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    string tempDir = Path.Combine(Path.GetTempPath(), "diff-" + Guid.NewGuid().ToString("N"));
                    left = WriteRevision(repSpec, leftRevision, Path.Combine(tempDir, "left"), leftPath);
                    right = WriteRevision(repSpec, rightRevision, Path.Combine(tempDir, "right"), rightPath);
                },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(waiter.Exception);
                        return;
                    }

                    diffLauncher.Launch(null, string.Format(
                        "--left=\"{0}\" --right=\"{1}\" --leftname=\"{2}\" --rightname=\"{3}\"",
                        left, right,
                        GetRevisionName(leftPath, leftRevision),
                        GetRevisionName(rightPath, rightRevision)), null);
                });
        }

        /// <summary>
        /// A workspace file's loaded revision against the one before it.
        /// </summary>
        public static void DiffWithPrevious(
            Items.DiffInfo diffInfo,
            IToolLauncher diffLauncher,
            IToolLauncher imageDiffLauncher)
        {
            if (diffInfo == null)
                return;

            DiffWithPrevious(
                diffInfo.WkInfo, diffInfo.RepSpec, diffInfo.Name, diffInfo.CmPath,
                0, 0, diffInfo.ChangesetId, null, diffLauncher, imageDiffLauncher);
        }

        /// <summary>
        /// A revision of the repository against the one before it: the item's content in the
        /// parent of the changeset that made the revision (nothing when the item was new there).
        /// The item is found by its id in that changeset when no path is given.
        /// </summary>
        public static void DiffWithPrevious(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            string name,
            string cmPath,
            long revisionId,
            long itemId,
            long changeset,
            IProgressControls progressControls,
            IToolLauncher diffLauncher,
            IToolLauncher imageDiffLauncher)
        {
            RevisionInfo previous = null;
            RevisionInfo current = null;
            string path = cmPath;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    RepositoryData data = Store.Load(repSpec);
                    ChangesetInfo changesetInfo = data.Changesets.Find(c => c.ChangesetId == changeset);
                    SortedDictionary<string, string> tree = data.Trees[changeset];

                    if (path == null)
                        path = tree.Keys.First(p => Revisions.GetItemId(p) == itemId);

                    current = new RevisionInfo { Hash = tree[path], ChangesetId = changeset };

                    SortedDictionary<string, string> parentTree;
                    string parentHash;
                    if (changesetInfo != null &&
                        data.Trees.TryGetValue(changesetInfo.ParentId, out parentTree) &&
                        parentTree.TryGetValue(path, out parentHash))
                        previous = new RevisionInfo { Hash = parentHash, ChangesetId =
                            Items.ExpandedTree.FindRevisionChangeset(data, changesetInfo.ParentId, path, parentHash).ChangesetId };
                },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        if (progressControls != null)
                            progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    DiffRevisions(wkInfo, repSpec, previous, current, path, path,
                        false, diffLauncher, imageDiffLauncher);
                });
        }

        /// <summary>
        /// The workspace file against the revision an update brings.
        /// </summary>
        public static void DiffYoursWithIncoming(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            RevisionInfo incomingRevision,
            string path,
            IToolLauncher diffLauncher,
            IToolLauncher imageDiffLauncher)
        {
            string incoming = null;
            string local = Workspaces.ToLocalPath(wkInfo.ClientPath, path);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    string tempDir = Path.Combine(Path.GetTempPath(), "diff-" + Guid.NewGuid().ToString("N"));
                    incoming = WriteRevision(mount.RepSpec, incomingRevision, tempDir, path);
                },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(waiter.Exception);
                        return;
                    }

                    diffLauncher.Launch(null, string.Format(
                        "--left=\"{0}\" --right=\"{1}\" --leftname=\"{2}\" --rightname=\"{3}\"",
                        local, incoming, local,
                        GetRevisionName(path, incomingRevision)), null);
                });
        }

        static string WriteRevision(
            RepositorySpec repSpec, RevisionInfo revision, string tempDir, string path)
        {
            string result = Path.Combine(tempDir, Path.GetFileName(path));
            Directory.CreateDirectory(tempDir);
            File.WriteAllBytes(result, revision == null || revision.Hash == null ?
                new byte[0] : Store.GetBlob(repSpec, revision.Hash));
            return result;
        }

        static string GetRevisionName(string path, RevisionInfo revision)
        {
            return revision == null ? path : string.Format("{0}@cs:{1}", path, revision.ChangesetId);
        }

        static byte[] GetLoadedContent(WorkspaceInfo wkInfo, string localPath)
        {
            string workspacePath = Workspaces.ToWorkspacePath(wkInfo.ClientPath, localPath);

            string hash;
            if (!Workspaces.GetMetadata(wkInfo).Files.TryGetValue(workspacePath, out hash) ||
                hash.Length == 0)
                return new byte[0];

            return Store.GetBlob(Workspaces.GetRepositorySpec(wkInfo), hash);
        }
    }
}
