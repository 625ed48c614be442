// Stand-in for the GUI library's opening of a code review window from its plastic link (a review
// link with its id; "tab=changes" opens the changes tab): the review is read from the server and
// handed to the launcher.
using System;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public static class LaunchMergeRequestWindow
    {
        public interface ILauncher
        {
            void LaunchCodeReview(LaunchCodeReviewParameters.WindowParameters crParams);
        }

        public static void FromPlasticLink(string link, ILauncher launcher)
        {
            RepositorySpec repSpec;
            long reviewId;
            bool bShowReviewChangesTab;

            if (!TryParse(link, out repSpec, out reviewId, out bShowReviewChangesTab))
            {
                GuiMessage.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.InvalidCodeReviewLink, link));
                return;
            }

            ReviewInfo reviewInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    reviewInfo = StandInServer.Reviews.Get(StandInServer.Store.Load(repSpec), reviewId);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    launcher.LaunchCodeReview(new LaunchCodeReviewParameters.WindowParameters(
                        repSpec,
                        reviewInfo,
                        bShowReviewChangesTab ?
                            LaunchCodeReviewParameters.ReviewTab.Changes :
                            LaunchCodeReviewParameters.ReviewTab.Conversation));
                });
        }

        static bool TryParse(
            string link, out RepositorySpec repSpec, out long reviewId, out bool bShowReviewChangesTab)
        {
            repSpec = null;
            reviewId = 0;
            bShowReviewChangesTab = false;

            Uri uri = PlasticLink.Parse(link);

            if (uri == null || PlasticLink.GetKind(uri) != PlasticLink.REVIEW ||
                !long.TryParse(PlasticLink.GetParameter(uri, "id"), out reviewId))
                return false;

            repSpec = CreateRepSpecFromUri.GetRepSpecFromUri(uri);
            bShowReviewChangesTab = PlasticLink.GetParameter(uri, "tab") == "changes";
            return repSpec != null;
        }
    }
}
