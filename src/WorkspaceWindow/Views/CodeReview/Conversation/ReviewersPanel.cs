/*
 * Shows the reviewers of a code review in a bordered section with a header and an add-reviewer
 * button. Its content area switches between an empty-state image and a list of reviewer rows.
 * SetReviewers chooses which one to show, and both the image and the list panel are created once
 * and reused on later calls. Each row shows a status icon, an avatar or group icon, the name with
 * an optional author badge, and buttons that re-request a review or remove the reviewer through
 * the shared operations object. Clicks are wired through a ProtectedEventsTranslator, and each
 * Dispose detaches the handlers its BuildComponents attached.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Layout;
using Avalonia.Media.Imaging;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.Conversation;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation
{
    internal class ReviewersPanel : Border
    {
        internal Button AddReviewerButton { get { return mAddReviewerButton; } }

        internal ReviewersPanel(IReviewersPanelOperations reviewersPanelOperations)
        {
            mReviewersPanelOperations = reviewersPanelOperations;

            BuildComponents();
        }

        /// <summary>
        /// A null list and an empty list are treated the same: both show the empty-state image. For
        /// example, a call with three reviewers followed by a call with an empty list replaces the
        /// rows with the cached image. The list panel object is kept for the next non-empty call.
        /// </summary>
        internal void SetReviewers(List<Reviewer> reviewers)
        {
            if (reviewers == null || reviewers.Count == 0)
            {
                ReplaceContent(GetEmptyStateImage());
                return;
            }

            ReplaceContent(GetReviewersPanel(reviewers));
        }

        /// <summary>
        /// The list panel is still null if SetReviewers never got a non-empty list, hence the
        /// null-conditional call. Disposing it disposes every reviewer row it still holds.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mAddReviewerButton, AddReviewerButton_Click, mEventsTranslator);

            mReviewersListPanel?.Dispose();
        }

        /// <summary>
        /// Reuses one list panel across calls. Its SetReviewers disposes the previous rows before
        /// building new ones, so repeated calls do not pile up rows or click handlers.
        /// </summary>
        Control GetReviewersPanel(IEnumerable<Reviewer> reviewers)
        {
            if (mReviewersListPanel == null)
                mReviewersListPanel = new ReviewersListPanel();

            mReviewersListPanel.SetReviewers(reviewers, mReviewersPanelOperations);
            return mReviewersListPanel;
        }

        /// <summary>
        /// A vertical stack of ReviewerPanel rows. It only ever holds ReviewerPanel children, and
        /// ClearChildren relies on that.
        /// </summary>
        internal class ReviewersListPanel : StackPanel
        {
            internal ReviewersListPanel()
            {
                // Twice the default top margin separates the list from the section header above
                // it.
                Margin = ControlBuilder.Margin.DefaultTop * 2;
            }

            internal void Dispose()
            {
                ClearChildren();
            }

            internal void SetReviewers(
                IEnumerable<Reviewer> reviewers,
                IReviewersPanelOperations reviewersPanelOperations)
            {
                ClearChildren();

                foreach (Reviewer reviewer in reviewers)
                {
                    ReviewerPanel reviewerPanel = new ReviewerPanel(
                        reviewer, reviewersPanelOperations);
                    Children.Add(reviewerPanel);
                }
            }

            /// <summary>
            /// Each child is cast to ReviewerPanel and disposed so its button handlers are detached
            /// before removal. Adding any other control type to Children would make this cast throw
            /// InvalidCastException.
            /// </summary>
            void ClearChildren()
            {
                foreach (Control child in Children)
                {
                    ReviewerPanel reviewerPanel = (ReviewerPanel)child;
                    reviewerPanel.Dispose();
                }

                Children.Clear();
            }
        }

        /// <summary>
        /// One row for a single reviewer, laid out in five columns: status icon, avatar, name with
        /// badge, re-request button and delete button. The name column is the only star column, so
        /// it takes the remaining width. Only the reviewer's SEID is kept after building; the rest
        /// of the Reviewer is read once in BuildComponents.
        /// </summary>
        internal class ReviewerPanel : Grid
        {
            internal SEID Reviewer { get { return mReviewer; } }
            internal Button ReRequestReviewButton { get { return mReRequestReviewButton; } }
            internal Button DeleteButton { get { return mDeleteButton; } }

            internal ReviewerPanel(Reviewer reviewer, IReviewersPanelOperations reviewersPanelOperations)
            {
                mReviewersPanelOperations = reviewersPanelOperations;
                mReviewer = reviewer.Info.Reviewer;
                BuildComponents(reviewer);
            }

            internal void Dispose()
            {
                EventExceptionsCatcher.UnsetClickEvent(
                    mDeleteButton, DeleteButton_Click, mEventsTranslator);
                EventExceptionsCatcher.UnsetClickEvent(
                    mReRequestReviewButton, ReRequestReviewButton_Click, mEventsTranslator);
            }

            void ReRequestReviewButton_Click(object sender, RoutedEventArgs e)
            {
                mReviewersPanelOperations.ReRequestReview(mReviewer);
            }

            /// <summary>
            /// The row is hidden before the operations object is asked to remove the reviewer. The
            /// row itself stays in the list panel until the next SetReviewers or Dispose.
            /// </summary>
            void DeleteButton_Click(object sender, RoutedEventArgs e)
            {
                IsVisible = false;
                mReviewersPanelOperations.RemoveReviewer(mReviewer);
            }

            void BuildComponents(Reviewer reviewer)
            {
                Margin = new Thickness(0, 5);

                Image image = ControlBuilder.Images.CreateImage(
                    GetStatusImage(reviewer.Info.Status),
                    STATUS_IMAGE_SIZE);

                image.VerticalAlignment = VerticalAlignment.Center;
                Control reviewerImage = GetReviewerImage(reviewer);

                reviewerImage.VerticalAlignment = VerticalAlignment.Center;
                reviewerImage.Margin = new Thickness(5, 0, 5, 0);

                StackPanel userInfo = new StackPanel();
                userInfo.Orientation = Orientation.Horizontal;
                userInfo.Spacing = 5;

                TextBlock textBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                    reviewer.Name);
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                userInfo.Children.Add(textBlock);

                // The author badge is a rounded pill holding the localized author header in
                // extra-small semibold text. It sits after the name in the horizontal userInfo
                // stack.
                if (reviewer.IsAuthor)
                {
                    Border authorBorder = new Border();

                    authorBorder.VerticalAlignment = VerticalAlignment.Center;
                    authorBorder.CornerRadius = new CornerRadius(12);
                    authorBorder.Background = ThemeBrushes.GetBrush(
                        ThemeBrushes.Name.AvatarCommentAuthorBorder);

                    TextBlock authorTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewAuthorHeader));

                    authorTextBlock.VerticalAlignment = VerticalAlignment.Center;
                    authorTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                    authorTextBlock.Margin = new Thickness(7, 0, 6, 0);
                    authorTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.ExtraSmall);
                    authorTextBlock.FontWeight = FontWeight.SemiBold;

                    authorBorder.Child = authorTextBlock;

                    userInfo.Children.Add(authorBorder);
                }

                mReRequestReviewButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.IconReRequestReview),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CodeReviewReRequestReviewTooltipText));
                mReRequestReviewButton.Margin = ControlBuilder.Margin.DefaultLeft * 2;
                // The button is hidden while the status is Ongoing. It is shown for Approved,
                // Rejected or any other status value.
                mReRequestReviewButton.IsVisible = reviewer.Info.Status != CodeReviewStatus.Ongoing;

                mDeleteButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.IconDelete),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CodeReviewDeleteReviewerTooltipText));

                EventExceptionsCatcher.SetClickEvent(
                    mReRequestReviewButton, ReRequestReviewButton_Click, mEventsTranslator);
                EventExceptionsCatcher.SetClickEvent(
                    mDeleteButton, DeleteButton_Click, mEventsTranslator);

                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));

                SetColumn(image, 0);
                SetColumn(reviewerImage, 1);
                SetColumn(userInfo, 2);
                SetColumn(mReRequestReviewButton, 3);
                SetColumn(mDeleteButton, 4);

                Children.Add(image);
                Children.Add(reviewerImage);
                Children.Add(userInfo);
                Children.Add(mReRequestReviewButton);
                Children.Add(mDeleteButton);
            }

            /// <summary>
            /// A user gets an avatar built from their name. A group, flagged on the SEID, gets a
            /// generic group icon in a slot of the same 24-pixel width, so the names line up across
            /// rows.
            /// </summary>
            Control GetReviewerImage(Reviewer reviewer)
            {
                const int USER_IMAGE_SIZE = 24;

                if (!reviewer.Info.Reviewer.IsGroup)
                    return CreateUserImage(reviewer.Name, USER_IMAGE_SIZE);

                return CreateGroupImage(USER_IMAGE_SIZE);
            }

            static Control CreateUserImage(string name, int imageSize)
            {
                AvatarImage avatarImage = new AvatarImage();
                avatarImage.Width = imageSize;
                avatarImage.Height = imageSize;
                avatarImage.UserName = name;
                return avatarImage;
            }

            /// <summary>
            /// Only the width is fixed to the avatar size, and the smaller 18-pixel icon is
            /// centered inside it. This keeps the group column as wide as a user avatar.
            /// </summary>
            static Control CreateGroupImage(int imageSize)
            {
                Panel panel = new Panel();
                panel.Width = imageSize;

                Image image = ControlBuilder.Images.CreateImage(
                    PlasticImages.GetImage(PlasticImages.Name.IconGroup),
                    GROUP_IMAGE_SIZE);
                image.VerticalAlignment = VerticalAlignment.Center;
                image.HorizontalAlignment = HorizontalAlignment.Center;

                panel.Children.Add(image);
                return panel;
            }

            /// <summary>
            /// Maps each known status to an icon tinted with a theme brush: the accent for
            /// Approved, the normal foreground for Ongoing and the error foreground for Rejected.
            /// Any other status falls through to null, and that null is what gets passed to
            /// CreateImage.
            /// </summary>
            IImage GetStatusImage(CodeReviewStatus status)
            {
                switch (status)
                {
                    case CodeReviewStatus.Approved:
                        return PlasticImages.GetImage(
                            PlasticImages.Name.IconReviewApproved,
                            ThemeBrushes.Name.Accent);
                    case CodeReviewStatus.Ongoing:
                        return PlasticImages.GetImage(
                            PlasticImages.Name.IconReviewUndecided,
                            ThemeBrushes.Name.WindowForeground);
                    case CodeReviewStatus.Rejected:
                        return PlasticImages.GetImage(
                            PlasticImages.Name.IconReviewRejected,
                            ThemeBrushes.Name.ErrorForeground);
                }
                return null;
            }

            readonly IReviewersPanelOperations mReviewersPanelOperations;
            readonly SEID mReviewer;
            Button mReRequestReviewButton;
            Button mDeleteButton;

            readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
        }

        void AddReviewerButton_Click(object sender, RoutedEventArgs e)
        {
            mReviewersPanelOperations.AddReviewer();
        }

        void BuildComponents()
        {
            CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.Tiny);

            Margin = new Thickness(0, 0, 0, 20);
            Padding = new Thickness(20, 10);

            BorderBrush = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.CodeReviewBorderColor);
            BorderThickness = new Thickness(1);
            MinWidth = 350;

            // This panel is the only slot that SetReviewers changes. The header and the
            // add-reviewer button stay fixed.
            mContentPanel = new Panel();

            mAddReviewerButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddReviewer));

            mAddReviewerButton.VerticalAlignment = VerticalAlignment.Center;
            mAddReviewerButton.MinHeight = 25;

            EventExceptionsCatcher.SetClickEvent(
                mAddReviewerButton, AddReviewerButton_Click, mEventsTranslator);

            TextBlock sectionHeader = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ReviewersHeader));
            sectionHeader.FontWeight = FontWeight.SemiBold;
            sectionHeader.VerticalAlignment = VerticalAlignment.Center;
            ControlBuilder.TextBlocks.AddH4Class(sectionHeader);

            DockPanel sectionHeaderPanel = new DockPanel();
            sectionHeaderPanel.AddChildren(
                null, sectionHeader,
                null, mAddReviewerButton,
                null);

            DockPanel contentPanel = new DockPanel();
            contentPanel.AddChildren(
                sectionHeaderPanel,
                null,
                mContentPanel,
                null, null);

            Child = contentPanel;
        }

        /// <summary>
        /// The image is built once and cached, so each empty state re-adds the same instance
        /// instead of creating a new one.
        /// </summary>
        Control GetEmptyStateImage()
        {
            if (mEmptyStateImage != null)
                return mEmptyStateImage;

            mEmptyStateImage = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.NoReviewersYet));

            mEmptyStateImage.VerticalAlignment = VerticalAlignment.Center;
            mEmptyStateImage.HorizontalAlignment = HorizontalAlignment.Center;
            return mEmptyStateImage;
        }

        /// <summary>
        /// Clearing first matters because the same cached image or list panel is added again on
        /// later calls. Removing it from Children detaches it from its parent so it can be added
        /// once more.
        /// </summary>
        void ReplaceContent(Control content)
        {
            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(content);
        }

        readonly IReviewersPanelOperations mReviewersPanelOperations;
        Image mEmptyStateImage;
        Panel mContentPanel;
        Button mAddReviewerButton;
        ReviewersListPanel mReviewersListPanel;

        /// <summary>
        /// Used by the nested ReviewerPanel: 20 pixels for status icons and 18 for the group icon,
        /// which sits centered in a 24-pixel-wide slot.
        /// </summary>
        const int STATUS_IMAGE_SIZE = 20;
        const int GROUP_IMAGE_SIZE = 18;

        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
