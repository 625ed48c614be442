/*
 * Renders the reviewers card of a merge request conversation. A title row holds an add-reviewer
 * button and, only when status operations are supplied, a mark-review button that opens a flyout
 * holding a ReviewStatusPopup. Below it, a content area shows either an empty-state image or a
 * list with one row per reviewer. The owner pushes data in through SetReviewInfo and
 * SetPendingComments, and user actions flow back out through the reviewers and status operation
 * interfaces. The empty-state image and the list panel are each built once and reused as the
 * content is swapped. Dispose detaches click handlers and disposes the popup and the list, which
 * in turn disposes each row.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation
{
    internal class ReviewersPanel : Border
    {
        /// <summary>
        /// Exposes the add-reviewer button built in BuildComponents; it is set once construction
        /// finishes.
        /// </summary>
        internal Button AddReviewerButton { get { return mAddReviewerButton; } }

        internal ReviewersPanel(
            IReviewersPanelOperations reviewersPanelOperations,
            IStatusPanelOperations statusPanelOperations)
        {
            mReviewersPanelOperations = reviewersPanelOperations;
            mStatusPanelOperations = statusPanelOperations;
            // statusPanelOperations may be null; BuildComponents then leaves out the mark-review
            // button, flyout and popup, so every later use of them is guarded.
            BuildComponents();
        }

        internal void SetReviewInfo(
            CodeReviewStatus? currentReviewerStatus, List<Reviewer> reviewers)
        {
            if (mMarkReviewButton != null)
            {
                // The button starts disabled (see BuildMarkReviewButton) and is enabled only once
                // a status arrives; a null status disables it again and leaves the popup's last
                // status as it was.
                mMarkReviewButton.IsEnabled = currentReviewerStatus.HasValue;
                if (currentReviewerStatus.HasValue)
                    mReviewStatusPopup?.SetCurrentReviewerStatus(currentReviewerStatus.Value);
            }

            // Null and empty lists are treated alike: both show the cached empty-state image, and
            // the list panel keeps its old rows, unseen, until the next non-empty call.
            if (reviewers == null || reviewers.Count == 0)
            {
                ReplaceContent(GetEmptyStateImage());
                return;
            }

            ReplaceContent(GetReviewersPanel(reviewers));
        }

        internal void SetPendingComments(int numOfPendingChanges, int numOfPendingQuestions)
        {
            // Only forwards the counts to the popup; without status operations there is no popup
            // and the call does nothing.
            mReviewStatusPopup?.SetData(numOfPendingChanges, numOfPendingQuestions);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mAddReviewerButton, AddReviewerButton_Click);

            if (mMarkReviewButton != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    mMarkReviewButton, MarkReviewButton_Click);
            }

            mReviewStatusPopup?.Dispose();
            // The list panel's Dispose disposes every reviewer row it holds, detaching their
            // button handlers.
            mReviewersListPanel?.Dispose();
        }

        Control GetReviewersPanel(IEnumerable<Reviewer> reviewers)
        {
            // The list panel is created on the first non-empty reviewer list and reused
            // afterwards; SetReviewers rebuilds its rows on each call, disposing the old ones.
            if (mReviewersListPanel == null)
                mReviewersListPanel = new ReviewersListPanel();

            mReviewersListPanel.SetReviewers(reviewers, mReviewersPanelOperations);
            return mReviewersListPanel;
        }

        void AddReviewerButton_Click(
            object sender, RoutedEventArgs e)
        {
            mReviewersPanelOperations.AddReviewer();
        }

        void MarkReviewButton_Click(
            object sender, RoutedEventArgs e)
        {
            // Opens the popup below the button, left-aligned, following the placement set in
            // BuildMarkReviewButton.
            mFlyout?.ShowAt(mMarkReviewButton);
        }

        void BuildComponents()
        {
            // The card is a rounded, one-unit bordered box with 20 units of space below it, 20
            // horizontal and 10 vertical padding, and at least 350 units wide.
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Medium);
            Margin = new Avalonia.Thickness(0, 0, 0, 20);
            Padding = new Avalonia.Thickness(20, 10);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.PanelBorder);
            BorderThickness = new Avalonia.Thickness(1);
            MinWidth = 350;

            // The swappable slot that ReplaceContent clears and refills; it has to exist before
            // SetReviewInfo runs, which the constructor ensures.
            mContentPanel = new Panel();

            mAddReviewerButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ReviewersAdd));
            mAddReviewerButton.MinHeight = 25;
            mAddReviewerButton.VerticalAlignment = VerticalAlignment.Center;
            mEventExceptionsCatcher.SetClickEvent(
                mAddReviewerButton, AddReviewerButton_Click);

            TextBlock titleLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ReviewersTitle));
            titleLabel.FontWeight = FontWeight.SemiBold;
            titleLabel.VerticalAlignment = VerticalAlignment.Center;
            TextBlocks.AddH4Class(titleLabel);

            if (mStatusPanelOperations != null)
                mMarkReviewButton = BuildMarkReviewButton();

            DockPanel titlePanel = new DockPanel();
            // The title label and the action buttons go into separate slots of the title row; the
            // mark-review button follows the add button only when it was built.
            titlePanel.AddChildren(null, new Control[] { titleLabel }, null,
                mMarkReviewButton != null ?
                    new Control[] { mAddReviewerButton, mMarkReviewButton } :
                    new Control[] { mAddReviewerButton });

            DockPanel contentPanel = new DockPanel();

            // The title row and the content slot go into the outer dock panel, which becomes the
            // card's single child.
            contentPanel.AddChildren(titlePanel, null, mContentPanel);

            Child = contentPanel;
        }

        Button BuildMarkReviewButton()
        {
            // Flyout and popup are created together: the popup is given the flyout that hosts it
            // and the status operations, and becomes the flyout's content.
            mFlyout = new Flyout();
            mFlyout.Placement = PlacementMode.BottomEdgeAlignedLeft;

            mReviewStatusPopup = new ReviewStatusPopup(mFlyout, mStatusPanelOperations);

            mFlyout.Content = mReviewStatusPopup;

            Button markReviewButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewMark));

            markReviewButton.Classes.Add("flyoutButton");
            markReviewButton.MinHeight = 25;
            markReviewButton.Margin = ControlBuilder.Margin.DefaultLeft;
            markReviewButton.VerticalAlignment = VerticalAlignment.Center;
            
            // We don't enable the button until we receive the status
            markReviewButton.IsEnabled = false;

            mEventExceptionsCatcher.SetClickEvent(markReviewButton, MarkReviewButton_Click);

            return markReviewButton;
        }

        Control GetEmptyStateImage()
        {
            // Built on first use and cached, so repeated empty states reuse the same image
            // control.
            if (mEmptyStateImage != null)
                return mEmptyStateImage;

            mEmptyStateImage = Images.CreateImage(PlasticImages.GetImage(
                PlasticImages.Name.EmptyStateReviewers));
            mEmptyStateImage.VerticalAlignment = VerticalAlignment.Center;
            mEmptyStateImage.HorizontalAlignment = HorizontalAlignment.Center;
            return mEmptyStateImage;
        }

        void ReplaceContent(Control content)
        {
            // After this the slot holds exactly one child; the previous content is removed but not
            // disposed, so the cached image and list stay usable.
            mContentPanel!.Children.Clear();
            mContentPanel.Children.Add(content);
        }

        /// <summary>
        /// Vertical stack of ReviewerPanel rows, set off with twice the default top margin.
        /// </summary>
        internal class ReviewersListPanel : StackPanel
        {
            internal ReviewersListPanel()
            {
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
                // Old rows are disposed before new ones are added, so their click handlers are
                // detached before the controls are dropped.
                ClearChildren();

                foreach (Reviewer reviewer in reviewers)
                {
                    ReviewerPanel reviewerPanel = new ReviewerPanel(
                        reviewer, reviewersPanelOperations);
                    Children.Add(reviewerPanel);
                }
            }

            void ClearChildren()
            {
                // Every child is treated as a ReviewerPanel; this holds because SetReviewers is
                // the only place that adds children.
                foreach (ReviewerPanel reviewerPanel in Children)
                    reviewerPanel.Dispose();

                Children.Clear();
            }
        }

        /// <summary>
        /// One reviewer row in a five-column grid: status icon, avatar or group icon, a name column
        /// taking the remaining width, then re-request and delete buttons in the last two
        /// auto-sized columns.
        /// </summary>
        internal class ReviewerPanel : Grid
        {
            internal SEID Reviewer { get { return mReviewer; } }
            internal Button ReRequestReviewButton { get { return mReRequestReviewButton; } }
            internal Button DeleteButton { get { return mDeleteButton; } }

            internal ReviewerPanel(
                Reviewer reviewer, IReviewersPanelOperations reviewersPanelOperations)
            {
                mReviewersPanelOperations = reviewersPanelOperations;
                // Only the reviewer's SEID is kept; it identifies the reviewer in the re-request
                // and remove calls.
                mReviewer = reviewer.Info.Reviewer;
                BuildComponents(reviewer);
            }

            internal void Dispose()
            {
                // Both buttons stay null when the row was built without operations, so each unhook
                // is guarded.
                if (mDeleteButton != null)
                {
                    mEventExceptionsCatcher.UnsetClickEvent(
                        mDeleteButton, DeleteButton_Click);
                }

                if (mReRequestReviewButton != null)
                {
                    mEventExceptionsCatcher.UnsetClickEvent(
                        mReRequestReviewButton, ReRequestReviewButton_Click);
                }
            }

            void ReRequestReviewButton_Click(object sender, RoutedEventArgs e)
            {
                mReviewersPanelOperations.ReRequestReview(mReviewer);
            }

            void DeleteButton_Click(object sender, RoutedEventArgs e)
            {
                // The row hides itself at once, before the remove call; it stays in the list until
                // the next SetReviewers rebuilds the rows.
                IsVisible = false;
                mReviewersPanelOperations.RemoveReviewer(mReviewer);
            }

            void BuildComponents(Reviewer reviewer)
            {
                Margin = new Avalonia.Thickness(0, 5);

                Image statusImage = Images.CreateImage(
                    GetStatusImage(reviewer.Info.Status), 20);
                statusImage.VerticalAlignment = VerticalAlignment.Center;

                Control reviewerImage = GetReviewerImage(reviewer);
                reviewerImage.VerticalAlignment = VerticalAlignment.Center;
                reviewerImage.Margin = new Avalonia.Thickness(5, 0, 5, 0);

                StackPanel reviewerNamePanel = new StackPanel();
                reviewerNamePanel.Orientation = Orientation.Horizontal;
                reviewerNamePanel.Spacing = 5;

                TextBlock reviewerNameLabel = TextBlocks.CreateTextBlock(reviewer.Name);
                reviewerNameLabel.VerticalAlignment = VerticalAlignment.Center;
                reviewerNamePanel.Children.Add(reviewerNameLabel);

                // Authors get a rounded, small semibold badge beside the name, sharing the name's
                // horizontal stack with five units of spacing.
                if (reviewer.IsAuthor)
                {
                    Border authorBorder = new Border();
                    authorBorder.VerticalAlignment = VerticalAlignment.Center;
                    authorBorder.CornerRadius = new Avalonia.CornerRadius(12);
                    authorBorder.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.AuthorLabel);

                    TextBlock labelText = TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CodeReviewAuthorLabelText));
                    labelText.VerticalAlignment = VerticalAlignment.Center;
                    labelText.HorizontalAlignment = HorizontalAlignment.Center;
                    labelText.Margin = new Avalonia.Thickness(7, 0, 6, 0);
                    labelText.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Small);
                    labelText.FontWeight = FontWeight.SemiBold;
                    authorBorder.Child = labelText;

                    reviewerNamePanel.Children.Add(authorBorder);
                }

                // Column 2 is the only star column, so it takes the leftover width and pushes the
                // two button columns to the right edge.
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));

                Grid.SetColumn(statusImage, 0);
                Grid.SetColumn(reviewerImage, 1);
                Grid.SetColumn(reviewerNamePanel, 2);

                Children.Add(statusImage);
                Children.Add(reviewerImage);
                Children.Add(reviewerNamePanel);

                // Without reviewer operations the row is read-only: the images and name are shown,
                // but no buttons are created.
                if (mReviewersPanelOperations == null)
                    return;

                mReRequestReviewButton = Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.CodeReviewReload),
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReviewersReRequest));
                mReRequestReviewButton.Margin = ControlBuilder.Margin.DefaultLeft * 2;
                // Pending reviewers get no re-request button; the button keeps its column, so the
                // delete button does not shift.
                mReRequestReviewButton.IsVisible =
                    reviewer.Info.Status != CodeReviewStatus.Pending;

                mDeleteButton = Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.DeleteRectangular),
                    PlasticLocalization.GetString(PlasticLocalization.Name.Deletelabel));

                mEventExceptionsCatcher.SetClickEvent(
                    mReRequestReviewButton, ReRequestReviewButton_Click);
                mEventExceptionsCatcher.SetClickEvent(
                    mDeleteButton, DeleteButton_Click);

                Grid.SetColumn(mReRequestReviewButton, 3);
                Grid.SetColumn(mDeleteButton, 4);

                Children.Add(mReRequestReviewButton);
                Children.Add(mDeleteButton);
            }

            Control GetReviewerImage(Reviewer reviewer)
            {
                // Group reviewers get a user-group icon in a panel IMAGE_SIZE wide; individual
                // users get an avatar looked up by display name at IMAGE_SIZE by IMAGE_SIZE.
                return reviewer.Info.Reviewer.IsGroup ?
                    CreateGroupImage(IMAGE_SIZE) :
                    CreateUserImage(reviewer.Name, IMAGE_SIZE);
            }

            static Control CreateUserImage(string name, int imageSize)
            {
                AvatarImage image = new AvatarImage();
                image.Width = imageSize;
                image.Height = imageSize;
                image.UserName = name;
                return image;
            }

            static Control CreateGroupImage(int imageSize)
            {
                Panel imagePanel = new Panel();
                imagePanel.Width = imageSize;

                Image groupImage = Images.CreateImage(
                    PlasticImages.GetImage(PlasticImages.Name.UserGroup), 18);
                groupImage.VerticalAlignment = VerticalAlignment.Center;
                groupImage.HorizontalAlignment = HorizontalAlignment.Center;
                imagePanel.Children.Add(groupImage);

                return imagePanel;
            }

            IImage GetStatusImage(CodeReviewStatus status)
            {
                // Pending maps to the in-progress tint, rejected to the danger border tint and
                // approved to the success tint. Any other status returns null, which is passed on
                // to Images.CreateImage as is.
                switch (status)
                {
                    case CodeReviewStatus.Pending:
                        return PlasticImages.GetImage(PlasticImages.Name.CodeReviewReview,
                            ThemeBrushes.Name.CommitStatusInProgress);
                    case CodeReviewStatus.Rejected:
                        return PlasticImages.GetImage(PlasticImages.Name.CodeReviewRejected,
                            ThemeBrushes.Name.ButtonDangerBorder);
                    case CodeReviewStatus.Approved:
                        return PlasticImages.GetImage(PlasticImages.Name.CodeReviewStatus,
                            ThemeBrushes.Name.CommitStatusSuccess);
                    default:
                        return null;
                }
            }

            readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
            Button? mReRequestReviewButton;
            Button? mDeleteButton;

            readonly IReviewersPanelOperations? mReviewersPanelOperations;
            readonly SEID mReviewer;

            /// <summary>
            /// Shared by the avatar and group image builders so both kinds of reviewer take the
            /// same width.
            /// </summary>
            internal const int IMAGE_SIZE = 24;
        }

        /// <summary>
        /// These controls are built once and reused across SetReviewInfo calls; mMarkReviewButton,
        /// mFlyout and mReviewStatusPopup stay null when no status operations were given.
        /// </summary>
        Avalonia.Controls.Image mEmptyStateImage;
        Panel mContentPanel;
        Button mAddReviewerButton;
        Button mMarkReviewButton;
        Flyout mFlyout;
        ReviewStatusPopup mReviewStatusPopup;
        ReviewersListPanel mReviewersListPanel;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly IReviewersPanelOperations mReviewersPanelOperations;
        readonly IStatusPanelOperations mStatusPanelOperations;
    }
}
