// Stand-in server: workspaces, a list in the user config folder and a metadata folder in each
// workspace; status, checkin, update, switch, undo, shelve and apply-shelve on the folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Utils;

namespace StandInServer
{
    public static class Workspaces
    {
        public static List<WorkspaceInfo> GetAll()
        {
            string file = GetListFile();

            if (!File.Exists(file))
                return new List<WorkspaceInfo>();

            return JsonSerializer.Deserialize<List<WorkspaceInfo>>(File.ReadAllText(file));
        }

        public static WorkspaceInfo Create(string name, string path, RepositorySpec repSpec)
        {
            path = Path.GetFullPath(path);

            List<WorkspaceInfo> all = GetAll();

            if (all.Any(w => w.Name == name))
                throw new CmClientException("The workspace '{0}' already exists.", name);

            if (WorkspaceMetadata.Exists(path))
                throw new CmClientException("The folder '{0}' is already a workspace.", path);

            RepositoryData data = Store.Load(repSpec);
            BranchInfo main = Repository.GetBranch(data, "/main");

            Directory.CreateDirectory(path);

            WorkspaceMetadata metadata = new WorkspaceMetadata
            {
                Server = repSpec.Server,
                Repository = repSpec.Name,
                BranchName = main.Name,
                ChangesetId = -1
            };
            metadata.Save(path);

            WorkspaceInfo result = new WorkspaceInfo(name, path) { Id = Guid.NewGuid() };
            all.Add(result);
            SaveList(all);

            UpdateTo(result, main.Name, main.Changeset);
            return result;
        }

        public static void Rename(WorkspaceInfo wkInfo, string newName)
        {
            List<WorkspaceInfo> all = GetAll();

            if (all.Any(w => w.Name == newName))
                throw new CmClientException("The workspace '{0}' already exists.", newName);

            WorkspaceInfo entry = all.First(w => w.Equals(wkInfo));
            entry.Name = newName;
            wkInfo.Name = newName;
            SaveList(all);
        }

        // Unregisters the workspace and removes its metadata; the files stay on disk.
        public static void Delete(WorkspaceInfo wkInfo)
        {
            List<WorkspaceInfo> all = GetAll();
            all.RemoveAll(w => w.Equals(wkInfo));
            SaveList(all);

            WorkspaceMetadata.Delete(wkInfo.ClientPath);
        }

        public static WorkspaceInfo FindFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);

            foreach (WorkspaceInfo wkInfo in GetAll())
            {
                string root = Path.GetFullPath(wkInfo.ClientPath).TrimEnd(Path.DirectorySeparatorChar);

                if (fullPath == root || fullPath.StartsWith(root + Path.DirectorySeparatorChar))
                    return wkInfo;
            }

