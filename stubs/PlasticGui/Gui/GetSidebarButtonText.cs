// Stand-in for the GUI library's sidebar labels: each view's name, and the merge entry's by the
// kind of merge in progress.
using Codice.CM.Common;

namespace PlasticGui.Gui
{
    public static class GetSidebarButtonText
    {
        public static string ForView(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.ItemsView: return Get(PlasticLocalization.Name.MainMenuItems);
                case ViewType.PendingChangesView: return Get(PlasticLocalization.Name.PendingChanges);
                case ViewType.BranchExplorer: return Get(PlasticLocalization.Name.BranchExplorerMenuItem);
                case ViewType.ChangesetsView: return Get(PlasticLocalization.Name.MainMenuChangesets);
                case ViewType.BranchesView: return Get(PlasticLocalization.Name.BranchesLabel);
                case ViewType.LabelsView: return Get(PlasticLocalization.Name.MainMenuLabels);
                case ViewType.AttributesView: return Get(PlasticLocalization.Name.AttributesView);
                case ViewType.CodeReviewsView: return Get(PlasticLocalization.Name.MainMenuCodeReviews);
                case ViewType.MergeRequestsNeedsMyReviewView: return Get(PlasticLocalization.Name.MergeRequestsNeedsMyReview);
                case ViewType.MergeRequestsOpenedByMeView: return Get(PlasticLocalization.Name.MergeRequestsOpenedByMe);
                case ViewType.SyncView: return Get(PlasticLocalization.Name.SidebarSyncView);
                case ViewType.MergeView: return Get(PlasticLocalization.Name.SidebarMergeView);
                default: return viewType.ToString();
            }
        }

        public static string ForMergeView(EnumMergeType mergeType)
        {
            switch (mergeType)
            {
                case EnumMergeType.ChangesetCherryPick:
                case EnumMergeType.IntervalCherryPick:
                    return Get(PlasticLocalization.Name.SidebarCherryPickView);
                case EnumMergeType.ChangesetSubtractive:
                    return Get(PlasticLocalization.Name.SidebarSubtractiveView);
                case EnumMergeType.IncomingMerge:
                    return Get(PlasticLocalization.Name.SidebarIncomingChangesView);
                case EnumMergeType.MergeShelve:
                    return Get(PlasticLocalization.Name.SidebarMergeShelveView);
                default:
                    return Get(PlasticLocalization.Name.SidebarMergeView);
            }
        }

        static string Get(PlasticLocalization.Name name)
        {
            return PlasticLocalization.GetString(name);
        }
    }
}
