// Stand-in for the client library's Git sync engine: runs the git command to bring a Git
// repository's branches and commits into a repository of the stand-in server and to send the
// repository's new changesets back, through a local mirror of the Git repository.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using Codice.CM.Common;
using Codice.Client.BaseCommands.Sync.Storage;
using Codice.Client.Common;
using StandInServer;

namespace Codice.Client.BaseCommands.Sync
{
    public class GitSyncResult
    {
        public int PulledChangesets { get; set; }
        public int PushedChangesets { get; set; }
        // Branches changed on both sides, left for the user to merge.
        public List<string> ConflictBranches { get; } = new List<string>();
    }

    public static class GitSync
    {
        public delegate void ProgressDelegate(int phase, int percent);

        public static GitSyncResult Sync(RepositorySpec repSpec, string url, ProgressDelegate progress)
        {
            RepositoryInfo repInfo = Store.Load(repSpec).Info;
            string dir = SyncStorage.GetRepositoryDirectory(SYNC_TYPE, repInfo.GUID);
            string mirror = Path.Combine(dir, "mirror.git");

            SyncSettings settings = SyncStorage.LoadRepositorySettings(SYNC_TYPE, null, repInfo.GUID);

            if (settings == null || settings.Repository.Url != url)
            {
                settings = new SyncSettings();
                settings.Repository.Url = url;

                if (Directory.Exists(mirror))
                    Directory.Delete(mirror, true);
            }

            if (!Directory.Exists(mirror))
                Run(null, null, null, "init", "--quiet", "--bare", mirror);

            progress(0, 0);
            Run(mirror, null, null, "fetch", "--quiet", "--prune", url, "+refs/heads/*:refs/heads/*");
            progress(0, 30);

            GitSyncResult result = new GitSyncResult();
            Session session = new Session(repSpec, mirror, settings);

            session.Pull(result);
            SyncStorage.SaveRepositorySettings(SYNC_TYPE, repInfo.GUID, settings);
            progress(0, 100);

            List<string> changedRefs = session.Push(result, p => progress(1, p));
            SyncStorage.SaveRepositorySettings(SYNC_TYPE, repInfo.GUID, settings);
            progress(1, 100);

            for (int i = 0; i < changedRefs.Count; i++)
            {
                Run(mirror, null, null, "push", "--quiet", url,
                    string.Format("refs/heads/{0}:refs/heads/{0}", changedRefs[i]));
                progress(2, (i + 1) * 100 / changedRefs.Count);
            }

            progress(2, 100);
            return result;
        }

        class Session
        {
            internal Session(RepositorySpec repSpec, string mirror, SyncSettings settings)
            {
                mRepSpec = repSpec;
                mMirror = mirror;
                mSettings = settings;

                foreach (KeyValuePair<Guid, string> pair in settings.Changesets)
                    mChangesetByCommit[pair.Value] = pair.Key;

                mRefs = Run(mMirror, null, null, "for-each-ref", "--format=%(refname:short) %(objectname)", "refs/heads")
                    .Split('\n', StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => l.Split(' '))
                    .ToDictionary(p => p[0], p => p[1]);

                mMainRef = mRefs.ContainsKey("main") ? "main" : "master";
            }

            internal void Pull(GitSyncResult result)
            {
                // The main branch first, so the history the branches share lands on /main; a commit
                // goes to the branch whose first-parent line holds it.
                List<string> refs = mRefs.Keys.OrderBy(r => r == mMainRef ? 0 : 1).ThenBy(r => r).ToList();
                Dictionary<string, string> owners = new Dictionary<string, string>();

                foreach (string gitRef in refs)
                {
                    foreach (string commit in Run(mMirror, null, null, "rev-list", "--first-parent", mRefs[gitRef])
                        .Split('\n', StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!owners.ContainsKey(commit))
                            owners[commit] = gitRef;
                    }
                }

                foreach (string gitRef in refs)
                {
                    string tip = mRefs[gitRef];

                    if (mChangesetByCommit.ContainsKey(tip))
                        continue;

                    List<string[]> commits = Run(mMirror, null, null, "rev-list", "--topo-order", "--reverse", "--parents", tip)
                        .Split('\n', StringSplitOptions.RemoveEmptyEntries)
                        .Select(l => l.Split(' '))
                        .ToList();

                    string branchName = ToBranchName(gitRef);
                    RepositoryData data = Store.Load(mRepSpec);
                    BranchInfo branch = StandInServer.Repository.FindBranch(data, branchName);

                    if (branch != null && !IsInHistory(data, branch.Changeset, commits))
                    {
                        result.ConflictBranches.Add(branchName);
                        continue;
                    }

                    List<string[]> newCommits = commits.Where(c => !mChangesetByCommit.ContainsKey(c[0])).ToList();
                    Dictionary<string, string> blobs = ReadBlobs(newCommits);

                    result.PulledChangesets += Store.Update(mRepSpec, d => Import(
                        d, c => ToBranchName(owners.TryGetValue(c, out string owner) ? owner : gitRef), newCommits, blobs));
                }
            }