            return null;
        }

        public static WorkspaceMetadata GetMetadata(WorkspaceInfo wkInfo)
        {
            if (!WorkspaceMetadata.Exists(wkInfo.ClientPath))
                throw new CmClientException("'{0}' is not in a workspace.", wkInfo.ClientPath);

            return WorkspaceMetadata.Load(wkInfo.ClientPath);
        }

        public static RepositorySpec GetRepositorySpec(WorkspaceInfo wkInfo)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);
            return RepositorySpec.BuildFromNameAndResolvedServer(metadata.Repository, metadata.Server);
        }

        public static List<WorkspaceChange> GetStatus(WorkspaceInfo wkInfo)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);
            string root = wkInfo.ClientPath;

            List<WorkspaceChange> result = new List<WorkspaceChange>();
            HashSet<string> onDisk = new HashSet<string>(ListFiles(root), StringComparer.Ordinal);
            Dictionary<string, string> moveBySource = metadata.Moves.ToDictionary(
                m => m.Source, m => m.Destination);
            HashSet<string> moveDestinations = new HashSet<string>(
                metadata.Moves.Select(m => m.Destination));

            foreach (KeyValuePair<string, string> loaded in metadata.Files)
            {
                string path = loaded.Key;
                bool bIsCheckedOut = metadata.CheckedOut.Contains(path);

                if (moveBySource.ContainsKey(path))
                {
                    result.Add(new WorkspaceChange
                    {
                        Path = moveBySource[path],
                        OldPath = path,
                        Type = WorkspaceChangeType.Moved
                    });
                    continue;
                }

                if (!onDisk.Contains(path))
                {
                    result.Add(new WorkspaceChange { Path = path, Type = WorkspaceChangeType.Deleted });
                    continue;
                }

                WorkspaceChangeType type = WorkspaceChangeType.None;

                if (bIsCheckedOut)
                    type |= WorkspaceChangeType.CheckedOut;

                if (Store.HashFile(ToLocalPath(root, path)) != loaded.Value)
                    type |= WorkspaceChangeType.Changed;

                if (type != WorkspaceChangeType.None)
                    result.Add(new WorkspaceChange { Path = path, Type = type });
            }

            List<string> ignoreRules = LoadRules(root, "ignore.conf");

            foreach (string path in onDisk.OrderBy(p => p, StringComparer.Ordinal))
            {
                if (metadata.Files.ContainsKey(path) || moveDestinations.Contains(path))
                    continue;

                // an xlink's files belong to its target repository
                if (metadata.Xlinks.Any(x => path.StartsWith(x.Path + "/", StringComparison.Ordinal)))
                    continue;

                WorkspaceChangeType type = metadata.Added.Contains(path)
                    ? WorkspaceChangeType.Added
                    : IsIgnored(path, ignoreRules)
                        ? WorkspaceChangeType.Ignored
                        : WorkspaceChangeType.Private;

                result.Add(new WorkspaceChange { Path = path, Type = type });
            }

            return result;
        }

        // A deleted file and a private file are one move when their contents match within the
        // allowed share of changed lines.
        public static void DetectMoves(
            WorkspaceInfo wkInfo,
            List<WorkspaceChange> changes,
            double allowedChangesPerUnit,
            bool bBinMatchingOnlySameExtension,
            bool bTxtMatchingOnlySameExtension,
            bool bPreferSameNameMatch)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);
            RepositorySpec repSpec = GetRepositorySpec(wkInfo);

            List<WorkspaceChange> privates = changes
                .Where(c => c.Type == WorkspaceChangeType.Private).ToList();

            foreach (WorkspaceChange deleted in changes
                .Where(c => c.Type == WorkspaceChangeType.Deleted).ToList())
            {
                string[] oldLines = ReadLines(Store.GetBlob(repSpec, metadata.Files[deleted.Path]));

                IEnumerable<WorkspaceChange> candidates = privates.Where(p =>
                    !(oldLines == null ? bBinMatchingOnlySameExtension : bTxtMatchingOnlySameExtension)
                    || Path.GetExtension(p.Path) == Path.GetExtension(deleted.Path));

                if (bPreferSameNameMatch)
                    candidates = candidates.OrderBy(p =>
                        Path.GetFileName(p.Path) == Path.GetFileName(deleted.Path) ? 0 : 1);

                WorkspaceChange match = candidates.FirstOrDefault(p => IsSimilar(
                    oldLines,
                    metadata.Files[deleted.Path],
                    ToLocalPath(wkInfo.ClientPath, p.Path),
                    allowedChangesPerUnit));

                if (match == null)
                    continue;

                privates.Remove(match);
                changes.Remove(match);
                deleted.OldPath = deleted.Path;
                deleted.Path = match.Path;
                deleted.Type = WorkspaceChangeType.Moved;
            }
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

        public static void Add(WorkspaceInfo wkInfo, IEnumerable<string> localPaths)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);

            foreach (string localPath in localPaths)
            {
                foreach (string path in ExpandToFiles(wkInfo.ClientPath, localPath))
                {
                    if (!metadata.Files.ContainsKey(path) && !metadata.Added.Contains(path))
                        metadata.Added.Add(path);
                }
            }

            metadata.Save(wkInfo.ClientPath);
        }

        public static void Checkout(WorkspaceInfo wkInfo, IEnumerable<string> localPaths)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);
            List<string> checkedOut = new List<string>();

            foreach (string path in localPaths.Select(p => ToWorkspacePath(wkInfo.ClientPath, p)))
            {
                if (metadata.Files.ContainsKey(path) && !metadata.CheckedOut.Contains(path))
                {
                    metadata.CheckedOut.Add(path);
                    checkedOut.Add(path);
                }
            }

            metadata.Save(wkInfo.ClientPath);
            LockByRules(wkInfo, metadata.BranchName, checkedOut);
        }

        // A checked-out file that a lock rule of the repository matches (as an ignore rule
        // matches) gets locked for the user, unless it is locked already.
        static void LockByRules(WorkspaceInfo wkInfo, string branchName, List<string> paths)
        {
            RepositorySpec repSpec = GetRepositorySpec(wkInfo);

            if (paths.Count == 0 || Store.Load(repSpec).LockRules.Count == 0)
                return;

            Store.Update(repSpec, data =>
            {
                foreach (string path in paths)
                {
                    if (!IsIgnored(path, data.LockRules) || data.Locks.Exists(l => l.Path == path))
                        continue;

                    data.Locks.Add(new LockData
                    {
                        Path = path,
                        Owner = ClientConfiguration.GetUser(),
                        BranchName = branchName,
                        WorkspaceName = wkInfo.Name,
                        Date = DateTime.Now
                    });
                }
                return paths.Count;
            });
        }

        // Moves a loaded file on disk and keeps the move as a pending change.
        public static void Move(WorkspaceInfo wkInfo, string srcLocalPath, string dstLocalPath)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);
            string src = ToWorkspacePath(wkInfo.ClientPath, srcLocalPath);
            string dst = ToWorkspacePath(wkInfo.ClientPath, dstLocalPath);

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dstLocalPath)));
            File.Move(srcLocalPath, dstLocalPath);

            if (metadata.Added.Remove(src))
            {
                metadata.Added.Add(dst);
            }
            else if (metadata.Files.ContainsKey(src))
            {
                metadata.Moves.RemoveAll(m => m.Source == src);
                metadata.Moves.Add(new MoveData { Source = src, Destination = dst });
            }
            else
            {
                MoveData previous = metadata.Moves.FirstOrDefault(m => m.Destination == src);

                if (previous != null)
                    previous.Destination = dst;
            }

            metadata.Save(wkInfo.ClientPath);
        }

        // Checks in the given changes (all controlled changes when null) as a new changeset on the
        // workspace's branch. Private files named in the list are added first.
        public static ChangesetInfo Checkin(
            WorkspaceInfo wkInfo, IList<string> localPaths, string comment)
        {
            return Commit(wkInfo, localPaths, comment, false);
        }

        public static ChangesetInfo Shelve(
            WorkspaceInfo wkInfo, IList<string> localPaths, string comment)
        {
            return Commit(wkInfo, localPaths, comment, true);
        }

        public static List<string> Update(WorkspaceInfo wkInfo)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);
            RepositoryData data = Store.Load(
                RepositorySpec.BuildFromNameAndResolvedServer(metadata.Repository, metadata.Server));

            BranchInfo branch = Repository.GetBranch(data, metadata.BranchName);
            return UpdateTo(wkInfo, branch.Name, branch.Changeset);
        }

        public static List<string> SwitchToBranch(WorkspaceInfo wkInfo, string branchName)
        {
            RepositoryData data = Store.Load(GetRepositorySpec(wkInfo));
            BranchInfo branch = Repository.GetBranch(data, branchName);
            return UpdateTo(wkInfo, branch.Name, branch.Changeset);
        }

        public static List<string> SwitchToChangeset(WorkspaceInfo wkInfo, long changesetId)
        {
            RepositoryData data = Store.Load(GetRepositorySpec(wkInfo));
            ChangesetInfo changeset = Repository.GetChangeset(data, changesetId);
            return UpdateTo(wkInfo, changeset.BranchName, changeset.ChangesetId);
        }

        public static List<string> SwitchToLabel(WorkspaceInfo wkInfo, string labelName)
        {
            RepositoryData data = Store.Load(GetRepositorySpec(wkInfo));
            MarkerInfo label = data.Labels.FirstOrDefault(l => l.Name == labelName);

            if (label == null)
                throw new CmClientException("The label '{0}' does not exist.", labelName);

            return SwitchToChangeset(wkInfo, label.Changeset);
        }

        // Undoes the given pending changes (all when null): changed, checked-out and deleted
        // files get their loaded content back, moves go back, added files become private.
        public static void Undo(WorkspaceInfo wkInfo, IList<string> localPaths)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);
            RepositorySpec repSpec = GetRepositorySpec(wkInfo);
            string root = wkInfo.ClientPath;

            List<WorkspaceChange> status = GetStatus(wkInfo);
            DetectMoves(wkInfo, status, 0.2, true, true, true);

            List<WorkspaceChange> undone = Select(status, root, localPaths).ToList();
            foreach (WorkspaceChange change in undone)
            {
                if (!change.IsControlled)
                    continue;

                if ((change.Type & WorkspaceChangeType.Added) != 0)
                {
                    metadata.Added.Remove(change.Path);
                    continue;
                }

                if ((change.Type & WorkspaceChangeType.Moved) != 0)
                {
                    File.Delete(ToLocalPath(root, change.Path));
                    metadata.Moves.RemoveAll(m => m.Source == change.OldPath);
                    WriteFile(repSpec, root, change.OldPath, metadata.Files[change.OldPath]);
                    continue;
                }

                metadata.CheckedOut.Remove(change.Path);
                WriteFile(repSpec, root, change.Path, metadata.Files[change.Path]);
            }

            // With every change undone, no merge is in progress.
            if (status.All(c => !c.IsControlled || undone.Contains(c)))
                metadata.PendingMergeLinks.Clear();

            metadata.Save(root);
        }

        public static void ApplyShelve(WorkspaceInfo wkInfo, long shelveId)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);
            RepositorySpec repSpec = GetRepositorySpec(wkInfo);
            RepositoryData data = Store.Load(repSpec);

            SortedDictionary<string, string> shelveTree;

            if (!data.ShelveTrees.TryGetValue(shelveId, out shelveTree))
                throw new CmClientException("The shelve '{0}' does not exist.", shelveId);

            foreach (KeyValuePair<string, string> entry in shelveTree)
            {
                if (entry.Value == DELETED)
                {
                    File.Delete(ToLocalPath(wkInfo.ClientPath, entry.Key));
                    continue;
                }

                WriteFile(repSpec, wkInfo.ClientPath, entry.Key, entry.Value);

                if (!metadata.Files.ContainsKey(entry.Key) && !metadata.Added.Contains(entry.Key))
                    metadata.Added.Add(entry.Key);
            }

            metadata.Save(wkInfo.ClientPath);
        }

        public static void SaveChangelist(
            WorkspaceInfo wkInfo, string oldName, string name, string description, bool bIsPersistent)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);

            if (name != oldName && metadata.Changelists.Exists(c => c.Name == name))
                throw new CmClientException("The changelist '{0}' already exists.", name);

            ChangelistData changelist = metadata.Changelists.Find(c => c.Name == oldName);

            if (changelist == null)
            {
                changelist = new ChangelistData();
                metadata.Changelists.Add(changelist);
            }

            changelist.Name = name;
            changelist.Description = description;
            changelist.IsPersistent = bIsPersistent;
            metadata.Save(wkInfo.ClientPath);
        }

        // A change belongs to one changelist at most; moving it takes it out of the one it was in.
        public static void MoveToChangelist(
            WorkspaceInfo wkInfo, IEnumerable<string> localPaths, string changelistName)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);
            ChangelistData target = metadata.Changelists.Find(c => c.Name == changelistName);

            if (target == null)
                throw new CmClientException("The changelist '{0}' does not exist.", changelistName);

            foreach (string path in localPaths.Select(p => ToWorkspacePath(wkInfo.ClientPath, p)))
            {
                foreach (ChangelistData changelist in metadata.Changelists)
                    changelist.Paths.Remove(path);

                target.Paths.Add(path);
            }

            metadata.Save(wkInfo.ClientPath);
        }

        public static string ToWorkspacePath(string root, string localPath)
        {
            string relative = Path.GetRelativePath(root, Path.GetFullPath(localPath));

            if (relative == ".")
                return "/";

            return "/" + relative.Replace(Path.DirectorySeparatorChar, '/');
        }

        public static string ToLocalPath(string root, string workspacePath)
        {
            return Path.Combine(root, workspacePath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        static ChangesetInfo Commit(
            WorkspaceInfo wkInfo, IList<string> localPaths, string comment, bool bIsShelve)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);
            RepositorySpec repSpec = GetRepositorySpec(wkInfo);
            string root = wkInfo.ClientPath;

            List<WorkspaceChange> changes = Select(GetStatus(wkInfo), root, localPaths)
                .Where(c => c.Type != WorkspaceChangeType.Ignored)
                .Where(c => localPaths != null || c.IsControlled)
                .Where(c => c.Type != WorkspaceChangeType.CheckedOut || bIsShelve == false)
                .ToList();

            if (changes.Count == 0)
                throw new CmClientException("There are no changes to {0}.", bIsShelve ? "shelve" : "checkin");

            // contents go to the store first, outside its lock
            Dictionary<string, string> newHashes = new Dictionary<string, string>();

            foreach (WorkspaceChange change in changes)
            {
                if ((change.Type & WorkspaceChangeType.Deleted) == 0)
                    newHashes[change.Path] = Store.PutBlob(
                        repSpec, File.ReadAllBytes(ToLocalPath(root, change.Path)));
            }

            string owner = ClientConfiguration.GetUser();

            ChangesetInfo result = Store.Update(repSpec, data =>
            {
                BranchInfo branch = Repository.GetBranch(data, metadata.BranchName);

                if (!bIsShelve && branch.Changeset != metadata.ChangesetId)
                    throw new CmClientException(
                        "The workspace is not at the head of branch {0}: update it before the checkin.",
                        branch.Name);

                SortedDictionary<string, string> tree = bIsShelve
                    ? new SortedDictionary<string, string>(StringComparer.Ordinal)
                    : new SortedDictionary<string, string>(data.Trees[metadata.ChangesetId], StringComparer.Ordinal);

                foreach (WorkspaceChange change in changes)
                {
                    if (change.OldPath != null)
                    {
                        if (bIsShelve)
                            tree[change.OldPath] = DELETED;
                        else
                            tree.Remove(change.OldPath);
                    }

                    if ((change.Type & WorkspaceChangeType.Deleted) != 0)
                    {
                        if (bIsShelve)
                            tree[change.Path] = DELETED;
                        else
                            tree.Remove(change.Path);
                        continue;
                    }

                    tree[change.Path] = newHashes[change.Path];
                }

                ChangesetInfo changeset = new ChangesetInfo
                {
                    Id = data.NewObjectId(),
                    GUID = Guid.NewGuid(),
                    ChangesetId = bIsShelve ? data.NextShelveId++ : data.NextChangesetId++,
                    BranchId = branch.Id,
                    BranchName = branch.Name,
                    ParentId = metadata.ChangesetId,
                    Comment = comment ?? string.Empty,
                    Owner = new SEID(owner),
                    UtcTimeStamp = DateTime.UtcNow,
                    RepId = data.Info.Id
                };

                if (bIsShelve)
                {
                    data.Shelves.Add(changeset);
                    data.ShelveTrees[changeset.ChangesetId] = tree;
                    return changeset;
                }

                data.Changesets.Add(changeset);
                data.Trees[changeset.ChangesetId] = tree;
                branch.Changeset = changeset.ChangesetId;
                Reviews.MarkAppliedChanges(repSpec, data, changeset);

                if (changes.Any(c => c.OldPath != null))
                    data.Moves[changeset.ChangesetId] = changes.Where(c => c.OldPath != null)
                        .ToDictionary(c => c.OldPath, c => c.Path);

                foreach (MergeLinkData link in metadata.PendingMergeLinks)
                {
                    link.DestinationChangesetId = changeset.ChangesetId;
                    data.MergeLinks.Add(link);
                    Reviews.MarkMerged(data, changeset, link.SourceChangesetId);
                }

                return changeset;
            });

            if (bIsShelve)
                return result;

            foreach (WorkspaceChange change in changes)
            {
                if (change.OldPath != null)
                    metadata.Files.Remove(change.OldPath);

                metadata.Moves.RemoveAll(m => m.Destination == change.Path);
                metadata.Added.Remove(change.Path);
                metadata.CheckedOut.Remove(change.Path);

                if ((change.Type & WorkspaceChangeType.Deleted) != 0)
                    metadata.Files.Remove(change.Path);
                else
                    metadata.Files[change.Path] = newHashes[change.Path];
            }

            metadata.PendingMergeLinks.Clear();
            metadata.ChangesetId = result.ChangesetId;
            metadata.Save(root);
            return result;
        }

        // Brings the workspace to a changeset: files without local changes get the changeset's
        // content; files with local changes are kept and reported.
        static List<string> UpdateTo(WorkspaceInfo wkInfo, string branchName, long changesetId)
        {
            WorkspaceMetadata metadata = GetMetadata(wkInfo);
            RepositorySpec repSpec = GetRepositorySpec(wkInfo);
            RepositoryData data = Store.Load(repSpec);
            string root = wkInfo.ClientPath;

            SortedDictionary<string, string> target = data.Trees[changesetId];
            HashSet<string> changed = new HashSet<string>(
                GetStatus(wkInfo).Where(c => c.IsControlled)
                    .SelectMany(c => new[] { c.Path, c.OldPath }).Where(p => p != null));

            List<string> report = new List<string>();
            List<string> cloakedRules = LoadRules(root, "cloaked.conf");

            foreach (string path in metadata.Files.Keys.Union(target.Keys).ToList())
            {
                // cloaked items are left as they are
                if (IsIgnored(path, cloakedRules))
                    continue;

                string targetHash;
                bool bInTarget = target.TryGetValue(path, out targetHash);

                if (changed.Contains(path))
                {
                    string baseHash;
                    metadata.Files.TryGetValue(path, out baseHash);

                    if (baseHash != targetHash)
                        report.Add(string.Format("{0}: kept the local changes, the item changed in cs:{1}", path, changesetId));
                    continue;
                }

                if (!bInTarget)
                {
                    File.Delete(ToLocalPath(root, path));
                    metadata.Files.Remove(path);
                    continue;
                }

                string currentHash;

                if (metadata.Files.TryGetValue(path, out currentHash) && currentHash == targetHash
                    && File.Exists(ToLocalPath(root, path)))
                    continue;

                WriteFile(repSpec, root, path, targetHash);
                metadata.Files[path] = targetHash;
            }

            metadata.BranchName = branchName;
            metadata.ChangesetId = changesetId;
            metadata.Save(root);
            return report;
        }

        static IEnumerable<WorkspaceChange> Select(
            List<WorkspaceChange> changes, string root, IList<string> localPaths)
        {
            if (localPaths == null)
                return changes;

            HashSet<string> paths = new HashSet<string>(
                localPaths.SelectMany(p => ExpandToFiles(root, p).Append(ToWorkspacePath(root, p))));

            return changes.Where(c => paths.Contains(c.Path) || (c.OldPath != null && paths.Contains(c.OldPath)));
        }

        static void WriteFile(RepositorySpec repSpec, string root, string path, string hash)
        {
            string localPath = ToLocalPath(root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            File.WriteAllBytes(localPath, Store.GetBlob(repSpec, hash));
        }

        static IEnumerable<string> ExpandToFiles(string root, string localPath)
        {
            if (Directory.Exists(localPath))
                return ListFiles(localPath).Select(p => ToWorkspacePath(root, ToLocalPath(localPath, p)));

            return new[] { ToWorkspacePath(root, localPath) };
        }

        static IEnumerable<string> ListFiles(string root)
        {
            foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
            {
                string path = ToWorkspacePath(root, file);

                if (path.StartsWith("/" + WorkspaceMetadata.DIRECTORY + "/", StringComparison.Ordinal))
                    continue;

                yield return path;
            }
        }

        // the rules of one of the workspace's filter files (ignore.conf, cloaked.conf, ...)
        internal static List<string> LoadRules(string root, string fileName)
        {
            string file = Path.Combine(root, fileName);

            if (!File.Exists(file))
                return new List<string>();

            return File.ReadAllLines(file).Select(l => l.Trim())
                .Where(l => l.Length > 0 && !l.StartsWith("#", StringComparison.Ordinal)).ToList();
        }

        // A rule starting with / matches from the workspace root; otherwise it matches any path
        // element. * and ? are wildcards.
        internal static bool IsIgnored(string path, List<string> rules)
        {
            // A rule that starts with ! is matched here as a literal pattern and never as an
            // exception, unlike the real ignore.conf, where a ! line keeps the items it matches
            // from being ignored.
            string[] elements = path.TrimStart('/').Split('/');

            foreach (string rule in rules)
            {
                Regex regex = new Regex("^" + Regex.Escape(rule.TrimStart('/').TrimEnd('/'))
                    .Replace("\\*", ".*").Replace("\\?", ".") + "(/.*)?$");

                if (rule.StartsWith("/", StringComparison.Ordinal))
                {
                    if (regex.IsMatch(path.TrimStart('/')))
                        return true;
                    continue;
                }

                for (int i = 0; i < elements.Length; i++)
                {
                    if (regex.IsMatch(string.Join("/", elements.Skip(i))))
                        return true;
                }
            }

            return false;
        }

        static void SaveList(List<WorkspaceInfo> all)
        {
            Store.WriteAtomically(GetListFile(), JsonSerializer.Serialize(all));
        }

        static string GetListFile()
        {
            return UserConfigFolder.GetConfigFile("workspaces.json");
        }

        public const string DELETED = "-";
    }
}
