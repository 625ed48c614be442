// Stands in for the GUI library's merge still open in a workspace: the one whose pending merge
// link waits for the next checkin, which the pending changes help offers to launch again.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;

namespace PlasticGui.WorkspaceWindow
{
    public static class MergeInProgress
    {
        public class LinkInfo
        {
            public RepositorySpec RepSpec { get; set; }
            // null when no merge is in progress
            public PendingMergeLink Link { get; set; }
        }

        public static LinkInfo GetLinkInfo(WorkspaceInfo wkInfo, IPlasticAPI api)
        {
            foreach (KeyValuePair<MountPoint, IList<PendingMergeLink>> links in
                api.GetPendingMergeLinks(wkInfo))
            {
                PendingMergeLink link = links.Value.FirstOrDefault();
                if (link != null)
                    return new LinkInfo { RepSpec = links.Key.RepSpec, Link = link };
            }

            return new LinkInfo();
        }
    }
}
