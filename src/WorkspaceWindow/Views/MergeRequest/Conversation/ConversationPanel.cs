/*
 * Builds and feeds the conversation view of a code review or merge request. The view is a
 * scrolling two-column grid: the description, the optional merge status panels and the
 * conversation details sit on the left, and the reviewers, email subscription and attributes
 * panels sit on the right. The constructor stores the workspace services needed to launch
 * changeset diffs and then builds every child panel once. After that, callers push data through
 * the Set methods, which hand it to the child panel that displays it. The merge status panels
 * exist only when the view is built for a merge request, so every call that touches them checks
 * for null. Dispose releases the child panels and the width bindings created during construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using Avalonia;
using Avalonia.Data;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation
{
    /// <summary>
    /// The panel passes itself to ConversationDetailsPanel as a constructor argument, so that panel
    /// holds a reference back to this object.
    /// </summary>
    public class ConversationPanel : Panel, TimelineCommentPanel.ILaunchDiffs
    {
        internal ConversationPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            long reviewId,
            MergeRequestStatus mergeRequestStatus,
            bool isMergeRequest,
            long reviewedObjectId,
            bool isBranch,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            IReviewersPanelOperations reviewersPanelOperations,
            IEmailSubscriptionStatusOperations emailSubscriptionStatusOperations,
            ICompletedMergeRequestStatusPanelOperations completedMergeRequestStatusPanelOperations,
            IStatusPanelOperations statusPanelOperations,
            LaunchWindow.IWindowHandler launchWindowHandler,
            PlasticWindow plasticWindow,
            Window parent,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            FileChangeCommentPanel.INavigate navigate,
            AppUiFramework.Controls.RichTextBox.UsersCompletionPopup.IDataProvider usersProvider)
        {
            // These fields must be assigned before BuildComponents runs, because BuildComponents
            // reads mWorkspaceWindow when it creates the attributes panel.
            mWkInfo = wkInfo;
            mRepSpec = repSpec;

            mRefreshView = refreshView;
            mRegisterDiffWindows = registerDiffWindows;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;

            BuildComponents(
                repSpec,
                reviewId,
                mergeRequestStatus,
                isMergeRequest,
                reviewedObjectId,
                isBranch,
                conversationDetailsPanelOperations,
                reviewersPanelOperations,
                emailSubscriptionStatusOperations,
                completedMergeRequestStatusPanelOperations,
                statusPanelOperations,
                launchWindowHandler,
                plasticWindow,
                parent,
                navigate,
                usersProvider);
        }

        /// <summary>
        /// Opens the diff window for the given changeset using the workspace and updater services
        /// stored by the constructor; the changeset id comes from the caller.
        /// </summary>
        void TimelineCommentPanel.ILaunchDiffs.LaunchChangesetDiffs(long changesetId)
        {
            DiffWindow.LaunchChangesetDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                changesetId);
        }

        /// <summary>
        /// Updates the reviewer list and the current user's own review status, and also passes the
        /// overall status to the in-progress merge panel. That panel receives only each reviewer's
        /// Info, and the call is skipped when the panel was never built. The attributes panel is
        /// refreshed afterwards.
        /// </summary>
        internal void SetReviewInfo(
            CodeReviewStatus reviewStatus,
            CodeReviewStatus? currentReviewerStatus,
            List<Reviewer> reviewers,
            bool isReviewRequired)
        {
            mReviewersPanel.SetReviewInfo(currentReviewerStatus, reviewers);

            mInProgressMergeRequestStatusPanel?.SetReviewInfo(
                reviewStatus, reviewers.Select(reviewer => reviewer.Info).ToList(),
                isReviewRequired);

            mAttributesPanel.Refresh();
        }

        /// <summary>
        /// Forwards the counts of pending changes and pending questions to the reviewers panel
        /// only.
        /// </summary>
        internal void SetPendingComments(int numOfPendingChanges, int numOfPendingQuestions)
        {
            mReviewersPanel.SetPendingComments(numOfPendingChanges, numOfPendingQuestions);
        }

        /// <summary>
        /// Splits one comment list between two panels. The first comment of type
        /// MergeRequestDescription goes to the description panel, or null if there is none. Every
        /// comment of any other type goes to the conversation details panel. Any further
        /// description-type comments are shown in neither panel.
        /// </summary>
        internal void SetComments(
            List<ConversationComment> comments,
            Codice.Client.Common.ResolvedUser currentUser)
        {
            mDescriptionPanel.SetDescription(
                comments.FirstOrDefault(item => item.CommentType == ConversationComment.Type.MergeRequestDescription));

            mConversationDetailsPanel.SetComments(
                comments.Where(item => item.CommentType != ConversationComment.Type.MergeRequestDescription),
                currentUser);
        }

        /// <summary>
        /// Pushes merge state to the status panels and picks which one is visible. For example,
        /// Merged or Closed shows the completed panel, while Open or InProgress shows the
        /// in-progress panel. Any other status hides both panels.
        /// </summary>
        internal void SetMergeInfo(
            MergeRequestStatus status,
            BranchInfo reviewedBranch,
            BranchInfo baseBranch,
            bool hasConflicts,
            bool isCurrentUserAdmin,
            bool isBranchHidden)
        {
            if (mCompletedMergeRequestStatusPanel != null)
            {
                mCompletedMergeRequestStatusPanel.SetMergeInfo(status, isBranchHidden);
                mCompletedMergeRequestStatusPanel.IsVisible =
                    status == MergeRequestStatus.Merged ||
                    status == MergeRequestStatus.Closed;
            }

            if (mInProgressMergeRequestStatusPanel != null)
            {
                mInProgressMergeRequestStatusPanel.SetMergeInfo(
                    status, reviewedBranch, baseBranch, hasConflicts, isCurrentUserAdmin);
                mInProgressMergeRequestStatusPanel.IsVisible =
                    status == MergeRequestStatus.Open ||
                    status == MergeRequestStatus.InProgress;
            }

            // The conversation details receive only the shortened name of the base branch, not the
            // full BranchInfo.
            mConversationDetailsPanel.SetMergeInfo(
                status, GetShorten.BranchNameFromBranch(baseBranch), isBranchHidden);
        }

        /// <summary>
        /// The email subscription panel starts hidden, so it stays hidden until a caller passes
        /// true here.
        /// </summary>
        internal void SetEmailSubscriptionStatusPanelVisibility(bool isVisible)
        {
            mEmailSubscriptionStatusPanel.IsVisible = isVisible;
        }

        internal void EnableSubscriptionButton()
        {
            mEmailSubscriptionStatusPanel.EnableSubscriptionButton();
        }

        internal void DisableSubscriptionButton()
        {
            mEmailSubscriptionStatusPanel.DisableSubscriptionButton();
        }

        internal void SetSubscriptionStatus(SubscriptionStatus status)
        {
            mEmailSubscriptionStatusPanel.SetSubscriptionStatus(status);
        }

        /// <summary>
        /// Asks the description panel how to handle unsaved description edits; the caller reads
        /// cancel from that panel to decide whether to abort.
        /// </summary>
        internal void HandleUnsavedDescription(out bool cancel)
        {
            mDescriptionPanel.HandleUnsavedDescription(out cancel);
        }

        internal void RedrawItemPaths()
        {
            mConversationDetailsPanel.RedrawItemPaths();
        }

        /// <summary>
        /// Disposes each child panel, skipping the merge status panels when they were never built,
        /// and then releases the width subscriptions made by BindWidths.
        /// </summary>
        internal void Dispose()
        {
            mDescriptionPanel.Dispose();
            mReviewersPanel.Dispose();
            mEmailSubscriptionStatusPanel.Dispose();
            mAttributesPanel.Dispose();
            mConversationDetailsPanel.Dispose();
            mCompletedMergeRequestStatusPanel?.Dispose();
            mInProgressMergeRequestStatusPanel?.Dispose();

            foreach (IDisposable binding in mBindingsToDispose)
                binding.Dispose();
        }

        /// <summary>
        /// Makes the target's Width follow the source's current Bounds width at LocalValue
        /// priority. For example, a reviewers panel laid out 280 wide makes the target 280 wide.
        /// The subscription is kept in mBindingsToDispose so that Dispose can end it.
        /// </summary>
        void BindWidths(Control target, Control source)
        {
            var widthObservable = source.GetBindingObservable(BoundsProperty).Select(x => x.Value.Width);
            mBindingsToDispose.Add(target.Bind(WidthProperty, widthObservable, BindingPriority.LocalValue));
        }

        private void BuildComponents(
            RepositorySpec repSpec,
            long reviewId,
            MergeRequestStatus mergeRequestStatus,
            bool isMergeRequest,
            long reviewedObjectId,
            bool isBranch,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            IReviewersPanelOperations reviewersPanelOperations,
            IEmailSubscriptionStatusOperations emailSubscriptionStatusOperations,
            ICompletedMergeRequestStatusPanelOperations completedMergeRequestStatusPanelOperations,
            IStatusPanelOperations statusPanelOperations,
            LaunchWindow.IWindowHandler launchWindowHandler,
            PlasticWindow plasticWindow,
            Window parent,
            FileChangeCommentPanel.INavigate navigate,
            AppUiFramework.Controls.RichTextBox.UsersCompletionPopup.IDataProvider usersProvider)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ConversationBackground);

            // Each side gets a margin of 40 and the top and bottom a margin of 20.
            var grid = new Grid { Margin = new Thickness(40, 20) };

            // Horizontal scrolling is disabled so the grid is sized to the viewport width and its
            // star column can shrink; vertical scrolling appears only when the content is too
            // tall.
            var scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            };

            mDescriptionPanel = new DescriptionPanel(
                repSpec,
                reviewId,
                parent,
                usersProvider);

            mReviewersPanel = new ReviewersPanel(
                reviewersPanelOperations,
                statusPanelOperations);
            mReviewersPanel.VerticalAlignment = VerticalAlignment.Top;
            mReviewersPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft * 2;

            mEmailSubscriptionStatusPanel = new EmailSubscriptionStatusPanel(
                repSpec,
                emailSubscriptionStatusOperations);
            mEmailSubscriptionStatusPanel.VerticalAlignment = VerticalAlignment.Top;
            mEmailSubscriptionStatusPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft * 2;
            // Hidden until SetEmailSubscriptionStatusPanelVisibility(true) is called.
            mEmailSubscriptionStatusPanel.IsVisible = false;

            mAttributesPanel = new RepObjectAttributesPanel(repSpec,
                reviewedObjectId, isBranch, mWorkspaceWindow, parent);
            mAttributesPanel.VerticalAlignment = VerticalAlignment.Top;
            mAttributesPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft * 2;
            mConversationDetailsPanel = new ConversationDetailsPanel(
                repSpec,
                mergeRequestStatus,
                conversationDetailsPanelOperations,
                this,
                navigate,
                usersProvider);

            // Both merge status panels are created only for merge requests and start hidden;
            // SetMergeInfo later shows one of them according to the status.
            if (isMergeRequest)
            {
                mCompletedMergeRequestStatusPanel = new CompletedMergeRequestStatusPanel(
                    completedMergeRequestStatusPanelOperations);
                mCompletedMergeRequestStatusPanel.IsVisible = false;

                mInProgressMergeRequestStatusPanel = InProgressMergeRequestStatusPanel.BuildForMergeWindow(
                    repSpec, launchWindowHandler, plasticWindow);
                mInProgressMergeRequestStatusPanel.IsVisible = false;
            }

            // The left column stacks, from top to bottom, the description, the completed status
            // panel, the in-progress status panel and the conversation details, with 10 between
            // items.
            var leftPanel = new StackPanel { Spacing = 10 };

            leftPanel.Children.Add(mDescriptionPanel);

            // The merge panels are added only when they exist, because their fields are null
            // otherwise.
            if (isMergeRequest)
            {
                leftPanel.Children.Add(mCompletedMergeRequestStatusPanel);
                leftPanel.Children.Add(mInProgressMergeRequestStatusPanel);
            }

            leftPanel.Children.Add(mConversationDetailsPanel);

            var rightPanel = new StackPanel { Spacing = 10 };
            rightPanel.Children.Add(mReviewersPanel);
            rightPanel.Children.Add(mEmailSubscriptionStatusPanel);
            rightPanel.Children.Add(mAttributesPanel);

            // The email subscription and attributes panels take their width from the reviewers
            // panel, so the right column lines up to one width.
            BindWidths(mEmailSubscriptionStatusPanel, mReviewersPanel);
            BindWidths(mAttributesPanel, mReviewersPanel);

            // The left column takes all remaining width, while the right column sizes itself to
            // its content.
            grid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Auto));

            Grid.SetColumn(leftPanel, 0);
            Grid.SetColumn(rightPanel, 1);

            grid.Children.Add(leftPanel);
            grid.Children.Add(rightPanel);

            scrollViewer.Content = grid;

            Children.Add(scrollViewer);
        }

        /// <summary>
        /// Holds the subscriptions created by BindWidths until Dispose releases them.
        /// </summary>
        List<IDisposable> mBindingsToDispose = new List<IDisposable>();

        DescriptionPanel mDescriptionPanel;
        /// <summary>
        /// Both merge status panel fields stay null unless the panel was built for a merge request.
        /// </summary>
        InProgressMergeRequestStatusPanel mInProgressMergeRequestStatusPanel;
        CompletedMergeRequestStatusPanel mCompletedMergeRequestStatusPanel;
        ConversationDetailsPanel mConversationDetailsPanel;
        ReviewersPanel mReviewersPanel;
        EmailSubscriptionStatusPanel mEmailSubscriptionStatusPanel;
        RepObjectAttributesPanel mAttributesPanel;

        /// <summary>
        /// Returns null when the panel was not built for a merge request, so callers must check
        /// before using it.
        /// </summary>
        internal InProgressMergeRequestStatusPanel InProgressStatusPanel
        {
            get => mInProgressMergeRequestStatusPanel;
        }

        /// <summary>
        /// Like InProgressStatusPanel, this returns null unless the panel was built for a merge
        /// request.
        /// </summary>
        internal CompletedMergeRequestStatusPanel CompletedStatusPanel
        {
            get => mCompletedMergeRequestStatusPanel;
        }

        /// <summary>
        /// These services are kept only so that LaunchChangesetDiffs can pass them to DiffWindow;
        /// mWorkspaceWindow is also given to the attributes panel.
        /// </summary>
        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly IRefreshView mRefreshView;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
    }
}