            // The repository's changesets that Git lacks become commits, oldest first; the refs
            // of the branches whose heads moved are returned to be pushed.
            internal List<string> Push(GitSyncResult result, Action<int> progress)
            {
                RepositoryData data = Store.Load(mRepSpec);
                HashSet<long> skippedBranches = new HashSet<long>(data.Branches
                    .Where(b => result.ConflictBranches.Contains(b.Name))
                    .Select(b => b.Id));

                List<ChangesetInfo> pending = data.Changesets
                    .Where(c => c.ChangesetId != 0 && !mSettings.Changesets.ContainsKey(c.GUID))
                    .OrderBy(c => c.ChangesetId)
                    .ToList();

                Dictionary<string, string> blobs = new Dictionary<string, string>();
                string index = Path.Combine(Path.GetDirectoryName(mMirror), "sync.index");
                Dictionary<string, string> indexEnv = new Dictionary<string, string> { { "GIT_INDEX_FILE", index } };

                for (int i = 0; i < pending.Count; i++)
                {
                    ChangesetInfo changeset = pending[i];
                    List<string> parents = GetParentCommits(data, changeset);

                    if (skippedBranches.Contains(changeset.BranchId) || parents == null)
                    {
                        skippedBranches.Add(changeset.BranchId);
                        continue;
                    }

                    StringBuilder entries = new StringBuilder();

                    foreach (KeyValuePair<string, string> file in data.Trees[changeset.ChangesetId])
                    {
                        if (!blobs.TryGetValue(file.Value, out string blob))
                        {
                            blob = Run(mMirror, null, Store.GetBlob(mRepSpec, file.Value), "hash-object", "-w", "--stdin").Trim();
                            blobs[file.Value] = blob;
                        }

                        entries.AppendFormat("100644 {0}\t{1}\n", blob, file.Key.TrimStart('/'));
                    }

                    Run(mMirror, indexEnv, null, "read-tree", "--empty");
                    Run(mMirror, indexEnv, Encoding.UTF8.GetBytes(entries.ToString()), "update-index", "--add", "--index-info");
                    string tree = Run(mMirror, indexEnv, null, "write-tree").Trim();

                    List<string> args = new List<string> { "commit-tree", tree };
                    foreach (string parent in parents)
                        args.AddRange(new[] { "-p", parent });

                    string commit = Run(mMirror, GetAuthorEnv(changeset), Encoding.UTF8.GetBytes(changeset.Comment ?? string.Empty),
                        args.ToArray()).Trim();

                    mSettings.Changesets[changeset.GUID] = commit;
                    mChangesetByCommit[commit] = changeset.GUID;
                    result.PushedChangesets++;
                    progress((i + 1) * 100 / pending.Count);
                }

                File.Delete(index);

                List<string> changedRefs = new List<string>();

                foreach (BranchInfo branch in data.Branches)
                {
                    if (skippedBranches.Contains(branch.Id) || branch.Changeset <= 0)
                        continue;

                    ChangesetInfo head = data.Changesets.First(c => c.ChangesetId == branch.Changeset);

                    if (!mSettings.Changesets.TryGetValue(head.GUID, out string commit))
                        continue;

                    string gitRef = ToGitRef(branch.Name);

                    if (mRefs.TryGetValue(gitRef, out string current) && current == commit)
                        continue;

                    Run(mMirror, null, null, "update-ref", "refs/heads/" + gitRef, commit);
                    changedRefs.Add(gitRef);
                }

                return changedRefs;
            }

