using Codice.Client.Common;
using Codice.CM.Common;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    /// <summary>
    /// Shows the merge view for a merge asked for on the command line: from the source branch into
    /// the workspace, whose branch must be the destination when one is given.
    /// </summary>
    internal static class ShowMergeToView
    {
        internal static void FromArgs(
            string srcBranch, string dstBranch, PlasticAvalonia.WorkspaceWindow.Sidebar.Sidebar sidebar)
        {
            if (sidebar == null)
                return;

            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(sidebar.WkInfo);
            BranchInfo workingBranch = Plastic.API.GetWorkingBranch(sidebar.WkInfo);

            if (!string.IsNullOrEmpty(dstBranch) && workingBranch != null && workingBranch.Name != dstBranch)
            {
                GuiMessage.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeDestinationIsNotWorkspaceBranch,
                    workingBranch.Name, dstBranch));
                return;
            }

            ((IMergeViewLauncher)sidebar).MergeFrom(
                repSpec,
                Plastic.API.GetBranchInfo(repSpec, srcBranch),
                EnumMergeType.Merge,
                false);
        }
    }
}
