// Stand-in for the GUI library's list of the views that have display filters.
namespace PlasticGui.WorkspaceWindow.Filters
{
    public enum FilterableViewType
    {
        Branches,
        Changesets,
        Labels,
        Attributes,
        Shelves,
        CodeReviews,
        MergeRequestsView,
        BranchExplorer
    }
}
