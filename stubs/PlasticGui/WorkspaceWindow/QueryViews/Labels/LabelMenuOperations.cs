// Stand-in for the GUI library's label menu contracts: what a view offering the label menu
// does, the menu's entries and which of them the selection allows.
using System;

namespace PlasticGui.WorkspaceWindow.QueryViews.Labels
{
    public interface ILabelMenuOperations
    {
        int GetSelectedLabelsCount();
        void CreateLabel();
        void ApplyLabelToWorkspace();
        void SwitchToLabel();
        void BrowseRepositoryOnLabel();
        void DiffWithAnotherLabel();
        void DiffSelectedLabels();
        void MergeLabel();
        void MergeToLabel();
        void CreateBranchFromLabel();
        void RenameLabel();
        void DeleteLabel();
        void ViewPermissions();
    }

    [Flags]
    public enum LabelMenuOperations
    {
        None = 0,
        Create = 1 << 0,
        Apply = 1 << 1,
        SwitchToLabel = 1 << 2,
        BrowseRepositoryOnLabel = 1 << 3,
        DiffWithAnotherLabel = 1 << 4,
        DiffSelectedLabels = 1 << 5,
        Merge = 1 << 6,
        MergeTo = 1 << 7,
        CreateBranch = 1 << 8,
        Rename = 1 << 9,
        Delete = 1 << 10,
        Permissions = 1 << 11
    }

    public static class LabelMenuUpdater
    {
        // Creating needs no selection; two labels diff; one allows the rest; several delete.
        // A temporary workspace doesn't load labels or merge.
        public static LabelMenuOperations GetAvailableMenuOperations(
            int selectedCount, bool bIsTemporaryWorkspace)
        {
            LabelMenuOperations result = LabelMenuOperations.Create;

            if (selectedCount == 1)
                result |= LabelMenuOperations.Apply | LabelMenuOperations.SwitchToLabel |
                    LabelMenuOperations.BrowseRepositoryOnLabel | LabelMenuOperations.DiffWithAnotherLabel |
                    LabelMenuOperations.Merge | LabelMenuOperations.MergeTo |
                    LabelMenuOperations.CreateBranch | LabelMenuOperations.Rename |
                    LabelMenuOperations.Permissions;

            if (selectedCount == 2)
                result |= LabelMenuOperations.DiffSelectedLabels;

            if (selectedCount >= 1)
                result |= LabelMenuOperations.Delete;

            if (bIsTemporaryWorkspace)
                result &= ~(LabelMenuOperations.Apply | LabelMenuOperations.SwitchToLabel |
                    LabelMenuOperations.Merge);

            return result;
        }
    }
}
