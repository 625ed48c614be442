// Stand-in for the GUI library's changeset menu contracts: what a view offering the changeset
// menu does, the menu's entries and which of them the selection allows.
using System;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public interface IChangesetMenuOperations
    {
        int GetSelectedChangesetsCount();
        void DiffChangeset();
        void DiffWithAnotherChangeset();
        void DiffSelectedChangesets();
        void BrowseRepositoryOnChangeset();
        void CreateBranch();
        void LabelChangeset();
        void SwitchToChangeset();
        void MergeChangeset();
        void CherryPickChangeset();
        void SubtractiveChangeset();
        void SubtractiveChangesetInterval();
        void CherryPickChangesetInterval();
        void MergeToChangeset();
        void MoveChangeset();
        void DeleteChangeset();
        void CreateCodeReview();

        // The menu offers no revert item; a view may still answer it.
        void RevertToChangeset()
        {
        }
    }

    [Flags]
    public enum ChangesetMenuOperations
    {
        None = 0,
        Diff = 1 << 0,
        DiffWithAnotherChangeset = 1 << 1,
        MultipleDiff = 1 << 2,
        BrowseRepository = 1 << 3,
        CreateBranch = 1 << 4,
        Label = 1 << 5,
        Switch = 1 << 6,
        Merge = 1 << 7,
        Cherrypick = 1 << 8,
        Subtractive = 1 << 9,
        SubtractiveInterval = 1 << 10,
        CherrypickInterval = 1 << 11,
        MergeTo = 1 << 12,
        MoveChangeset = 1 << 13,
        DeleteChangeset = 1 << 14,
        CreateCodeReview = 1 << 15
    }

    public static class ChangesetMenuUpdater
    {
        // One changeset allows everything but the two-changeset entries, which need exactly two.
        // The changeset the workspace is on can't be switched to or merged; a shelve only diffs.
        // A temporary workspace doesn't switch or merge.
        public static ChangesetMenuOperations GetAvailableMenuOperations(
            int selectedCount,
            bool bIsShelve,
            long selectedChangesetId,
            long workspaceChangesetId,
            bool bIsTemporaryWorkspace)
        {
            ChangesetMenuOperations result = ChangesetMenuOperations.None;

            if (selectedCount == 1)
                result = ChangesetMenuOperations.Diff | ChangesetMenuOperations.DiffWithAnotherChangeset |
                    ChangesetMenuOperations.BrowseRepository | ChangesetMenuOperations.CreateBranch |
                    ChangesetMenuOperations.Label | ChangesetMenuOperations.Switch |
                    ChangesetMenuOperations.Merge | ChangesetMenuOperations.Cherrypick |
                    ChangesetMenuOperations.Subtractive | ChangesetMenuOperations.MergeTo |
                    ChangesetMenuOperations.MoveChangeset | ChangesetMenuOperations.DeleteChangeset |
                    ChangesetMenuOperations.CreateCodeReview;

            if (selectedCount == 2)
                result = ChangesetMenuOperations.MultipleDiff |
                    ChangesetMenuOperations.SubtractiveInterval | ChangesetMenuOperations.CherrypickInterval;

            if (selectedChangesetId > 0 && selectedChangesetId == workspaceChangesetId)
                result &= ~(ChangesetMenuOperations.Switch | ChangesetMenuOperations.Merge |
                    ChangesetMenuOperations.Cherrypick | ChangesetMenuOperations.Subtractive);

            if (bIsShelve)
                result &= ChangesetMenuOperations.Diff | ChangesetMenuOperations.MultipleDiff;

            if (bIsTemporaryWorkspace)
                result &= ~(ChangesetMenuOperations.Switch | ChangesetMenuOperations.Merge |
                    ChangesetMenuOperations.Cherrypick | ChangesetMenuOperations.Subtractive |
                    ChangesetMenuOperations.SubtractiveInterval | ChangesetMenuOperations.CherrypickInterval);

            return result;
        }
    }
}
