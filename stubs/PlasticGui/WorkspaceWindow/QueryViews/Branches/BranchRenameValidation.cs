// Stands in for the GUI library's check of a branch's new name: a valid name that no other branch
// under the same parent has.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public static class BranchRenameValidation
    {
        public static void AsyncValidation(
            BranchRenameData data,
            IPlasticDialogCloser closer,
            IProgressControls progressControls)
        {
            ObjectNameValidation.Validate(data.NewName, () =>
            {
                string fullName = GetRenamedFullName(data.BranchInfo.Name, data.NewName);
                BranchInfo existing = Plastic.API.GetBranchInfo(data.RepSpec, fullName);

                if (existing == null || existing.Id == data.BranchInfo.Id)
                    return null;

                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchAlreadyExistsError, fullName);
            }, closer, progressControls);
        }

        static string GetRenamedFullName(string branchName, string newName)
        {
            int lastSlash = branchName.LastIndexOf('/');
            return branchName.Substring(0, lastSlash + 1) + newName;
        }
    }
}
