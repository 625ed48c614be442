// Stand-in for the client library's keeper of a diff view's entries and of their sides' text,
// read once per content from the stand-in server.
using System.Collections.Generic;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Diff;

namespace Codice.Client.BaseCommands.Differences
{
    public class DiffViewManager
    {
        // The same entry object for the same path and revisions, so the views can compare them.
        public DiffViewEntry GetCachedDiffViewEntry(
            RepositorySpec repSpec, string path, RevisionInfo left, RevisionInfo right)
        {
            string key = string.Join("|", repSpec, path, GetKey(left), GetKey(right));

            DiffViewEntry result;
            if (mEntries.TryGetValue(key, out result))
                return result;

            result = new DiffViewEntry(repSpec, path, left, right);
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

        static string GetKey(RevisionInfo revision)
        {
            return revision == null ? "-" : revision.ChangesetId + ":" + revision.Hash;
        }

        readonly Dictionary<string, DiffViewEntry> mEntries = new Dictionary<string, DiffViewEntry>();
        readonly Dictionary<string, string> mTexts = new Dictionary<string, string>();
    }
}
