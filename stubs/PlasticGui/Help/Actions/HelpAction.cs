// Stands in for the GUI library's help actions: the actions a help text can offer as links.
namespace PlasticGui.Help.Actions
{
    public enum HelpAction
    {
        AddDotIgnore,
        AddGitIgnore,
        AddUnityIgnoreRules,
        AddVisualStudioIgnoreRules,
        ChangeOptions,
        ClearFilter,
        ClearLocks,
        CloseMergeView,
        ConfigLocks,
        ConfigureLockRules,
        EditAdvancedQueries,
        ExpandQuery,
        ExplainMerge,
        FindQuery,
        FindRevisions,
        LaunchMerge,
        LocksBackToSCM,
        LocksConfigureLockRules,
        ONLY,
        ONLY_RELEVANT_BRANCHES,
        ProcessAllMerges,
        Query,
        SETTINGS,
        ShowAdvancedFind,
        ShowQuery,
        UndoChanges,
        Update,
    }
}
