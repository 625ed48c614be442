/*
 * Shows review progress as an icon, a title and a description chosen from the review status and
 * the reviewer list. The constructor builds the controls and then calls SetReviewInfo with
 * Pending, no reviewers and no review required, which leaves the section hidden. Each
 * SetReviewInfo call either hides the section or picks localized texts for the status. Reviewer
 * counts decide between the singular and plural description, and the success icon appears only for
 * Approved.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;

using Codice.CM.Common;
using PlasticGui;
using AppUiFramework;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel
{
    internal class ReviewSection : StackPanel
    {
        /// <summary>
        /// Exposes the title and description blocks so callers can read or restyle them.
        /// </summary>
        internal TextBlock Title { get { return mReviewTitle; } }
        internal TextBlock Description { get { return mReviewDescription; } }
        internal ReviewSection(
            bool isForMergeRequestWindow)
        {
            BuildComponents(
                isForMergeRequestWindow,
                out mReviewIcon,
                out mReviewTitle,
                out mReviewDescription);

            // This initial call hides the section, because the list is empty and no review is
            // required.
            SetReviewInfo(
                CodeReviewStatus.Pending,
                new List<CodeReviewerInfo>(),
                false);
        }

        internal void SetReviewInfo(
            CodeReviewStatus reviewStatus,
            List<CodeReviewerInfo> reviewers,
            bool isReviewRequired)
        {
            // Nothing to report when nobody is assigned and no review is required.
            if (reviewers.Count == 0 && !isReviewRequired)
            {
                IsVisible = false;
                return;
            }

            IsVisible = true;

            int peopleReviewing;

            switch (reviewStatus)
            {
                case CodeReviewStatus.Pending:
                    // A required review with no reviewers yet gets its own title and description.
                    if (reviewers.Count == 0)
                    {
                        mReviewTitle.Text = PlasticLocalization.GetString(
                            PlasticLocalization.Name.ReviewSectionPendingNoReviewersTitle);
                        mReviewDescription.Text = PlasticLocalization.GetString(
                            PlasticLocalization.Name.ReviewSectionPendingNoReviewersDescription);
                        break;
                    }

                    // Counts only reviewers whose own status is still Pending; for example, three
                    // reviewers with two pending produce the plural text with 2, and exactly one
                    // produces the singular text.
                    int notStartedReviewers = reviewers.Where(reviewer =>
                        reviewer.Status == CodeReviewStatus.Pending).Count();

                    mReviewTitle.Text = PlasticLocalization.GetString(
                            PlasticLocalization.Name.ReviewSectionPendingTitle);
                    mReviewDescription.Text = notStartedReviewers == 1 ?
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewSectionSingleUserPendingDescription) :
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ReviewSectionMultiUserPendingDescription,
                            notStartedReviewers);
                    break;
                case CodeReviewStatus.VoteRequired:
                    // Counts reviewers whose own status is VoteRequired; any count other than 1,
                    // including 0, uses the plural text.
                    peopleReviewing = reviewers.Where(reviewer =>
                        reviewer.Status == CodeReviewStatus.VoteRequired).Count();

                    mReviewTitle.Text = PlasticLocalization.GetString(
                            PlasticLocalization.Name.ReviewSectionReviewingTitle);
                    mReviewDescription.Text = peopleReviewing == 1 ?
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewSectionSingleUserReviewingDescription) :
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ReviewSectionMultiUserReviewingDescription,
                            peopleReviewing);
                    break;
                case CodeReviewStatus.Approved:
                    mReviewTitle.Text = PlasticLocalization.GetString(
                            PlasticLocalization.Name.ReviewSectionApprovedTitle);
                    // Uses the total number of reviewers, not a filtered count, so one reviewer
                    // gives the singular text and any other number gives the plural text.
                    mReviewDescription.Text = reviewers.Count == 1 ?
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewSectionSingleUserApprovedDescription) :
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.ReviewSectionMultiUserApprovedDescription,
                            reviewers.Count);
                    break;
                // Any other status keeps the title and description from the previous call.
                default:
                    break;
            }

            // The icon is set for every status, with the success icon only when the review is
            // Approved.
            mReviewIcon.Source = reviewStatus == CodeReviewStatus.Approved ?
                PlasticImages.GetImage(PlasticImages.Name.StatusSuccessMedium, ThemeBrushes.Name.DarkSuccessIcon) :
                PlasticImages.GetImage(PlasticImages.Name.StatusInfoMedium, ThemeBrushes.Name.DarkInfoIcon);
        }

        void BuildComponents(
            bool isForMergeWindow,
            out Image reviewIcon,
            out TextBlock reviewTitle,
            out TextBlock reviewDescription)
        {
            reviewIcon = MergeRequestStatusSectionBuilder.CreateStatusIcon();
            reviewTitle = MergeRequestStatusSectionBuilder.CreateSectionTitleTextBlock(isForMergeWindow);

            DockPanel titleContainer = new DockPanel();
            titleContainer.AddChildren(left: new Control[] { reviewIcon, reviewTitle });

            reviewDescription = MergeRequestStatusSectionBuilder.BuildDescriptionTextBlock(string.Empty);
            // Indented to start under the title text, past the icon.
            reviewDescription.Margin = MergeRequestStatusSectionBuilder.BuildDescriptionMargin();

            Children.Add(titleContainer);
            Children.Add(reviewDescription);
        }

        readonly Image mReviewIcon;
        readonly TextBlock mReviewTitle;
        readonly TextBlock mReviewDescription;
    }
}
