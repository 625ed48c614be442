// Stand-in for the GUI library's snapshot of a workspace's pending changes: its status and its
// pending merge links, computed once and handed to the views that show them.
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;

namespace PlasticGui.WorkspaceWindow
{
    public class PendingChangesStatus
    {
        public WorkspaceStatusResult WorkspaceStatusResult { get; private set; }
        public IDictionary<MountPoint, IList<PendingMergeLink>> PendingMergeLinks { get; private set; }

        public PendingChangesStatus(
            WorkspaceStatusResult workspaceStatusResult,
            IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks)
        {
            WorkspaceStatusResult = workspaceStatusResult;
            PendingMergeLinks = pendingMergeLinks;
        }
    }
}