            int Import(
                RepositoryData data,
                Func<string, string> getBranchName,
                List<string[]> commits,
                Dictionary<string, string> blobs)
            {
                ChangesetInfo root = data.Changesets.First(c => c.ChangesetId == 0);

                foreach (string[] commit in commits)
                {
                    ChangesetInfo parent = commit.Length > 1
                        ? data.Changesets.First(c => c.GUID == mChangesetByCommit[commit[1]])
                        : root;

                    string branchName = getBranchName(commit[0]);
                    BranchInfo branch = StandInServer.Repository.FindBranch(data, branchName)
                        ?? CreateBranch(data, branchName, parent.ChangesetId);

                    string[] header = Run(mMirror, null, null, "log", "-1", "--format=%an%n%at%n%B", commit[0]).Split('\n', 3);

                    ChangesetInfo changeset = new ChangesetInfo
                    {
                        Id = data.NewObjectId(),
                        GUID = Guid.NewGuid(),
                        ChangesetId = data.NextChangesetId++,
                        BranchId = branch.Id,
                        BranchName = branch.Name,
                        ParentId = parent.ChangesetId,
                        Comment = header.Length > 2 ? header[2].TrimEnd('\n') : string.Empty,
                        Owner = new SEID(header[0]),
                        UtcTimeStamp = DateTimeOffset.FromUnixTimeSeconds(long.Parse(header[1])).UtcDateTime,
                        RepId = data.Info.Id
                    };
                    data.Changesets.Add(changeset);
                    data.Trees[changeset.ChangesetId] = ReadTree(commit[0], blobs);

                    for (int i = 2; i < commit.Length; i++)
                    {
                        data.MergeLinks.Add(new MergeLinkData
                        {
                            SourceChangesetId = data.Changesets.First(c => c.GUID == mChangesetByCommit[commit[i]]).ChangesetId,
                            DestinationChangesetId = changeset.ChangesetId,
                            Type = "merge"
                        });
                    }

                    branch.Changeset = changeset.ChangesetId;
                    mSettings.Changesets[changeset.GUID] = commit[0];
                    mChangesetByCommit[commit[0]] = changeset.GUID;
                }

                return commits.Count;
            }

            BranchInfo CreateBranch(RepositoryData data, string name, long baseChangesetId)
            {
                BranchInfo parent = StandInServer.Repository.FindBranch(data, name.Substring(0, name.LastIndexOf('/')))
                    ?? StandInServer.Repository.FindBranch(data, "/main");

                BranchInfo branch = new BranchInfo
                {
                    Id = data.NewObjectId(),
                    GUID = Guid.NewGuid(),
                    Name = name,
                    Comment = string.Empty,
                    Owner = new SEID(ClientConfiguration.GetUser()),
                    UtcTimeStamp = DateTime.UtcNow,
                    RepId = data.Info.Id,
                    ParentId = parent.Id,
                    Changeset = baseChangesetId
                };
                data.Branches.Add(branch);
                return branch;
            }

            // The Git blob of every file of the new commits, stored as a blob of the repository.
            Dictionary<string, string> ReadBlobs(List<string[]> commits)
            {
                Dictionary<string, string> result = new Dictionary<string, string>();

                foreach (string[] commit in commits)
                {
                    foreach (KeyValuePair<string, string> file in ListTree(commit[0]))
                    {
                        if (result.ContainsKey(file.Value))
                            continue;

                        result[file.Value] = Store.PutBlob(mRepSpec, RunForBytes(mMirror, "cat-file", "blob", file.Value));
                    }
                }

                return result;
            }

            SortedDictionary<string, string> ReadTree(string commit, Dictionary<string, string> blobs)
            {
                SortedDictionary<string, string> result = new SortedDictionary<string, string>(StringComparer.Ordinal);

                foreach (KeyValuePair<string, string> file in ListTree(commit))
                    result["/" + file.Key] = blobs[file.Value];

                return result;
            }

            IEnumerable<KeyValuePair<string, string>> ListTree(string commit)
            {
                foreach (string entry in Run(mMirror, null, null, "ls-tree", "-r", "-z", commit)
                    .Split('\0', StringSplitOptions.RemoveEmptyEntries))
                {
                    // <mode> blob <sha>\t<path>
                    string[] parts = entry.Split('\t', 2);
                    string[] info = parts[0].Split(' ');

                    // Only blob entries are kept, so a submodule, which ls-tree lists as a commit
                    // entry, is dropped in this stub; the client library's Git sync brings
                    // submodules over as Xlinks.
                    if (info[1] == "blob")
                        yield return new KeyValuePair<string, string>(parts[1], info[2]);
                }
            }

