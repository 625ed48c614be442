// Stand-in for the GUI library's contract of the merge requests view's context menu actions.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.MergeRequests
{
    public interface ICodeReviewMenuOperations
    {
        int GetSelectedCount();
        ReviewInfo GetSelectedReview();
        void Open();
        void Delete();
        void SwitchToBranch();
    }
}
