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
            SetUpTargetBranch(
                closer, progressControls, data.RepSpec, data.SourceBranch,
                data.MoveChangesetsBranchMode == MoveChangesetsBranchMode.CreateNewBranch,
                data.NewBranchName, data.SelectedExistingBranch,
                PlasticLocalization.Name.MoveChangesetsNoTargetBranchError,
                PlasticLocalization.Name.MoveChangesetsSameBranchError,
                target => data.TargetBranch = target);
        }

        /// <summary>
        /// A new branch is a child of the source branch whose full name no branch has yet; an
        /// existing one must be picked and differ from the source branch. The target is set only
        /// when the check passes, and then the dialog closes.
        /// </summary>
        public static void SetUpTargetBranch(
            IPlasticDialogCloser closer,
            IProgressControls progressControls,
            RepositorySpec repSpec,
            BranchInfo sourceBranch,
            bool bCreateNewBranch,
            string newBranchName,
            BranchInfo selectedExistingBranch,
            PlasticLocalization.Name noTargetBranchError,
            PlasticLocalization.Name sameBranchError,
            System.Action<BranchInfo> setTargetBranch)
        {
            if (!bCreateNewBranch)
            {
                if (selectedExistingBranch == null)
                {
                    progressControls.ShowError(PlasticLocalization.GetString(noTargetBranchError));
                    return;
                }

                if (selectedExistingBranch.GUID == sourceBranch.GUID)
                {
                    progressControls.ShowError(PlasticLocalization.GetString(sameBranchError));
                    return;
                }

                setTargetBranch(selectedExistingBranch);
                closer.CloseDialog();
                return;
            }

            string fullName = sourceBranch.Name + "/" + (newBranchName ?? string.Empty).Trim();

            ObjectNameValidation.Validate(newBranchName, () =>
            {
                QueryResult result = Plastic.API.FindQuery(
                    repSpec, string.Format("find branch where name='{0}'", fullName));

                foreach (IList rows in result.Result)
                {
                    if (rows.Count > 0)
                    {
                        return PlasticLocalization.GetString(
                            PlasticLocalization.Name.BranchAlreadyExistsError, fullName);
                    }
                }

                setTargetBranch(new BranchInfo { Name = fullName, ParentId = sourceBranch.Id });
                return null;
            }, closer, progressControls);
        }
    }
}
