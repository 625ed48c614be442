// Stand-in for the client library's branch explorer display options: what is drawn and the
// filters applied to the diagram.
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.LayoutFilters;

namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    [Flags]
    public enum ChangesetColorMode
    {
        None = 0,
        ByUser = 1,
        ByReplicationSource = 2
    }

    public class DisplayOptions
    {
        public bool DisplayBranches { get; set; } = true;
        public bool DisplayFullBranchNames { get; set; } = true;
        public bool DisplayMergeLinks { get; set; } = true;
        public bool DisplayCrossBranchChangesetLinks { get; set; } = true;
        public bool DisplayLabels { get; set; } = true;
        public bool DisplayTaskInfoOnBranches { get; set; }
        public bool DisplayUserAvatar { get; set; } = true;
        public bool DisplayChangesetComments { get; set; }
        public bool DisplayChangesetNumbers { get; set; } = true;

        public bool DisplayOnlyRelevantChangesets { get; set; }
        public bool DisplayOnlyPendingToMergeBranches { get; set; }
        public bool ShowRelatedBranches { get; set; }
        public bool ShowHiddenBranches { get; set; }

        public DateFilter DateFilter { get; set; } = DateFilter.OneMonthAgo;
        public BranchFilter BranchFilter { get; set; }
        public UserFilter UserFilter { get; set; }

        public ChangesetColorMode ChangesetColorMode { get; set; }

        // The rows the user moved branches to: the moved branches in their chosen order.
        public List<Guid> BranchRelayout { get; set; }
    }
}
