// Stand-in for the GUI library's fragments of a usage ping: ":name=value" for each setting reported.
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticGui
{
    public static class GetPingEventExtraInfo
    {
        // The theme is kept by the running program, not in the file.
        public static string GetTheme(string guiConfigFile)
        {
            return Fragment("theme", AppUiFramework.Theme.AppTheme.CurrentTheme);
        }

        public static string GetChangelistsEnabled(PlasticGuiConfigData guiConfig)
        {
            return Fragment("changelists", guiConfig.CommitUseChangeLists);
        }

        // The stand-in's settings have no switch to turn help off.
        public static string GetHelpDisabled(PlasticGuiConfigData guiConfig)
        {
            return Fragment("helpdisabled", false);
        }

        public static string GetPendingChangesTreeViewModeEnabled(PlasticGuiConfigData guiConfig)
        {
            return Fragment("pendingchangestreeview", guiConfig.CommitViewAsATree);
        }

        public static string GetBranchesTreeViewModeEnabled(PlasticGuiConfigData guiConfig)
        {
            return Fragment("branchestreeview", guiConfig.BranchesViewAsATree);
        }

        public static string GetPendingChangesGroupInCategoriesDisabled(PlasticGuiConfigData guiConfig)
        {
            return Fragment("groupincategoriesdisabled", !guiConfig.CommitGroupInCategories);
        }

        public static string GetSwitchBehaviorWithChangedItems(ClientConfigData clientConfig)
        {
            return Fragment("switchbehavior", clientConfig.GetPendingChangesOnSwitchAction());
        }

        // Nothing for no workspace.
        public static string GetBranchExplorerDisplayOptions(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return string.Empty;

            Codice.Client.BaseCommands.BranchExplorer.Layout.DisplayOptions options =
                WorkspaceUIConfiguration.Get(wkInfo).DisplayOptions;

            return Fragment("brexlabels", options.DisplayLabels)
                + Fragment("brexmergelinks", options.DisplayMergeLinks)
                + Fragment("brexdatefilter", options.DateFilter);
        }

        static string Fragment(string name, object value)
        {
            return string.Format(":{0}={1}", name, value.ToString().ToLowerInvariant());
        }
    }
}
