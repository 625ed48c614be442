// Stands in for the GUI library's data of a branch to create, as the create branch dialog fills
// it, the check of its name, and the text that says what it starts from.
using System;
using System.Collections;

using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.IssueTrackers;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public class BranchCreationData
    {
        public bool Result { get; set; }
        public RepositorySpec RepSpec { get; private set; }
        public BranchInfo BaseBranch { get; private set; }
        public long ChangesetId { get; private set; }
        public string BranchName { get; private set; }
        public string Comment { get; private set; }
        public TaskToMarkAsOpenData TaskToMarkAsOpen { get; private set; }
        public bool SwitchToBranch { get; private set; }

        /// <summary>
        /// A child of the base branch; a top-level branch when the base has no name.
        /// </summary>
        public string FullBranchName
        {
            get { return (BaseBranch == null ? null : BaseBranch.Name) + "/" + (BranchName ?? string.Empty).Trim(); }
        }

        public BranchCreationData(
            RepositorySpec repSpec,
            BranchInfo baseBranch,
            long changesetId,
            string branchName,
            string comment,
            TaskToMarkAsOpenData taskToMarkAsOpen,
            bool bSwitchToBranch)
        {
            RepSpec = repSpec;
            BaseBranch = baseBranch;
            ChangesetId = changesetId;
            BranchName = branchName;
            Comment = comment;
            TaskToMarkAsOpen = taskToMarkAsOpen;
            SwitchToBranch = bSwitchToBranch;
        }
    }

    public static class BranchCreationValidation
    {
        public static void AsyncValidation(
            BranchCreationData data,
            IPlasticDialogCloser closer,
            IProgressControls progressControls)
        {
            ObjectNameValidation.Validate(data.BranchName, () =>
            {
                QueryResult result = Plastic.API.FindQuery(
                    data.RepSpec, string.Format("find branch where name='{0}'", data.FullBranchName));

                foreach (IList rows in result.Result)
                {
                    if (rows.Count > 0)
                    {
                        return PlasticLocalization.GetString(
                            PlasticLocalization.Name.BranchAlreadyExistsError, data.FullBranchName);
                    }
                }

                return null;
            }, closer, progressControls);
        }
    }

    public static class BranchCreationUserInfo
    {
        public static string GetFromObjectString(RepositorySpec repSpec, BranchInfo branch, string objectString)
        {
            return string.IsNullOrEmpty(branch.Name) ?
                string.Format("{0} ({1})", objectString, repSpec.ToDisplayString()) :
                string.Format("{0} ({1}@{2})", objectString, branch.Name, repSpec.ToDisplayString());
        }

        public static string GetFromObjectString(RepositorySpec repSpec, MarkerExtendedInfo label)
        {
            return string.Format("{0} ({1}@{2})", label.Name, label.BranchName, repSpec.ToDisplayString());
        }
    }

    public static class CreateBranchDialogAssertions
    {
        public static void AssertValidBaseBranchChangeArguments(
            BranchInfo mainBranch, BranchInfo currentBranch, bool bAllowToChangeBaseBranch)
        {
            if (bAllowToChangeBaseBranch && (mainBranch == null || currentBranch == null))
                throw new ArgumentException("The main and the current branch are needed to choose the base branch.");
        }
    }
}
