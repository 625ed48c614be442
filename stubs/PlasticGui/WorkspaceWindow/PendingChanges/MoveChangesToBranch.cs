// Stand-in for the GUI library's choice of the branch that pending changes move to: a new child
// of the working branch, named by the user, or an existing branch; checked before the dialog closes.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public enum MoveChangesBranchMode
    {
        NewBranch,
        ExistingBranch
    }

    public enum MoveChangesMode
    {
        CheckinChanges,
        DoNotCheckin
    }

    public class MoveChangesToBranchResult
    {
        public bool Result { get; set; }
        public MoveChangesMode MoveChangesMode { get; set; }
        public BranchInfo TargetBranch { get; set; }
    }

    public class MoveChangesToBranchData
    {
        public WorkspaceInfo WkInfo { get; private set; }
        public RepositorySpec RepSpec { get; private set; }
        public BranchInfo WorkingBranch { get; private set; }

        public MoveChangesBranchMode MoveChangesBranchMode { get; set; }
        public BranchInfo SelectedExistingBranch { get; set; }
        public string NewBranchName { get; set; }

        /// <summary>
        /// An existing branch, or, for a new one, a branch not yet created that only has its name
        /// and parent.
        /// </summary>
        public BranchInfo TargetBranch { get; set; }

        public MoveChangesToBranchData(WorkspaceInfo wkInfo, RepositorySpec repSpec, BranchInfo workingBranch)
        {
            WkInfo = wkInfo;
            RepSpec = repSpec;
            WorkingBranch = workingBranch;
        }
    }

    public static class MoveChangesActions
    {
        public static void AsyncSetUpTargetBranch(
            IPlasticDialogCloser closer,
            IProgressControls progressControls,
            MoveChangesToBranchData data)
        {
            QueryViews.Changesets.MoveChangesetsActions.SetUpTargetBranch(
                closer, progressControls, data.RepSpec, data.WorkingBranch,
                data.MoveChangesBranchMode == MoveChangesBranchMode.NewBranch,
                data.NewBranchName, data.SelectedExistingBranch,
                PlasticLocalization.Name.MoveChangesNoTargetBranchError,
                PlasticLocalization.Name.MoveChangesSameBranchError,
                target => data.TargetBranch = target);
        }
    }
}
