/*
 * Builds the cell renderer for the code reviews table. Two columns, matched by their localized
 * names, get custom cells: a reviewers cell with a per-reviewer status tooltip, and a pair of
 * cells counting comments and open questions. Every other column goes to the shared query-view
 * renderer, with the review's status icon as emphasis. Rows may be plain ReviewInfo objects or
 * ExtendedRepObjectInfo wrappers, and GetReviewInfo unwraps either form together with the
 * repository spec used to resolve user names.
 */
using System;
using System.Collections.Generic;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Theme;
using Avalonia.Controls;
using Avalonia.Layout;
using Codice.CM.Common;
using Avalonia.Media;
using static AppUiFramework.DataGrid.CellPanels.PlasticTableCell;
using static PlasticGui.WorkspaceWindow.QueryViews.ViewQueryResult;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.CodeReviews
{
    internal static class CodeReviewsTableDefinition
    {
        /// <summary>
        /// Column names are compared with localized strings, so the match follows the current UI
        /// language; the shared renderer is built again on each call that reaches it.
        /// </summary>
        internal static Func<string, object, PlasticTableCell[]> BuildCellRenderFunction(
            QueryViewTableDefinition.IGetRepositorySpec getRepositorySpec)
        {
            return delegate (string columnName, object objectInfo)
            {
                if (columnName == PlasticLocalization
                        .GetString(PlasticLocalization.Name.PendingReviewAction))
                {
                    return GetReviewersCell(objectInfo, getRepositorySpec);
                }

                if (columnName == PlasticLocalization
                        .GetString(PlasticLocalization.Name.PendingCommentsOnCodeReview))
                {
                    return BuildCommentsAndQuestionsCells(GetReviewInfo(
                        objectInfo, getRepositorySpec, out _));
                }

                return QueryViewTableDefinition.BuildCellRenderFunction(
                    getRepositorySpec,
                    PlasticImages.Name.CodeReview,
                    PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewNoTitle),
                    /*getTextColor*/null,
                    /*getTextEmphasis*/delegate (string n, object e)
                    {
                        // The emphasis delegate ignores its own arguments and uses the captured
                        // objectInfo of the row being rendered.
                        return GetStatusIcon(GetReviewInfo(
                            objectInfo, getRepositorySpec, out _));
                    })(columnName, objectInfo);
            };
        }

        /// <summary>
        /// Adds one horizontal row per reviewer, a 16-pixel status icon followed by the resolved
        /// user name; returns an empty panel when Reviewers is null, even when the cell shows an
        /// assignee.
        /// </summary>
        static Panel GetReviewersTooltipPanel(ReviewInfo reviewInfo, RepositorySpec repSpec)
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Vertical;

            if (reviewInfo.Reviewers == null)
                return stackPanel;

            foreach (CodeReviewerInfo codeReviewer in reviewInfo.Reviewers)
            {
                StackPanel statusStackPanel = new StackPanel();
                statusStackPanel.Spacing = 5d;
                statusStackPanel.Orientation = Orientation.Horizontal;

                Image image = ControlBuilder.Images.CreateImage(
                    GetStatusIcon(codeReviewer.Status),
                    16d);
                image.VerticalAlignment = VerticalAlignment.Center;

                TextBlock userTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                    Plastic.API.GetUserName(repSpec.Server, codeReviewer.Reviewer));
                userTextBlock.VerticalAlignment = VerticalAlignment.Center;

                statusStackPanel.Children.Add(image);
                statusStackPanel.Children.Add(userTextBlock);

                stackPanel.Children.Add(statusStackPanel);
            }

            return stackPanel;
        }

        /// <summary>
        /// Takes its text from GetReviewers; no names gives a single empty cell with no tooltip.
        /// </summary>
        static PlasticTableCell[] GetReviewersCell(
            object objectInfo, QueryViewTableDefinition.IGetRepositorySpec getRepositorySpec)
        {
            ReviewInfo review = GetReviewInfo(
                objectInfo, getRepositorySpec, out RepositorySpec repSpec);

            List<string> reviewers = GetReviewers(review, repSpec);

            if (reviewers == null || reviewers.Count == 0)
            {
                return new[]
                {
                    new PlasticTableCell(
                        text: string.Empty)
                };
            }

            return new[]
            {
                new PlasticTableCell(
                    text: GetReviewersColumnText(reviewers),
                    toolTip: GetReviewersTooltipPanel(review, repSpec),
                    image: reviewers,
                    styleType: StyleType.ImageTextEmphasis)
            };
        }

        /// <summary>
        /// Example: a list holding A gives "A"; a list holding A, B and C gives "A +2".
        /// </summary>
        static string GetReviewersColumnText(List<string> reviewers)
        {
            if (reviewers.Count == 0)
                return string.Empty;

            if (reviewers.Count == 1)
                return reviewers[0];
            else
                return $"{reviewers[0]} +{reviewers.Count - 1}";
        }

        /// <summary>
        /// Returns exactly two cells, user comments first and then unanswered questions plus
        /// unresolved changes; a zero count gives an empty cell. Negative counts are clamped to
        /// zero before they are summed, so questions -1 with changes 3 shows 3.
        /// </summary>
        static PlasticTableCell[] BuildCommentsAndQuestionsCells(ReviewInfo reviewInfo)
        {
            int unansweredQuestionsCount = reviewInfo.UnansweredQuestionsCount;
            int unresolvedChangesCount = reviewInfo.UnresolvedChangesCount;

            if (unansweredQuestionsCount < 0)
            {
                unansweredQuestionsCount = 0;
            }

            if (unresolvedChangesCount < 0)
            {
                unresolvedChangesCount = 0;
            }

            int unansweredQuestionsAndUnresolvedCommentsCount =
                unansweredQuestionsCount + unresolvedChangesCount;

            return new[] {
                reviewInfo.UserCommentsCount > 0
                    ? new PlasticTableCell(
                        text: reviewInfo.UserCommentsCount.ToString(),
                        toolTip: PlasticLocalization.GetString(
                            PlasticLocalization.Name.CodeReviewComments,
                            reviewInfo.UserCommentsCount),
                        image: PlasticImages.GetImage(PlasticImages.Name.CommentsOutline, ThemeBrushes.Name.DialogForeground),
                        styleType: StyleType.ImageTextEmphasis)
                    : new PlasticTableCell(string.Empty),
                unansweredQuestionsAndUnresolvedCommentsCount > 0
                    ? new PlasticTableCell(
                        text: unansweredQuestionsAndUnresolvedCommentsCount.ToString(),
                        toolTip: PlasticLocalization.GetString(
                            PlasticLocalization.Name.CodeReviewQuestions,
                            unansweredQuestionsAndUnresolvedCommentsCount),
                        image: PlasticImages.GetImage(PlasticImages.Name.QuestionOutline, ThemeBrushes.Name.DialogForeground),
                        styleType: StyleType.ImageTextEmphasis)
                    : new PlasticTableCell(string.Empty)
            };
        }

        /// <summary>
        /// Extended rows carry their own repository spec, while plain rows take the spec from
        /// getRepositorySpec. The cast throws InvalidCastException when the row is neither a
        /// ReviewInfo nor a wrapper around one.
        /// </summary>
        static ReviewInfo GetReviewInfo(
            object objectInfo,
            QueryViewTableDefinition.IGetRepositorySpec getRepositorySpec,
            out RepositorySpec repSpec)
        {
            if (objectInfo is ExtendedRepObjectInfo extendedRepObjectInfo)
            {
                repSpec = extendedRepObjectInfo.RepSpec;
                return (ReviewInfo)extendedRepObjectInfo.RepObjectInfo;
            }

            repSpec = getRepositorySpec.Get();
            return (ReviewInfo)objectInfo;
        }

        /// <summary>
        /// Reviewers come first; with no reviewers list the assignee alone is listed, and with
        /// neither, null is returned and the cell stays empty. Names are resolved on
        /// repSpec.Server.
        /// </summary>
        static List<string> GetReviewers(ReviewInfo review, RepositorySpec repSpec)
        {
            if (review.Reviewers == null && review.Assignee != null)
            {
                return new List<string> {
                    Plastic.API.GetUserName(repSpec.Server, review.Assignee) };
            }

            if (review.Reviewers != null)
            {
                return review.Reviewers.ConvertAll(
                    reviewerInfo => Plastic.API.GetUserName(repSpec.Server, reviewerInfo.Reviewer));
            }

            return null;
        }

        /// <summary>
        /// StatusId is narrowed to a byte before it is read as CodeReviewStatus, so only its low
        /// eight bits choose the icon.
        /// </summary>
        static IImage GetStatusIcon(ReviewInfo reviewInfo)
        {
            return GetStatusIcon((CodeReviewStatus)(int)((byte)reviewInfo.StatusId));
        }

        /// <summary>
        /// Pending, NeedsChanges and Approved each get their own image and theme brush; any other
        /// status gives no icon.
        /// </summary>
        static IImage GetStatusIcon(CodeReviewStatus status)
        {
            switch (status)
            {
                case CodeReviewStatus.Pending:
                    return PlasticImages.GetImage(PlasticImages.Name.ReviewPending, ThemeBrushes.Name.DialogForeground);
                case CodeReviewStatus.NeedsChanges:
                    return PlasticImages.GetImage(PlasticImages.Name.ReviewNeedsChanges, ThemeBrushes.Name.PendingCommentsForegroundOnCodeReview);
                case CodeReviewStatus.Approved:
                    return PlasticImages.GetImage(PlasticImages.Name.ReviewApproved, ThemeBrushes.Name.ApprovedReviewForeground);
                default:
                    return null;
            }
        }
    }
}
