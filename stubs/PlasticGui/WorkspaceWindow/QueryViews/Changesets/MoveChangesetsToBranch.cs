// Stands in for the GUI library's choice of the branch that changesets move to: a new child of
// their branch, named by the user, or an existing branch; checked before the dialog closes.
using System.Collections;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public enum MoveChangesetsBranchMode
    {
        CreateNewBranch,
        SelectExistingBranch
    }

    public class MoveChangesetsToBranchResult
    {
        public bool Result { get; set; }
        public BranchInfo TargetBranch { get; set; }
    }

    public class MoveChangesetsToBranchData
    {
        public WorkspaceInfo WkInfo { get; private set; }
        public RepositorySpec RepSpec { get; private set; }
        public BranchInfo SourceBranch { get; private set; }

        public MoveChangesetsBranchMode MoveChangesetsBranchMode { get; set; }
        public BranchInfo SelectedExistingBranch { get; set; }
        public string NewBranchName { get; set; }

        /// <summary>
        /// An existing branch, or, for a new one, a branch not yet created that only has its name.
        /// </summary>
        public BranchInfo TargetBranch { get; set; }

        public MoveChangesetsToBranchData(WorkspaceInfo wkInfo, RepositorySpec repSpec, BranchInfo sourceBranch)
        {
            WkInfo = wkInfo;
            RepSpec = repSpec;
            SourceBranch = sourceBranch;
        }
    }

    public static class MoveChangesetsActions
    {
        public static void AsyncSetUpTargetBranch(
            IPlasticDialogCloser closer,
            IProgressControls progressControls,
            MoveChangesetsToBranchData data)
        {
            if (data.MoveChangesetsBranchMode == MoveChangesetsBranchMode.SelectExistingBranch)
            {
                SetUpExistingBranch(closer, progressControls, data);
                return;
            }

            string fullName = data.SourceBranch.Name + "/" + (data.NewBranchName ?? string.Empty).Trim();

            ObjectNameValidation.Validate(data.NewBranchName, () =>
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

                data.TargetBranch = new BranchInfo { Name = fullName, ParentId = data.SourceBranch.Id };
                return null;
            }, closer, progressControls);
        }

        static void SetUpExistingBranch(
            IPlasticDialogCloser closer,
            IProgressControls progressControls,
            MoveChangesetsToBranchData data)
        {
            if (data.SelectedExistingBranch == null)
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesetsNoTargetBranchError));
                return;
            }

            if (data.SelectedExistingBranch.GUID == data.SourceBranch.GUID)
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesetsSameBranchError));
                return;
            }

            data.TargetBranch = data.SelectedExistingBranch;
            closer.CloseDialog();
        }
    }
}
