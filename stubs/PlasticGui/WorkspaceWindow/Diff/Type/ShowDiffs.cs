// Stand-in for the GUI library's handing of computed differences to the panel that shows them,
// with the object they belong to; and the calculation of a branch's.
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Differences;
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui.Diff;

namespace PlasticGui.WorkspaceWindow.Diff.Type
{
    public interface IShowDiffs
    {
        void ShowWaitingAnimation();
        void HideWaitingAnimation();
        void For(
            ShowDiffsData showDiffsData,
            DiffViewEntryDescriptor selectedItem,
            bool selectItem,
            Action afterUpdateDiffs);
    }

    public class ShowDiffsData
    {
        public DiffViewObjectMetadata Metadata { get; set; }
        public List<ClientDiff> Diffs { get; set; }
        public BranchResolver BranchResolver { get; set; }
    }

    public static class ShowBranchDiffsDataCalculator
    {
        public static DiffViewObjectMetadata BuildMetadata(
            RepositorySpec repSpec, BranchInfo branch, string title)
        {
            return new DiffViewObjectMetadata(branch) { RepSpec = repSpec };
        }

        // Builds the data of a branch's differences; runs on a background thread.
        public static Func<DiffViewObjectMetadata, ShowDiffsData> BuildForUnix(IGetDifferences getDifferences)
        {
            return metadata => new ShowDiffsData
            {
                Metadata = metadata,
                Diffs = getDifferences.ForBranch(metadata.RepSpec, (BranchInfo)metadata.RepObject),
                BranchResolver = new BranchResolver()
            };
        }
    }
}
