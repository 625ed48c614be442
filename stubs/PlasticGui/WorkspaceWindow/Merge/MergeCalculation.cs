// Stands in for the GUI library's merge calculation over the stand-in server: merging a changeset into a workspace's loaded changeset.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeCalculation
    {
        public long SourceChangesetId { get; private set; }
        public long DestinationChangesetId { get; private set; }
        public long AncestorChangesetId { get; private set; }
        public MergeChangesTree Tree { get; private set; }
        public RepositorySpec RepSpec { get; private set; }
        public EnumMergeType MergeType { get; private set; }
        public MergeSolvedFileConflicts SolvedFileConflicts { get; private set; }

        /// <summary>
        /// Nothing to merge: the source is already in the destination's history.
        /// </summary>
        public bool IsAlreadyMerged
        {
            get { return MergeType == EnumMergeType.Merge && AncestorChangesetId == SourceChangesetId; }
        }

        /// <summary>
        /// A merge takes the changes from the common ancestor (or the one the parameters give
        /// by hand); a cherry pick only the changeset's own changes, from its parent; a
        /// subtractive merge undoes them, going from the changeset back to its parent.
        /// </summary>
        public static MergeCalculation FromChangeset(
            WorkspaceInfo wkInfo, long sourceChangesetId, MergeDialogParameters parameters)
        {
            return FromChangeset(wkInfo, sourceChangesetId, -1, parameters);
        }

        /// <summary>
        /// A branch merges from its head, a label from the changeset it marks. With an interval
        /// start, only the changes after it up to the object's changeset come.
        /// </summary>
        public static MergeCalculation FromObject(
            WorkspaceInfo wkInfo,
            ObjectInfo objectInfo,
            ObjectInfo intervalStart,
            MergeDialogParameters parameters)
        {
            // a branch's head as it is now, not as when the caller read the branch
            BranchInfo branch = objectInfo as BranchInfo;
            if (branch != null)
                objectInfo = Store.Load(Workspaces.GetRepositorySpec(wkInfo)).Branches.Find(
                    b => b.Id == branch.Id) ?? branch;

            return FromChangeset(
                wkInfo,
                GetChangesetId(objectInfo),
                intervalStart == null ? -1 : GetChangesetId(intervalStart),
                parameters);
        }

        static long GetChangesetId(ObjectInfo objectInfo)
        {
            if (objectInfo is BranchInfo)
                return ((BranchInfo)objectInfo).Changeset;
            if (objectInfo is MarkerInfo)
                return ((MarkerInfo)objectInfo).Changeset;
            return ((ChangesetInfo)objectInfo).ChangesetId;
        }

        static MergeCalculation FromChangeset(
            WorkspaceInfo wkInfo,
            long sourceChangesetId,
            long intervalStartId,
            MergeDialogParameters parameters)
        {
            RepositorySpec repSpec = Workspaces.GetRepositorySpec(wkInfo);
            RepositoryData data = Store.Load(repSpec);
            long destinationId = Workspaces.GetMetadata(wkInfo).ChangesetId;
            EnumMergeType mergeType = parameters == null ? EnumMergeType.Merge : parameters.MergeType;
            long parentId = GetParent(data, sourceChangesetId);

            long ancestorId;
            long sourceTreeId = sourceChangesetId;
            ChangesetInfo shelve = mergeType == EnumMergeType.MergeShelve ?
                data.Shelves.Find(c => c.ChangesetId == sourceChangesetId) : null;
            if (shelve != null)
                ancestorId = shelve.ParentId;
            else if (mergeType == EnumMergeType.ChangesetSubtractive)
            {
                ancestorId = sourceChangesetId;
                sourceTreeId = intervalStartId >= 0 ? intervalStartId : parentId;
            }
            else if (intervalStartId >= 0)
                ancestorId = intervalStartId;
            else if (mergeType == EnumMergeType.ChangesetCherryPick)
                ancestorId = parentId;
            else if (parameters != null && parameters.Strategy == MergeStrategy.UBaseMerge &&
                parameters.AncestorSpec != null)
                ancestorId = parameters.AncestorSpec.csNumber;
            else
                ancestorId = Merges.FindCommonAncestor(data, sourceChangesetId, destinationId);

            MergeCalculation result = new MergeCalculation();
            result.RepSpec = repSpec;
            result.MergeType = mergeType;
            result.SourceChangesetId = sourceChangesetId;
            result.DestinationChangesetId = destinationId;
            result.AncestorChangesetId = ancestorId;
            result.SolvedFileConflicts = new MergeSolvedFileConflicts();
            result.Tree = new MergeChangesTree(
                Merges.Calculate(
                    Merges.GetTree(data, ancestorId),
                    shelve != null ? GetShelveTree(data, shelve) : Merges.GetTree(data, sourceTreeId),
                    Merges.GetTree(data, destinationId),
                    shelve != null ? new Dictionary<string, string>() : Merges.GetMoves(data, ancestorId, sourceTreeId),
                    Merges.GetMoves(data, ancestorId, destinationId)),
                repSpec,
                data.Changesets.Find(c => c.ChangesetId == ancestorId),
                shelve ?? data.Changesets.Find(c => c.ChangesetId == sourceTreeId),
                data.Changesets.Find(c => c.ChangesetId == destinationId),
                result.SolvedFileConflicts);
            return result;
        }

        // A shelve keeps only what it changed over the changeset it was shelved from.
        static SortedDictionary<string, string> GetShelveTree(RepositoryData data, ChangesetInfo shelve)
        {
            SortedDictionary<string, string> result = new SortedDictionary<string, string>(
                Merges.GetTree(data, shelve.ParentId), StringComparer.Ordinal);

            foreach (KeyValuePair<string, string> entry in data.ShelveTrees[shelve.ChangesetId])
            {
                if (entry.Value == Workspaces.DELETED)
                    result.Remove(entry.Key);
                else
                    result[entry.Key] = entry.Value;
            }

            return result;
        }

        static long GetParent(RepositoryData data, long changesetId)
        {
            ChangesetInfo changeset = data.Changesets.Find(c => c.ChangesetId == changesetId);
            return changeset == null ? -1 : changeset.ParentId;
        }

        /// <summary>
        /// Brings the merge into the workspace as pending changes: the changes to apply are
        /// written, each file conflict takes the chosen contributor or goes to the merge tool
        /// (with base, source and destination in temporary files and the workspace file as the
        /// result), and the merge link waits for the next checkin. Directory conflicts and file
        /// conflicts the tool left unsaved stay as they are; the solved ones are recorded.
        /// </summary>
        public void Process(
            WorkspaceInfo wkInfo,
            IToolLauncher toolLauncher,
            MergeContributorType contributor,
            MergeSolvedFileConflicts solvedFileConflicts)
        {
            Process(wkInfo, toolLauncher, contributor, solvedFileConflicts, null);
        }

        /// <summary>
        /// With paths, only those entries are processed.
        /// </summary>
        public void Process(
            WorkspaceInfo wkInfo,
            IToolLauncher toolLauncher,
            MergeContributorType contributor,
            MergeSolvedFileConflicts solvedFileConflicts,
            ICollection<string> onlyPaths)
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(wkInfo);

            foreach (MergeChangesCategory category in Tree.Categories)
            {
                foreach (MergeChangeInfo change in category.Changes)
                {
                    MergeItem item = change.Item;
                    if (onlyPaths != null && !onlyPaths.Contains(item.Path))
                        continue;
                    string localPath = Workspaces.ToLocalPath(wkInfo.ClientPath, item.Path);

                    switch (category.CategoryType)
                    {
                        case MergeChangesCategory.Type.NewCheckedIn:
                            WriteContent(localPath, item.SourceHash);
                            if (!metadata.Added.Contains(item.Path))
                                metadata.Added.Add(item.Path);
                            break;
                        case MergeChangesCategory.Type.ModifiedCheckedIn:
                            WriteContent(localPath, item.SourceHash);
                            CheckOut(metadata, item.Path);
                            break;
                        case MergeChangesCategory.Type.DeletedCheckedIn:
                            if (File.Exists(localPath))
                                File.Delete(localPath);
                            break;
                        case MergeChangesCategory.Type.FileConflicts:
                            if (solvedFileConflicts.IsSolved(item.Path))
                                break;
                            solvedFileConflicts.SetCurrentConflict(change);
                            bool isSolved = ResolveFileConflict(item, localPath, toolLauncher, contributor);
                            solvedFileConflicts.SetCurrentConflict(null);
                            if (isSolved)
                            {
                                CheckOut(metadata, item.Path);
                                solvedFileConflicts.SetSolved(item.Path);
                            }
                            break;
                    }
                }
            }

            // Applying a shelve leaves no merge link: a shelve is not a changeset of the history.
            if (MergeType != EnumMergeType.MergeShelve &&
                !metadata.PendingMergeLinks.Exists(l => l.SourceChangesetId == SourceChangesetId))
                metadata.PendingMergeLinks.Add(new MergeLinkData
                {
                    SourceChangesetId = SourceChangesetId,
                    Type = GetLinkType(MergeType)
                });

            metadata.Save(wkInfo.ClientPath);
        }

        /// <summary>
        /// Keeping the source brings its operation into the workspace (its content, its move,
        /// or the deletion); keeping the destination leaves the workspace as it is; a rename moves the
        /// destination's item to the new name beside it and brings the source's under the old
        /// one. Skipped conflicts stay pending.
        /// </summary>
        public void ResolveDirectoryConflicts(
            WorkspaceInfo wkInfo, List<DirectoryConflictResolutionData> resolutions)
        {
            foreach (DirectoryConflictResolutionData resolution in resolutions)
            {
                if (resolution.Action == DirectoryConflictResolveActions.Skip ||
                    resolution.Conflict.IsResolved())
                    continue;

                MergeItem item = resolution.Conflict.Item;
                string localPath = Workspaces.ToLocalPath(wkInfo.ClientPath, item.Path);

                if (resolution.Action == DirectoryConflictResolveActions.Rename)
                {
                    // The stand-in keeps no item identities, so the destination's item goes to
                    // the new name as a copy and the source's takes the old one.
                    string renamedPath = Path.Combine(Path.GetDirectoryName(localPath), resolution.RenameValue);
                    File.Copy(localPath, renamedPath);
                    Workspaces.Add(wkInfo, new[] { renamedPath });
                    KeepSource(wkInfo, item, localPath);
                }
                else if (resolution.Action == DirectoryConflictResolveActions.KeepSource)
                {
                    KeepSource(wkInfo, item, localPath);
                }

                resolution.Conflict.SetResolved();
            }
        }

        void KeepSource(WorkspaceInfo wkInfo, MergeItem item, string localPath)
        {
            // An item both moved goes where the source moved it.
            string destinationLocalPath = item.DestinationPath == null ? null :
                Workspaces.ToLocalPath(wkInfo.ClientPath, item.DestinationPath);
            if (destinationLocalPath != null && File.Exists(destinationLocalPath))
            {
                Workspaces.Move(wkInfo, destinationLocalPath, localPath);
                WriteContent(localPath, item.SourceHash);
                return;
            }

            if (item.SourceHash == null)
            {
                if (File.Exists(localPath))
                    File.Delete(localPath);
                return;
            }

            bool existed = File.Exists(localPath);
            WriteContent(localPath, item.SourceHash);

            if (!existed)
            {
                Workspaces.Add(wkInfo, new[] { localPath });
                return;
            }

            WorkspaceMetadata metadata = Workspaces.GetMetadata(wkInfo);
            CheckOut(metadata, item.Path);
            metadata.Save(wkInfo.ClientPath);
        }

        static string GetLinkType(EnumMergeType mergeType)
        {
            switch (mergeType)
            {
                case EnumMergeType.ChangesetCherryPick:
                case EnumMergeType.IntervalCherryPick:
                    return Merges.CHERRYPICK_LINK;
                case EnumMergeType.ChangesetSubtractive:
                    return Merges.SUBTRACTIVE_LINK;
                default:
                    return Merges.MERGE_LINK;
            }
        }

        bool ResolveFileConflict(
            MergeItem item, string localPath, IToolLauncher toolLauncher, MergeContributorType contributor)
        {
            if (contributor == MergeContributorType.Destination)
                return true;

            if (contributor == MergeContributorType.Source)
            {
                WriteContent(localPath, item.SourceHash);
                return true;
            }

            string tempDir = Path.Combine(Path.GetTempPath(), "merge-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            string name = Path.GetFileName(localPath);
            string baseFile = WriteTemp(tempDir, "base", name, item.BaseHash);
            string sourceFile = WriteTemp(tempDir, "source", name, item.SourceHash);
            string destinationFile = WriteTemp(tempDir, "destination", name, item.DestinationHash);

            // The tool writes the result over the workspace file, so it only counts once the
            // file was written after the tool started.
            DateTime before = File.GetLastWriteTimeUtc(localPath);
            bool launched = toolLauncher.Launch(null, string.Format(
                "--base=\"{0}\" --left=\"{1}\" --right=\"{2}\" --result=\"{3}\" " +
                "--basename=\"{4}\" --leftname=\"{5}\" --rightname=\"{6}\" --automatic",
                baseFile, sourceFile, destinationFile, localPath,
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangesetTitle, AncestorChangesetId),
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangesetTitle, SourceChangesetId),
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangesetTitle, DestinationChangesetId)),
                null);

            return launched && File.GetLastWriteTimeUtc(localPath) > before;
        }

        string WriteTemp(string tempDir, string side, string name, string hash)
        {
            string path = Path.Combine(tempDir, side, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, hash == null ? new byte[0] : Store.GetBlob(RepSpec, hash));
            return path;
        }

        void WriteContent(string localPath, string hash)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            File.WriteAllBytes(localPath, Store.GetBlob(RepSpec, hash));
        }

        static void CheckOut(WorkspaceMetadata metadata, string workspacePath)
        {
            if (!metadata.CheckedOut.Contains(workspacePath))
                metadata.CheckedOut.Add(workspacePath);
        }
    }
}
