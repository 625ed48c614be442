// Stands in for the GUI library's changeset lookup a view keeps while open: each changeset asked for once, forgotten on clear.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public interface IResolveChangeset
    {
        ChangesetInfo Resolve(RepositorySpec repSpec, long changesetId);
        void Clear();
    }

    public class ResolveChangeset : IResolveChangeset
    {
        public ChangesetInfo Resolve(RepositorySpec repSpec, long changesetId)
        {
            string key = repSpec + ":" + changesetId;
            ChangesetInfo result;
            if (!mCache.TryGetValue(key, out result))
            {
                result = Plastic.API.GetChangesetInfoFromId(repSpec, changesetId);
                mCache[key] = result;
            }
            return result;
        }

        public void Clear()
        {
            mCache.Clear();
        }

        readonly Dictionary<string, ChangesetInfo> mCache = new Dictionary<string, ChangesetInfo>();
    }
}
