/*
 * Builds the cell renderer for the code reviews table: a function that takes a localized column
 * title and a row object, resolves the review and its repository, and returns the cells for that
 * column. The reviewers and comments columns are built here, and every other column goes to the
 * generic query view renderer with a review status icon. A row is either a bare ReviewInfo or an
 * ExtendedRepObjectInfo that carries its own repository, and GetReviewInfo unwraps both. Columns
 * are matched by their localized titles, so the renderer and the headers must use the same
 * strings.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;
using static PlasticGui.WorkspaceWindow.QueryViews.ViewQueryResult;

using AppUiFramework.ControlBuilder;
using CellPanels = AppUiFramework.DataGrid.CellPanels;
using Icons = AppUiFramework.PlasticImages;
using Theme = AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests
{
    internal static class CodeReviewsTableDefinition
    {
        /// <summary>
        /// The returned closure keeps getRepositorySpec and resolves the review once on each call,
        /// so each cell works out its own repository.
        /// </summary>
        internal static Func<string, object, CellPanels.PlasticTableCell[]> BuildCellRenderFunction(
            IGetRepositorySpec getRepositorySpec)
        {
            return (string columnName, object objectInfo) =>
            {
                ReviewInfo reviewInfo = GetReviewInfo(objectInfo, getRepositorySpec, out RepositorySpec repSpec);
                // An empty reviewer list gives one blank cell. Otherwise it gives a hyperlink cell
                // with the summary text, a tooltip listing each reviewer and the raw name list.
                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ColumnTitleReviewers))
                {
                    var reviewers = RepObjectInfoView.GetReviewerNames(repSpec, reviewInfo);
                    if (reviewers.Count == 0)
                        return new CellPanels.PlasticTableCell[] { new CellPanels.PlasticTableCell(string.Empty)};

                    return new CellPanels.PlasticTableCell[] {
                        new CellPanels.PlasticTableCell(
                            GetReviewersColumnText(reviewers),
                            GetReviewersTooltipPanel(reviewInfo, repSpec), reviewers,
                            CellPanels.PlasticTableCell.StyleType.Hyperlink)};
                }
                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ColumnTitleComments))
                {
                    // Each count is raised to at least zero before adding, so counts of -1 and 3
                    // give 3 rather than 2.
                    int unresolvedCount = Math.Max(0, reviewInfo.UnansweredQuestionsCount)
                        + Math.Max(0, reviewInfo.UnresolvedChangesCount);
                    // The comments column always returns two cells, user comments and then
                    // unresolved items, and each is blank when its count is zero.
                    return new CellPanels.PlasticTableCell[]{
                        reviewInfo.UserCommentsCount > 0 ?
                            new CellPanels.PlasticTableCell(reviewInfo.UserCommentsCount.ToString(),
                            PlasticLocalization.GetString(
                                PlasticLocalization.Name.CommentsInfoTooltip, reviewInfo.UserCommentsCount),
                                Icons.GetImage(Icons.Name.CommentSmall),
                                CellPanels.PlasticTableCell.StyleType.Hyperlink)
                            : new CellPanels.PlasticTableCell(string.Empty),
                        unresolvedCount > 0 ?
                            new CellPanels.PlasticTableCell(unresolvedCount.ToString(),
                            PlasticLocalization.GetString(
                                PlasticLocalization.Name.UnresolvedInfoTooltip, unresolvedCount),
                                Icons.GetImage(Icons.Name.Warning16),
                                CellPanels.PlasticTableCell.StyleType.Hyperlink)
                            : new CellPanels.PlasticTableCell(string.Empty)
                    };
                }
                // Every other column is handed to the generic renderer, whose status-icon callback
                // ignores its arguments and uses the review resolved above. That renderer is built
                // again for every cell and its one result is wrapped in an array.
                return new CellPanels.PlasticTableCell[] { QueryViewTableDefinition.BuildCellRenderFunction(
                    getRepositorySpec, Icons.Name.CheckinReview,
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnTitleName),
                    null, (string a, object c) => GetStatusIcon(reviewInfo)).Invoke(columnName, objectInfo) };
            };
        }

        /// <summary>
        /// Builds one horizontal line per reviewer: a 16-pixel status icon, then the user name
        /// looked up on the repository's server. It is rebuilt each time the reviewers cell
        /// renders.
        /// </summary>
        static Panel GetReviewersTooltipPanel(ReviewInfo reviewInfo, RepositorySpec repSpec)
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Vertical;

            foreach (CodeReviewerInfo reviewerInfo in reviewInfo.Reviewers)
            {
                StackPanel reviewerLine = new StackPanel();
                reviewerLine.Spacing = 5;
                reviewerLine.Orientation = Orientation.Horizontal;

                var image = Images.CreateImage(GetStatusIcon(reviewerInfo.Status), 16);
                image.VerticalAlignment = VerticalAlignment.Center;

                var textBlock = TextBlocks.CreateTextBlock(Plastic.API.GetUserName(repSpec.Server, reviewerInfo.Reviewer));
                textBlock.VerticalAlignment = VerticalAlignment.Center;

                reviewerLine.Children.Add(image);
                reviewerLine.Children.Add(textBlock);

                result.Children.Add(reviewerLine);
            }
            return result;
        }

        /// <summary>
        /// Shows the first name and how many others there are. For example, ["a","b","c"] gives "a
        /// +2" and ["a"] gives "a".
        /// </summary>
        static string GetReviewersColumnText(List<string> reviewers)
        {
            if (reviewers.Count == 0)
                return string.Empty;

            if (reviewers.Count == 1)
                return reviewers[0];

            return $"{reviewers[0]} +{reviewers.Count-1}";
        }

        /// <summary>
        /// A wrapped row supplies its own repository, and a bare row uses the shared spec. A row
        /// that is neither kind throws InvalidCastException.
        /// </summary>
        static ReviewInfo GetReviewInfo(
            object objectInfo, IGetRepositorySpec getRepositorySpec,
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

        static IImage GetStatusIcon(ReviewInfo reviewInfo)
        {
            // The numeric StatusId is cast to CodeReviewStatus before the lookup.
            return GetStatusIcon((CodeReviewStatus)reviewInfo.StatusId);
        }

        /// <summary>
        /// Any status other than the three below returns null, so that reviewer or row shows no
        /// icon.
        /// </summary>
        static IImage GetStatusIcon(CodeReviewStatus status)
        {
            switch (status)
            {
                case CodeReviewStatus.NotDecided:
                    return Icons.GetImage(Icons.Name.CodeReviewNotDecided16, Theme.ThemeBrushes.Name.SmallIconDarkBlue);
                case CodeReviewStatus.Approved:
                    return Icons.GetImage(Icons.Name.CodeReviewApproved16, Theme.ThemeBrushes.Name.SmallIconGreen);
                case CodeReviewStatus.Rejected:
                    return Icons.GetImage(Icons.Name.CodeReviewRejected16, Theme.ThemeBrushes.Name.SmallIconRed);
            }
            return null;
        }
    }
}
