// Stand-in for the GUI library's warning shown when a reviewer marks a review as reviewed while
// change requests or questions are still open.
namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public class StatusWarningOperations
    {
        public void SetData(int numOfPendingChanges, int numOfPendingQuestions)
        {
            mPendingChanges = numOfPendingChanges;
            mPendingQuestions = numOfPendingQuestions;
        }

        public bool ShouldShowWarning(Codice.CM.Common.CodeReviewStatus status)
        {
            return status == Codice.CM.Common.CodeReviewStatus.Reviewed &&
                (mPendingChanges > 0 || mPendingQuestions > 0);
        }

        public string GetWarningMessage()
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.ReviewStatusPendingCommentsWarning,
                mPendingChanges, mPendingQuestions);
        }

        int mPendingChanges;
        int mPendingQuestions;
    }
}