            // True when the branch head came from one of the Git commits (or is the root).
            bool IsInHistory(RepositoryData data, long head, List<string[]> commits)
            {
                ChangesetInfo changeset = data.Changesets.First(c => c.ChangesetId == head);

                if (changeset.ChangesetId == 0)
                    return true;

                return mSettings.Changesets.TryGetValue(changeset.GUID, out string commit)
                    && commits.Any(c => c[0] == commit);
            }

            // Null when a parent has not reached Git (it belongs to a skipped branch).
            List<string> GetParentCommits(RepositoryData data, ChangesetInfo changeset)
            {
                List<long> parentIds = new List<long> { changeset.ParentId };
                parentIds.AddRange(data.MergeLinks
                    .Where(l => l.DestinationChangesetId == changeset.ChangesetId)
                    .Select(l => l.SourceChangesetId));

                List<string> result = new List<string>();

                foreach (long parentId in parentIds)
                {
                    if (parentId <= 0)
                        continue;

                    ChangesetInfo parent = data.Changesets.First(c => c.ChangesetId == parentId);

                    if (!mSettings.Changesets.TryGetValue(parent.GUID, out string commit))
                        return null;

                    result.Add(commit);
                }

                return result;
            }

            static Dictionary<string, string> GetAuthorEnv(ChangesetInfo changeset)
            {
                string name = changeset.Owner != null ? changeset.Owner.Data : ClientConfiguration.GetUser();
                string date = string.Format("@{0} +0000", new DateTimeOffset(changeset.UtcTimeStamp, TimeSpan.Zero).ToUnixTimeSeconds());

                return new Dictionary<string, string>
                {
                    { "GIT_AUTHOR_NAME", name },
                    { "GIT_AUTHOR_EMAIL", name },
                    { "GIT_AUTHOR_DATE", date },
                    { "GIT_COMMITTER_NAME", name },
                    { "GIT_COMMITTER_EMAIL", name },
                    { "GIT_COMMITTER_DATE", date }
                };
            }

            string ToBranchName(string gitRef)
            {
                return gitRef == mMainRef ? "/main" : "/main/" + gitRef;
            }

            string ToGitRef(string branchName)
            {
                if (branchName == "/main")
                    return mMainRef;

                return branchName.StartsWith("/main/") ? branchName.Substring("/main/".Length) : branchName.TrimStart('/');
            }

            readonly RepositorySpec mRepSpec;
            readonly string mMirror;
            readonly SyncSettings mSettings;
            readonly Dictionary<string, Guid> mChangesetByCommit = new Dictionary<string, Guid>();
            readonly Dictionary<string, string> mRefs;
            readonly string mMainRef;
        }

        static string Run(string gitDir, Dictionary<string, string> env, byte[] input, params string[] args)
        {
            return Encoding.UTF8.GetString(RunGit(gitDir, env, input, args));
        }

        static byte[] RunForBytes(string gitDir, params string[] args)
        {
            return RunGit(gitDir, null, null, args);
        }

        static byte[] RunGit(string gitDir, Dictionary<string, string> env, byte[] input, string[] args)
        {
            // Each step runs the git command, which must be installed and on the PATH, and a start
            // failure surfaces as a CmClientException; the client library's Git sync speaks to the
            // Git server itself and needs no git install.
            ProcessStartInfo startInfo = new ProcessStartInfo("git")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };

            if (gitDir != null)
                startInfo.ArgumentList.Add("--git-dir=" + gitDir);

            foreach (string arg in args)
                startInfo.ArgumentList.Add(arg);

            startInfo.Environment["GIT_TERMINAL_PROMPT"] = "0";

            if (env != null)
            {
                foreach (KeyValuePair<string, string> pair in env)
                    startInfo.Environment[pair.Key] = pair.Value;
            }

            Process process;

            try
            {
                process = Process.Start(startInfo);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new CmClientException("The git command can't be run: {0}", e.Message);
            }

            using (process)
            {
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();

                if (input != null)
                    process.StandardInput.BaseStream.Write(input, 0, input.Length);

                process.StandardInput.Close();

                MemoryStream output = new MemoryStream();
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();

                if (process.ExitCode != 0)
                    throw new CmClientException("git {0} failed: {1}", args[0], error.Result.Trim());

                return output.ToArray();
            }
        }

        const string SYNC_TYPE = "git";
    }
}
