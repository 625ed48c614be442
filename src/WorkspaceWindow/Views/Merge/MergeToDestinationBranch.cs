using System.Threading.Tasks;

using Avalonia.Controls;

using Codice.CM.Common;
using PlasticGui.Help;

using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    /// <summary>
    /// Asks for the branch a "merge to" brings the selected object into, among the branches of
    /// the object's repository; null when the user cancels.
    /// </summary>
    internal static class MergeToDestinationBranch
    {
        internal static Task<BranchInfo> GetAsync(
            RepositorySpec repSpec, Window window, GuiHelpEvents guiHelpEvents)
        {
            return BranchesExplorerDialog.AskForBranchAsync(
                window,
                string.Format("find branch on repository '{0}'", repSpec),
                guiHelpEvents);
        }
    }
}
