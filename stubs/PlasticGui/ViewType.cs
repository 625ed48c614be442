// Stand-in for the GUI library's list of the workspace window's views.
namespace PlasticGui
{
    public enum ViewType
    {
        None,
        WorkspaceView,
        ItemsView,
        PendingChangesView,
        IncomingChangesView,
        BranchExplorerView,
        // The sidebar's name for the same view.
        BranchExplorer = BranchExplorerView,
        BranchesView,
        Branches,
        ChangesetsView,
        Changesets,
        ChangesetView,
        LabelsView,
        Labels,
        LabelView,
        BrowseLabelView,
        AttributesView,
        Attributes,
        ShelvesView,
        CodeReviewsView,
        CodeReviews,
        CodeReviewView,
        CodeReviewWindow,
        ReviewsView,
        MergeRequestsView,
        MergeRequestsNeedsMyReviewView,
        MergeRequestsOpenedByMeView,
        MergeRequestWindow,
        MergeView,
        PendingMergesView,
        HistoryView,
        AnnotateView,
        MethodHistoryView,
        BrowseRepositoryView,
        LocksView,
        LinkedTasksView,
        SyncReplicationView,
        // The sidebar's name for the same view.
        SyncView = SyncReplicationView,
        Repositories,
        Workspaces,
        Configuration,
        LogoutView
    }
}
