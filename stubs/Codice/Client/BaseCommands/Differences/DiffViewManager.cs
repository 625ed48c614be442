// Stand-in for the client library's keeper of a diff view's entries and of their sides' text,
// read once per content from the stand-in server.
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using PlasticGui.WorkspaceWindow.Diff;
using StandInServer;

namespace Codice.Client.BaseCommands.Differences
{
    public class DiffViewManager
    {
        // Entries and texts come from the mount's repository, whatever the workspace.
        public DiffViewManager(WorkspaceInfo wkInfo, BranchResolver brResolver)
        {
        }

        // The same entry object for the same difference, so the views can compare them.
        public DiffViewEntry GetCachedDiffViewEntry(MountPoint mount, FileDifference difference)
        {
            if (mount == null || difference == null)
                return null;

            string key = string.Join("|", mount.RepSpec, difference.Path,
                difference.SourceChangesetId, difference.SourceHash,
                difference.DestinationChangesetId, difference.DestinationHash);

            DiffViewEntry result;
            if (mEntries.TryGetValue(key, out result))
                return result;

            RepositoryData data = Store.Load(mount.RepSpec);
            result = new DiffViewEntry(mount.RepSpec, difference.Path,
                GetRevision(data, difference.SourceChangesetId, difference.Path, difference.SourceHash),
                GetRevision(data, difference.DestinationChangesetId, difference.Path, difference.DestinationHash));
            mEntries[key] = result;
            return result;
        }

        // Empty for the side where the item doesn't exist.
        public string GetText(DiffViewEntry entry, bool bLeft)
        {
            DiffViewEntry.Contributor contributor = bLeft ? entry.Left : entry.Right;

            if (string.IsNullOrEmpty(contributor.Hash))
                return string.Empty;

            string result;
            if (mTexts.TryGetValue(contributor.Hash, out result))
                return result;

            result = RepositoryDifferences.GetText(entry.RepSpec, contributor.Hash);
            mTexts[contributor.Hash] = result;
            return result;
        }

        // A side without a changeset of the store (a shelve's, a workspace's) has its content only.
        static RevisionInfo GetRevision(RepositoryData data, long changesetId, string path, string hash)
        {
            if (hash == null)
                return null;

            RevisionInfo result = Revisions.Get(data, changesetId, path);

            if (result != null && result.Hash == hash)
                return result;

            return new RevisionInfo
            {
                Id = -1,
                ChangesetId = changesetId,
                Hash = hash,
                Type = EnumRevisionType.enTextFile
            };
        }

        readonly Dictionary<string, DiffViewEntry> mEntries = new Dictionary<string, DiffViewEntry>();
        readonly Dictionary<string, string> mTexts = new Dictionary<string, string>();
    }
}
