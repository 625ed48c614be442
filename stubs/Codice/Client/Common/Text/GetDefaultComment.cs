// Stands in for the client library's default checkin comment of a workspace: after a merge, the
// changesets the pending merge links come from.
using System.Linq;

using Codice.CM.Common;
using StandInServer;

namespace Codice.Client.Common.Text
{
    public static class GetDefaultComment
    {
        public static string GetHeaderStr(WorkspaceInfo wkInfo)
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(wkInfo);

            if (metadata.PendingMergeLinks.Count == 0)
                return string.Empty;

            return string.Format("Merged from {0}", string.Join(", ",
                metadata.PendingMergeLinks.Select(l => "cs:" + l.SourceChangesetId)));
        }
    }
}
