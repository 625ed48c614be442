// Stands in for the GUI library's main menu actions; the older spellings some views use are the
// same actions.
namespace PlasticGui
{
    public enum MainMenuAction
    {
        Refresh,
        Merge,
        CreateBranch,
        CreateLabel,
        Switch,
        Checkin,
        Cut,
        Paste,
        NewFile,
        NewDirectory,
        SaveChanges,
        ExitApplication,

        REFRESH = Refresh,
        REFRESH_VIEW = Refresh,
        MERGE = Merge,
        MERGE_SOURCE_TO_DESTINATION = Merge,
        CREATEBRANCH = CreateBranch,
        CREATE_BRANCH = CreateBranch,
        CREATELABEL = CreateLabel,
        CREATE_LABEL = CreateLabel,
        SWITCH = Switch,
        SWITCH_TO = Switch,
        SwitchToBranch = Switch,
        SaveWorkspaceChanges = SaveChanges,
        ExitPlastic = ExitApplication
    }
}
