// Stand-in for the GUI library's pending changes options: what the status finds and shows, how
// moves are matched and how the list is laid out, kept in plasticgui.conf.
using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangesOptions
    {
        public WorkspaceStatusOptions WorkspaceStatusOptions { get; private set; }
        public MovedMatchingOptions MovedMatchingOptions { get; private set; }
        public bool UseChangeLists { get; private set; }
        public bool GroupInCategories { get; private set; }
        public bool ViewAsATree { get; private set; }
        public bool AutoRefresh { get; private set; }
        public bool AlwaysSelectPrivateFiles { get; private set; }
        public bool CheckFileContentForChanged { get; private set; }

        public PendingChangesOptions()
        {
        }

        public PendingChangesOptions(
            WorkspaceStatusOptions workspaceStatusOptions,
            MovedMatchingOptions movedMatchingOptions,
            bool useChangeLists,
            bool groupInCategories,
            bool viewAsATree,
            bool autoRefresh,
            bool alwaysSelectPrivateFiles,
            bool checkFileContentForChanged)
        {
            WorkspaceStatusOptions = workspaceStatusOptions;
            MovedMatchingOptions = movedMatchingOptions;
            UseChangeLists = useChangeLists;
            GroupInCategories = groupInCategories;
            ViewAsATree = viewAsATree;
            AutoRefresh = autoRefresh;
            AlwaysSelectPrivateFiles = alwaysSelectPrivateFiles;
            CheckFileContentForChanged = checkFileContentForChanged;
        }

        public static WorkspaceStatusOptions GetWorkspaceStatusOptions()
        {
            int stored = PlasticGuiConfig.Get().Configuration.CommitStatusOptions;

            return stored == 0 ? GetStatus.BUILT_IN_OPTIONS : (WorkspaceStatusOptions)stored;
        }

        public static MovedMatchingOptions GetMovedMatchingOptions()
        {
            PlasticGuiConfigData config = PlasticGuiConfig.Get().Configuration;

            return new MovedMatchingOptions
            {
                AllowedChangesPerUnit = config.MovedAllowedChangesPerUnit,
                bBinMatchingOnlySameExtension = config.MovedBinMatchingOnlySameExtension,
                bTxtMatchingOnlySameExtension = config.MovedTxtMatchingOnlySameExtension,
                bPreferSameNameMatch = config.MovedPreferSameNameMatch
            };
        }

        public void LoadPendingChangesOptions()
        {
            PlasticGuiConfigData config = PlasticGuiConfig.Get().Configuration;

            WorkspaceStatusOptions = GetWorkspaceStatusOptions();
            MovedMatchingOptions = GetMovedMatchingOptions();
            UseChangeLists = config.CommitUseChangeLists;
            GroupInCategories = config.CommitGroupInCategories;
            ViewAsATree = config.CommitViewAsATree;
            AutoRefresh = config.CommitAutoRefresh;
            AlwaysSelectPrivateFiles = config.CommitAlwaysSelectPrivateFiles;
            CheckFileContentForChanged = config.CommitCheckFileContentForChanged;
        }

        public void SavePreferences()
        {
            PlasticGuiConfigData config = PlasticGuiConfig.Get().Configuration;

            config.CommitStatusOptions = (int)WorkspaceStatusOptions;
            config.MovedAllowedChangesPerUnit = MovedMatchingOptions.AllowedChangesPerUnit;
            config.MovedBinMatchingOnlySameExtension = MovedMatchingOptions.bBinMatchingOnlySameExtension;
            config.MovedTxtMatchingOnlySameExtension = MovedMatchingOptions.bTxtMatchingOnlySameExtension;
            config.MovedPreferSameNameMatch = MovedMatchingOptions.bPreferSameNameMatch;
            config.CommitUseChangeLists = UseChangeLists;
            config.CommitGroupInCategories = GroupInCategories;
            config.CommitViewAsATree = ViewAsATree;
            config.CommitAutoRefresh = AutoRefresh;
            config.CommitAlwaysSelectPrivateFiles = AlwaysSelectPrivateFiles;
            config.CommitCheckFileContentForChanged = CheckFileContentForChanged;

            PlasticGuiConfig.Get().Save();
        }

        public bool AreSameOptions(PendingChangesOptions other)
        {
            return WorkspaceStatusOptions == other.WorkspaceStatusOptions
                && MovedMatchingOptions.AllowedChangesPerUnit == other.MovedMatchingOptions.AllowedChangesPerUnit
                && MovedMatchingOptions.bBinMatchingOnlySameExtension == other.MovedMatchingOptions.bBinMatchingOnlySameExtension
                && MovedMatchingOptions.bTxtMatchingOnlySameExtension == other.MovedMatchingOptions.bTxtMatchingOnlySameExtension
                && MovedMatchingOptions.bPreferSameNameMatch == other.MovedMatchingOptions.bPreferSameNameMatch
                && UseChangeLists == other.UseChangeLists
                && GroupInCategories == other.GroupInCategories
                && ViewAsATree == other.ViewAsATree
                && AutoRefresh == other.AutoRefresh
                && AlwaysSelectPrivateFiles == other.AlwaysSelectPrivateFiles
                && CheckFileContentForChanged == other.CheckFileContentForChanged;
        }
    }
}
