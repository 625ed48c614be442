/*
 * Shows one code review or merge request in its own window. The constructor loads the saved window
 * geometry and builds the menu, the status bar notifier, two progress-control sets and a shared
 * CodeReviewOperations controller. It then assembles the header, conversation, review-changes, tab
 * strip, help and status panels, initializes the controller with the help panel and shared state,
 * and loads the review. Calls made through IMergeRequestWindow, INavigate and
 * IRefreshableCodeReviewWindow are mostly passed straight to the right panel. Closing first asks
 * each panel about unsaved work, and only then saves the geometry, unregisters the window and
 * disposes the panels.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;

using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.CM.Client.Differences.CodeReview;
using Codice.CM.Common;
using ImagesAvalonia.ItemPreview.Factories;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Help;
using AppUiFramework.Exceptions;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;

using PlasticGui;
using static PlasticAvalonia.MainMenu;
using PlasticAvalonia.WorkspaceWindow.Security;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;
using PlasticGui.Help.Actions;
using static PlasticGui.Help.ShowHelp;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Diff.Type;
using static PlasticGui.WorkspaceWindow.MergeRequest.CodeReviewOperations;
using static PlasticGui.WorkspaceWindow.MergeRequest.OpenedCodeReviewWindows;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Security;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Header;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation;
using static PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.FileChangeCommentPanel;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges;
using PlasticAvalonia.Ui;
using static PlasticAvalonia.Ui.NotifyStatusBar;


namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    /// <summary>
    /// Acts as the view for the review controller and as its own main-menu, notification,
    /// navigation and user-list provider, so one instance is passed to many panels under different
    /// interfaces.
    /// </summary>
    internal class MergeRequestWindow : PlasticWindowBase,
        IMainMenuOperations,
        INotify, IMergeRequestWindow, INavigate,
        IDataProvider, IRefreshableCodeReviewWindow
    {
        internal HeaderPanel HeaderPanel { get { return mHeaderPanel; } }
        internal TabStripPanel TabStripPanel { get { return mTabStripPanel; } }
        internal ReviewChangesPanel ReviewChangesPanel { get { return mReviewChangesPanel; } }
        internal ReviewStatusPopup ReviewStatusPopup { get { return mStatusPanel.ReviewStatusPopup; } }
        internal PlasticGui.WorkspaceWindow.MergeRequest.CodeReviewOperations CodeReviewOperations { get { return mCodeReviewOperations; } }

        /// <summary>
        /// The order of steps matters. mOverlayProgressControl must exist before BuildComponents
        /// adds its target control. BuildComponents must run before Initialize, because Initialize
        /// receives mHelpPanel. LoadReview comes last, once every panel exists to receive results.
        /// </summary>
        internal MergeRequestWindow(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ReviewInfo reviewInfo,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            RepObjectInfo repObjectInfo,
            BranchResolver brResolver,
            IRefreshableView codeReviewsViewRefresher,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            PlasticGui.Help.GuiHelpEvents guiHelpEvents,
            LaunchWindow.IWindowHandler launchWindowHandler,
            PlasticWindow plasticWindow
            ) : base(PlasticWindowBase.ZoomResizeBehaviour.ResizeWindow)
        {
            // Stored first because the closing handler later removes this window from the same
            // registry.
            mOpenedCodeReviewWindows = openedCodeReviewWindows;

            // Runs before any content is built, so the saved size and position apply from the
            // start.
            InitializeWindow(reviewInfo.Title);

            mMainMenu = new MainMenu(this, PlasticGui.PlasticFlavor.Enterprise);
            NativeMenu.SetMenu(this, mMainMenu.Menu);

            // One differences provider is shared by the controller and the review-changes panel,
            // so both work from the same source.
            IGetDifferences getDifferences = new GetDifferences();
            var notifyStatusBar = new NotifyStatusBar(
                PlasticGui.ViewType.MergeRequestWindow, this);
            // This progress set reports only through the status bar. It goes to the controller and
            // the review-changes panel.
            IProgressControls progressControls = new ProgressControlsForViews(
                notifyStatusBar,
                null, null);

            mOverlayProgressControl = new OverlayProgressControl();
            // This second set also drives the overlay control, which BuildComponents places over
            // the main panel. The controller gets both sets and chooses between them.
            IProgressControls progressControlsWithOverlay = new ProgressControlsForViews(
                notifyStatusBar,
                mOverlayProgressControl, null);

            mCodeReviewOperations = new PlasticGui.WorkspaceWindow.MergeRequest.CodeReviewOperations(
                guiHelpEvents,
                this,
                PreviewGeneratorFactory.Get(),
                getDifferences,
                progressControls,
                progressControlsWithOverlay,
                new PlasticGuiMessage(this));

            // A single state object is shared by the review-changes panel (via BuildComponents)
            // and the controller (via Initialize), so both read and change the same review state.
            CodeReviewState state = new CodeReviewState();

            BuildComponents(
                wkInfo,
                repSpec,
                reviewInfo.Id,
                reviewInfo.IsMergeRequest,
                reviewInfo.MergeRequestStatus,
                reviewInfo.Title,
                repObjectInfo,
                state, mCodeReviewOperations,
                brResolver,
                notifyStatusBar,
                codeReviewsViewRefresher,
                refreshView,
                registerDiffWindows,
                getDifferences,
                progressControls,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                guiHelpEvents,
                launchWindowHandler,
                plasticWindow);

            // The null-conditional chain passes null as the workspace view when no main window, or
            // no workspace panel, was supplied.
            mCodeReviewOperations.Initialize(
                repSpec, repObjectInfo, reviewInfo,
                brResolver, mHelpPanel, state, this,
                codeReviewsViewRefresher,
                plasticWindow?.WorkspacePanel?.WorkspaceView);

            // Runs after Initialize, since loading needs the spec, review info, help panel and
            // state that Initialize provides.
            mCodeReviewOperations.LoadReview();

            // Registers the window so it can be reached through the registry;
            // MergeRequestWindow_Closing removes it only when the close is not cancelled.
            mOpenedCodeReviewWindows.Add(this);

            // The closing handler is attached through the exception catcher; Dispose detaches it
            // with the same catcher and handler.
            mEventExceptionsCatcher.SetClosingEvent(this, MergeRequestWindow_Closing);

            // Puts initial keyboard focus on the header's refresh button.
            mHeaderPanel.RefreshButton.FocusAsync();
        }

        internal void ShowConversationTab()
        {
            mTabStripPanel.SelectConversationPanel();
        }

        internal void ShowReviewChangesTab()
        {
            mTabStripPanel.SelectReviewChangesPanel();
        }

        /// <summary>
        /// Called from the closing handler after the window is unregistered. It detaches the
        /// closing handler first so the close does not run it again, then disposes every panel and
        /// the menu.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClosingEvent(this, MergeRequestWindow_Closing);

            mStatusPanel.Dispose();
            mHeaderPanel.Dispose();
            mReviewChangesPanel.Dispose();
            mConversationPanel.Dispose();
            mTabStripPanel.Dispose();

            mMainMenu.Dispose();
        }

        /// <summary>
        /// The base handler runs first. Each matching shortcut marks the event handled and returns,
        /// so at most one of the three actions runs per key press.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (GetPlasticShortcut.ForRefresh().Matches(e))
            {
                // Reload goes through the controller's header-panel role, the same path the
                // header's refresh button uses.
                e.Handled = true;
                ((IHeaderPanelOperations)mCodeReviewOperations).ReloadReview();
                return;
            }

            if (GetPlasticShortcut.ForReviewConversation.Matches(e))
            {
                e.Handled = true;
                ShowConversationTab();
                return;
            }

            if (GetPlasticShortcut.ForReviewChanges.Matches(e))
            {
                e.Handled = true;
                ShowReviewChangesTab();
                return;
            }
        }

        /// <summary>
        /// Exit closes only this window. Close raises the closing handler, which can still cancel
        /// because of unsaved work. Any action other than the two handled here is ignored.
        /// </summary>
        void IMainMenuOperations.PerformAction(MainMenuAction action)
        {
            if (action == MainMenuAction.ExitPlastic)
            {
                Close();
                return;
            }

            if (action == MainMenuAction.SaveWorkspaceChanges)
                mReviewChangesPanel.SaveChanges();
        }

        /// <summary>
        /// Main-menu views are never enabled in this window, and ShowView does nothing, so view
        /// switching is not offered here.
        /// </summary>
        bool IMainMenuOperations.IsEnabled(ViewType viewType)
        {
            return false;
        }

        void IMainMenuOperations.ShowView(ViewType viewType)
        {
            return;
        }

        /// <summary>
        /// Exit is always enabled. Save is enabled only while the review-changes panel reports
        /// unsaved changes. Every other action is disabled.
        /// </summary>
        bool IMainMenuOperations.IsEnabled(MainMenuAction action)
        {
            if (action == MainMenuAction.ExitPlastic)
                return true;

            if (action == MainMenuAction.SaveWorkspaceChanges)
                return mReviewChangesPanel.HasUnsavedChanges();

            return false;
        }

        /// <summary>
        /// The view type is ignored; every message goes to this window's status bar.
        /// </summary>
        void INotify.ShowMessage(ViewType viewType, Message message)
        {
            mStatusBar.SetStatusBarMessage(message);
        }

        /// <summary>
        /// Keeps only the member names, in ascending order by the default string comparer, for
        /// example "b","a" becoming "a","b". A null array leaves the list null, and GetUsers then
        /// returns null.
        /// </summary>
        void IMergeRequestWindow.SetAllAvailableUsers(SecurityMember[] users)
        {
            mAllAvailableUsers = users?.Select(u => u.Name)
                .OrderBy(u => u).ToList();
        }

        /// <summary>
        /// This and the following comment and icon calls forward unchanged to the review-changes
        /// panel, which owns the diff and comment views.
        /// </summary>
        void IMergeRequestWindow.ShowNoComments()
        {
            mReviewChangesPanel.ShowNoComments();
        }

        void IMergeRequestWindow.ShowNoCommentsForFile()
        {
            mReviewChangesPanel.ShowNoCommentsForFile();
        }

        void IMergeRequestWindow.ShowNoCommentsToShow()
        {
            mReviewChangesPanel.ShowNoCommentsToShow();
        }

        void IMergeRequestWindow.ShowNoCommentsSupported(string reason)
        {
            mReviewChangesPanel.ShowNoCommentsSupported(reason);
        }

        void IMergeRequestWindow.ShowLineComments(
            int line,
            long commentId,
            List<CodeReviewCommentIndented> comments,
            SEID currentSEID)
        {
            mReviewChangesPanel.ShowLineComments(line, commentId, comments, currentSEID);
        }

        void IMergeRequestWindow.UpdateCurrentLineComments(List<CodeReviewCommentIndented> comments)
        {
            mReviewChangesPanel.UpdateCurrentLineComments(comments);
        }

        void IMergeRequestWindow.ShowIcons(LineIndexedCodeReviewIcons icons)
        {
            mReviewChangesPanel.ShowIcons(icons);
        }

        void IMergeRequestWindow.SetIconAsSelected(int line)
        {
            mReviewChangesPanel.SetIconAsSelected(line);
        }

        void IMergeRequestWindow.SelectComment(
            int line,
            long commentId)
        {
            mReviewChangesPanel.SelectComment(line, commentId);
        }

        void IMergeRequestWindow.CleanIcons()
        {
            mReviewChangesPanel.CleanIcons();
        }

        void IMergeRequestWindow.ShowCommentSummary(CommentSummaryData data)
        {
            mReviewChangesPanel.ShowCommentSummary(data);
        }

        /// <summary>
        /// The same pending counts feed both the status panel and the conversation panel, so the
        /// two displays stay in step.
        /// </summary>
        void IMergeRequestWindow.SetPendingComments(
            int numOfOwnPendingChanges,
            int numOfOwnPendingQuestions)
        {
            mStatusPanel.SetData(
                numOfOwnPendingChanges,
                numOfOwnPendingQuestions);

            mConversationPanel.SetPendingComments(
                numOfOwnPendingChanges,
                numOfOwnPendingQuestions);
        }

        /// <summary>
        /// The conversation panel receives the full comment list together with the current user.
        /// </summary>
        void IMergeRequestWindow.ShowConversation(List<ConversationComment> comments, ResolvedUser currentUser)
        {
            mConversationPanel.SetComments(comments, currentUser);
        }

        /// <summary>
        /// The review-changes panel decides through the out flag whether the pending action must be
        /// cancelled because of an unsaved comment.
        /// </summary>
        void IMergeRequestWindow.HandleUnsavedComment(out bool cancel)
        {
            mReviewChangesPanel.HandleUnsavedComment(out cancel);
        }

        void IMergeRequestWindow.ShowIconsBar()
        {
            mReviewChangesPanel.ShowIconsBar();
        }

        void IMergeRequestWindow.HideIconsBar()
        {
            mReviewChangesPanel.HideIconsBar();
        }

        void IMergeRequestWindow.SelectCommentOnTextBoxAtLine(
            DiffViewEntry entry,
            int line,
            long commentId)
        {
            mReviewChangesPanel.SelectCommentOnTextBoxAtLine(
                entry, line, commentId);
        }

        /// <summary>
        /// The conversation panel receives the status id cast to CodeReviewStatus, while the other
        /// panels receive the raw id. For a merge request the review status is shown in the
        /// review-changes panel, otherwise in the header. This matches where BuildComponents placed
        /// the status panel.
        /// </summary>
        void IMergeRequestWindow.SetReviewInfo(
            int reviewStatusId,
            CodeReviewStatus? currentReviewerStatus,
            List<Reviewer> reviewers,
            bool isReviewRequired)
        {
            mConversationPanel.SetReviewInfo(
                (CodeReviewStatus)reviewStatusId,
                currentReviewerStatus,
                reviewers,
                isReviewRequired);

            // The status panel shows the current reviewer's own status, which may be null.
            mStatusPanel.SetCurrentReviewerStatus(
                currentReviewerStatus);

            if (mCodeReviewOperations.IsMergeRequest)
                mReviewChangesPanel.SetReviewStatus(reviewStatusId);
            else
                mHeaderPanel.SetReviewStatus(reviewStatusId);
        }

        /// <summary>
        /// Only the header uses the merge-request flag. The conversation panel receives the
        /// branches, conflict, admin and hidden-branch details.
        /// </summary>
        void IMergeRequestWindow.SetMergeInfo(
            bool isMergeRequest,
            MergeRequestStatus status,
            BranchInfo reviewedBranch,
            BranchInfo baseBranch,
            bool hasConflicts,
            bool isCurrentUserAdmin,
            bool isBranchHidden)
        {
            mHeaderPanel.SetMergeRequestStatus(
                isMergeRequest,
                status);

            mConversationPanel.SetMergeInfo(
                status, reviewedBranch, baseBranch,
                hasConflicts, isCurrentUserAdmin, isBranchHidden);
        }

        /// <summary>
        /// The subscription calls go to the conversation panel, which holds the subscription
        /// controls.
        /// </summary>
        void IMergeRequestWindow.EnableSubscriptionButton()
        {
            mConversationPanel.EnableSubscriptionButton();
        }

        void IMergeRequestWindow.DisableSubscriptionButton()
        {
            mConversationPanel.DisableSubscriptionButton();
        }

        void IMergeRequestWindow.SetEmailSubscriptionStatusPanelVisibility(
            bool isVisible)
        {
            mConversationPanel.SetEmailSubscriptionStatusPanelVisibility(isVisible);
        }

        void IMergeRequestWindow.SetSubscriptionStatus(SubscriptionStatus status)
        {
            mConversationPanel.SetSubscriptionStatus(status);
        }

        /// <summary>
        /// The header shows the subtitle text together with the destination-branch choices and
        /// whether the destination can be edited.
        /// </summary>
        void IMergeRequestWindow.SetSubtitle(
            string leadingText,
            long sourceBranchId,
            List<BranchInfo> destinationBranches,
            long selectedDestinationBranchId,
            bool isDestinationEditable)
        {
            mHeaderPanel.SetSubtitle(
                leadingText,
                sourceBranchId,
                destinationBranches,
                selectedDestinationBranchId,
                isDestinationEditable);
        }

        void IMergeRequestWindow.RedrawConversationCommentItemPaths()
        {
            mConversationPanel.RedrawItemPaths();
        }

        /// <summary>
        /// Opens the user/group selection dialog against the repository's server, owned by this
        /// window, and returns its result.
        /// </summary>
        PlasticGui.WorkspaceWindow.Security.UserGroupData IMergeRequestWindow.AskForUser(RepositorySpec repSpec)
        {
            return SelectUserGroupDialog.Select(repSpec.Server, false, this);
        }

        /// <summary>
        /// The review-changes tab is selected before navigating, because the comment is shown in
        /// that panel.
        /// </summary>
        void INavigate.ToComment(
            RepId repId,
            long itemId,
            long revisionId,
            long changesetId,
            long commentId,
            int line)
        {
            ShowReviewChangesTab();

            mReviewChangesPanel.Navigate.ToComment(
                repId, itemId, revisionId, changesetId, commentId, line);
        }

        /// <summary>
        /// The tab is switched first for the same reason before moving to the changeset.
        /// </summary>
        void INavigate.ToAppliedChangeset(RepId repId, long changesetId)
        {
            ShowReviewChangesTab();

            mReviewChangesPanel.Navigate.ToAppliedChangeset(repId, changesetId);
        }

        /// <summary>
        /// Returns the sorted list from SetAllAvailableUsers, or null if no users have been set
        /// yet. Used by the user completion popup.
        /// </summary>
        IList<string> IDataProvider.GetUsers()
        {
            return mAllAvailableUsers;
        }

        /// <summary>
        /// Both refresh checks are answered by the review-changes panel, which knows the branch and
        /// changes it shows.
        /// </summary>
        bool IRefreshableCodeReviewWindow.NeedsToBeUpdated(RepositorySpec repSpec, long workingBrId)
        {
            return mReviewChangesPanel.NeedsToBeUpdated(repSpec, workingBrId);
        }

        void IRefreshableCodeReviewWindow.Update(bool areChangeRequestsApplied)
        {
            mReviewChangesPanel.Update(areChangeRequestsApplied);
        }

        /// <summary>
        /// The checks run in order: header title, conversation description, then unsaved review
        /// changes. The first one that asks to cancel stops the close and leaves the window
        /// registered and undisposed. Geometry is saved, the window unregistered and panels
        /// disposed only when all three allow it.
        /// </summary>
        void MergeRequestWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool cancel;

            mHeaderPanel.HandleUnsavedTitle(out cancel);

            if (cancel)
            {
                e.Cancel = true;
                return;
            }

            mConversationPanel.HandleUnsavedDescription(out cancel);

            if (cancel)
            {
                e.Cancel = true;
                return;
            }

            // The review-changes panel is asked through its IBeforeShowDiffs role, which reports
            // whether unsaved changes cancelled the close.
            if (((IBeforeShowDiffs)mReviewChangesPanel).IsCanceledByUnsavedChanges())
            {
                e.Cancel = true;
                return;
            }

            // Saves to the same config section that InitializeWindow loads from, so the next
            // window opens with this size and position.
            WindowConfiguration.SaveWindowConfig(
                this, PlasticGui.PlasticGuiConfig.GetConfigFile(),
                MERGE_REQUEST_WINDOW_SECTION);

            mOpenedCodeReviewWindows.Remove(this);

            Dispose();
        }

        /// <summary>
        /// Sets the icon and the formatted review title. It then loads the saved geometry, using
        /// 1450 by 764 when nothing is saved, and finally sets the minimum size of 950 by 500.
        /// </summary>
        void InitializeWindow(string title)
        {
            Icon = PlasticImages.GetApplicationWindowIcon();
            Title = CommentFormatter.GetFormattedComment(title);

            WindowConfiguration.LoadWindowConfig(
                this,
                DEFAULT_WIDTH,
                DEFAULT_HEIGHT,
                PlasticGui.PlasticGuiConfig.GetConfigFile(),
                MERGE_REQUEST_WINDOW_SECTION);

            MinWidth = MIN_WINDOW_WIDTH;
            MinHeight = MIN_WINDOW_HEIGHT;
        }

        /// <summary>
        /// Creates the status bar and status panel first because other panels take the status
        /// panel. Then it builds the header, conversation and review-changes panels, wraps the main
        /// layout in the progress overlay and installs everything in an overlapped view as the
        /// window content.
        /// </summary>
        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            long reviewId,
            bool isMergeRequest,
            MergeRequestStatus mergeRequestStatus,
            string reviewTitle,
            RepObjectInfo repObjectInfo,
            CodeReviewState codeReviewState,
            PlasticGui.WorkspaceWindow.MergeRequest.CodeReviewOperations codeReviewOperations,
            BranchResolver brResolver,
            NotifyStatusBar notifyStatusBar,
            IRefreshableView codeReviewsViewRefresher,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IGetDifferences getDifferences,
            IProgressControls progressControls,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            PlasticGui.Help.GuiHelpEvents guiHelpEvents,
            LaunchWindow.IWindowHandler launchWindowHandler,
            PlasticWindow plasticWindow
            )
        {
            mStatusBar = WindowStatusBar.CreateForRegularWindow();
            // Only one panel receives this status panel: the header for a plain review, or the
            // review-changes panel for a merge request.
            mStatusPanel = new StatusPanel(codeReviewOperations);

            mHeaderPanel = new HeaderPanel(
                repSpec,
                repObjectInfo,
                reviewId,
                isMergeRequest,
                mergeRequestStatus,
                reviewTitle,
                this,
                codeReviewOperations,
                isMergeRequest ? null : mStatusPanel,
                codeReviewsViewRefresher,
                workspaceWindow,
                guiHelpEvents,
                launchWindowHandler,
                plasticWindow);

            // The controller is passed several times, once for each interface role the
            // conversation panel needs. One role is supplied only for merge requests and is null
            // otherwise. The window is passed for three of its own roles.
            mConversationPanel = new ConversationPanel(
                wkInfo,
                repSpec,
                reviewId,
                mergeRequestStatus,
                isMergeRequest,
                repObjectInfo.Id,
                repObjectInfo is BranchInfo,
                codeReviewOperations,
                codeReviewOperations,
                codeReviewOperations,
                codeReviewOperations,
                isMergeRequest ? codeReviewOperations : null,
                launchWindowHandler,
                plasticWindow,
                this,
                refreshView,
                registerDiffWindows,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                this,
                this);

            // Created early because the review-changes panel needs it. Its main view is assigned
            // after the layout is complete.
            var overlapView = new OverlappedView();

            mReviewChangesPanel = new ReviewChangesPanel(
                wkInfo,
                repSpec,
                repObjectInfo,
                brResolver,
                refreshView,
                registerDiffWindows,
                notifyStatusBar,
                overlapView,
                this,
                codeReviewState,
                getDifferences,
                progressControls,
                codeReviewOperations,
                codeReviewOperations,
                codeReviewOperations,
                codeReviewOperations,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                this,
                isMergeRequest ? mStatusPanel : null);

            // Built with no help actions and the merge-discard hint text. This help panel is later
            // given to the controller in Initialize.
            mHelpPanel = HelpPanel.BuildForPlastic(
                ViewType.MergeRequestWindow, new Dictionary<HelpAction, System.Action>(),
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeDiscardHelpHintMessage));

            // The tab strip switches between conversation and review changes; the shortcuts and
            // navigation methods drive it.
            mTabStripPanel = new TabStripPanel(
                mConversationPanel, mReviewChangesPanel);

            // Header, tab strip and help panel are placed in the main layout; the null entries
            // leave the other slots empty.
            DockPanel mainPanel = new DockPanel()
                .AddChildren(
                    mHeaderPanel,
                    null,
                    mTabStripPanel,
                    null,
                    mHelpPanel);

            // Makes the overlay progress appear over the main layout when the overlay progress set
            // is in use.
            mOverlayProgressControl.AddTargetControl(mainPanel);

            // The status bar sits beside the overlay control, outside the overlaid area.
            var viewPanel = new DockPanel()
            .AddChildren(
                    null,
                    null,
                    mOverlayProgressControl,
                    null,
                    mStatusBar);

            overlapView.MainView = viewPanel;

            // The overlapped view becomes the window content and shows the main view straight
            // away.
            Content = overlapView;

            overlapView.ShowMainView();
        }

        StatusPanel mStatusPanel;
        HeaderPanel mHeaderPanel;
        ReviewChangesPanel mReviewChangesPanel;
        ConversationPanel mConversationPanel;
        TabStripPanel mTabStripPanel;
        HelpPanel mHelpPanel;
        WindowStatusBar mStatusBar;
        /// <summary>
        /// Readonly and created in the constructor before BuildComponents, which attaches the main
        /// panel to it.
        /// </summary>
        readonly OverlayProgressControl mOverlayProgressControl;
        /// <summary>
        /// Null until SetAllAvailableUsers is called; GetUsers returns it as it is.
        /// </summary>
        IList<string> mAllAvailableUsers;

        readonly MainMenu mMainMenu;
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
        /// <summary>
        /// The shared registry of open review windows; this window adds itself on creation and
        /// removes itself when closed.
        /// </summary>
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
        /// <summary>
        /// The controller that loads the review, handles reloads and serves most of the panels'
        /// operation roles.
        /// </summary>
        readonly PlasticGui.WorkspaceWindow.MergeRequest.CodeReviewOperations mCodeReviewOperations;

        /// <summary>
        /// Used as the default size when no saved geometry exists.
        /// </summary>
        const int DEFAULT_WIDTH = 1450;
        const int DEFAULT_HEIGHT = 764;
        /// <summary>
        /// Applied after the saved geometry is loaded, as lower limits on the window size.
        /// </summary>
        const int MIN_WINDOW_WIDTH = 950;
        const int MIN_WINDOW_HEIGHT = 500;
        // to keep the codereviewwindow.conf settings file for compatibility
        const string MERGE_REQUEST_WINDOW_SECTION = "codereviewwindow";
    }
}
