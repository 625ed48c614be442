// Stand-in for the GUI library's choice of the branch that pending changes move to: a new child
// of the working branch, named by the user, or an existing branch; checked before the dialog closes.
using System.Collections;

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
            if (data.MoveChangesBranchMode == MoveChangesBranchMode.ExistingBranch)
            {
                SetUpExistingBranch(closer, progressControls, data);
                return;
            }

            string fullName = data.WorkingBranch.Name + "/" + (data.NewBranchName ?? string.Empty).Trim();

            QueryViews.ObjectNameValidation.Validate(data.NewBranchName, () =>
            {
                QueryResult result = Plastic.API.FindQuery(
                    data.RepSpec, string.Format("find branch where name='{0}'", fullName));

                foreach (IList rows in result.Result)
                {
                    if (rows.Count > 0)
                    {
                        return PlasticLocalization.GetString(
                            PlasticLocalization.Name.BranchAlreadyExistsError, fullName);
                    }
                }

                data.TargetBranch = new BranchInfo { Name = fullName, ParentId = data.WorkingBranch.Id };
                return null;
            }, closer, progressControls);
        }

        static void SetUpExistingBranch(
            IPlasticDialogCloser closer,
            IProgressControls progressControls,
            MoveChangesToBranchData data)
        {
            if (data.SelectedExistingBranch == null)
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesNoTargetBranchError));
                return;
            }

            if (data.SelectedExistingBranch.GUID == data.WorkingBranch.GUID)
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesSameBranchError));
                return;
            }

            data.TargetBranch = data.SelectedExistingBranch;
            closer.CloseDialog();
        }
    }
}
