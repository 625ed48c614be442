/*
 * Hosts one code review in its own window and wires three panels to a single CodeReviewOperations
 * object: a header, a conversation tab and a review-changes tab. The operations object drives the
 * UI back through the ICodeReviewWindow members, which hand each call to the panel that renders
 * it. The constructor has a fixed order. The operations object must exist before the panels are
 * built, because they take it. Initialize needs the help and review-changes panels, so it runs
 * after them. LoadReview runs only after Initialize. Closing asks each panel about unsaved edits,
 * saves the window size, unregisters the window and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;
using static MainMenu;
using Codice.CM.Common;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Common.GuiMessage;
using Codice.Client.Common;
using Codice.CM.Client.Differences.CodeReview;
using ImagesAvalonia.ItemPreview.Factories;
using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.Conversation;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Summary;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Security;
using PlasticAvalonia.Ui;
using static PlasticAvalonia.Ui.NotifyStatusBar;
using PlasticAvalonia.WorkspaceWindow.Security;
using PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation;
using static PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails.FileChangeCommentPanel;
using PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Header;
using PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges;
using WindowConfigurations = AppUiFramework.WindowConfiguration;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview
{
    internal class CodeReviewWindow : AppUiFramework.PlasticWindowBase,
        MainMenu.IMainMenuOperations,
        INotify,
        PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow,
        INavigate,
        IDataProvider
    {
        /// <summary>
        /// Read-only access to the panels built in BuildComponents; these are null until the
        /// constructor has run BuildComponents.
        /// </summary>
        internal HeaderPanel HeaderPanel { get { return mHeaderPanel; } }
        internal TabStripPanel TabStripPanel { get { return mTabStripPanel; } }
        internal ReviewChangesPanel ReviewChangesPanel { get { return mReviewChangesPanel; } }
        /// <summary>
        /// Delegates to the header panel, so it is the same popup that SetPendingComments fills.
        /// </summary>
        internal StatusPopup StatusPopup { get { return mHeaderPanel.StatusPopup; } }
        internal PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations CodeReviewOperations { get { return mCodeReviewOperations; } }

        /// <summary>
        /// The base call passes the default zoom/resize behaviour. The review title becomes the
        /// window title, and the review id, status and owner go to the panels and the operations
        /// object.
        /// </summary>
        internal CodeReviewWindow(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ReviewInfo reviewInfo,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            RepObjectInfo repObjectInfo,
            Codice.Client.Common.BranchResolver brResolver,
            PlasticGui.IRefreshableView codeReviewsViewRefresher,
            PlasticGui.IRefreshView refreshView,
            PlasticGui.WorkspaceWindow.Diff.IRegisterDiffWindows registerDiffWindows,
            INewIncomingChangesUpdater newIncomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            GuiHelpEvents guiHelpEvents)
            : base(default(AppUiFramework.PlasticWindowBase.ZoomResizeBehaviour))
        {
            mOpenedCodeReviewWindows = openedCodeReviewWindows;

            // Runs first so the saved size and minimum size apply before any content is built.
            InitializeWindow(reviewInfo.Title);

            mEventsTranslator = new ProtectedEventsTranslator();

            // Attaches a native menu to this window; its actions come back through the
            // IMainMenuOperations members below.
            mMainMenu = new MainMenu(this, default(PlasticGui.PlasticFlavor));
            NativeMenu.SetMenu(this, mMainMenu.Menu);

            // One GetDifferences instance and one progress-controls instance are shared by the
            // operations object and the review-changes panel, so both report progress to the same
            // status bar.
            IGetDifferences getDifferences = new GetDifferences();
            NotifyStatusBar notifyStatusBar = new NotifyStatusBar(PlasticGui.ViewType.CodeReviewWindow, this);
            IProgressControls progressControls = new ProgressControlsForViews(notifyStatusBar, null, null);

            // Created before BuildComponents because the header, conversation and review-changes
            // panels all take this object, often several times under different interfaces.
            mCodeReviewOperations = new CodeReviewOperations(
                guiHelpEvents,
                this,
                PreviewGeneratorFactory.Get(),
                getDifferences,
                progressControls,
                new PlasticGuiMessage(this));

            CodeReviewState codeReviewState = new CodeReviewState();

            BuildComponents(
                wkInfo,
                repSpec,
                reviewInfo.Id,
                reviewInfo.StatusId,
                reviewInfo.Title,
                repObjectInfo,
                codeReviewState,
                mCodeReviewOperations,
                brResolver,
                notifyStatusBar,
                codeReviewsViewRefresher,
                refreshView,
                registerDiffWindows,
                getDifferences,
                progressControls,
                newIncomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow);

            // Can only run after BuildComponents, because mHelpPanel and mReviewChangesPanel are
            // assigned there and would still be null here otherwise.
            mCodeReviewOperations.Initialize(
                repSpec,
                repObjectInfo,
                reviewInfo.Id,
                reviewInfo.Owner,
                mHelpPanel,
                codeReviewState,
                mReviewChangesPanel,
                codeReviewsViewRefresher);

            // Starts loading the review data; the results arrive through the ICodeReviewWindow
            // members.
            mCodeReviewOperations.LoadReview();

            // Registers the review-changes panel as an open review; CodeReviewWindow_Closing
            // removes it once the close goes ahead.
            mOpenedCodeReviewWindows.Add(mReviewChangesPanel);

            // Closing goes through the exception catcher with this window's translator; Dispose
            // unhooks it with the same pair.
            EventExceptionsCatcher.SetClosingEvent(this, CodeReviewWindow_Closing, mEventsTranslator);

            // Gives keyboard focus to the refresh button once the content tree is in place.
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
        /// Unhooks the closing handler first, then disposes the header, review-changes and
        /// conversation panels and the main menu. CodeReviewWindow_Closing calls it as its last
        /// step.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClosingEvent(
                this, CodeReviewWindow_Closing, mEventsTranslator);

            mHeaderPanel.Dispose();
            mReviewChangesPanel.Dispose();
            mConversationPanel.Dispose();
            mMainMenu.Dispose();
        }

        /// <summary>
        /// The base handler runs first. The shortcuts are then checked in order: refresh,
        /// conversation, review changes. The first match marks the event handled and stops, so one
        /// key press triggers at most one of them.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (PlasticAvalonia.Ui.GetPlasticShortcut.ForRefresh().Matches(e))
            {
                e.Handled = true;
                ((IHeaderPanelOperations)mCodeReviewOperations).ReloadReview();
                return;
            }

            if (PlasticAvalonia.Ui.GetPlasticShortcut.ForReviewConversation.Matches(e))
            {
                e.Handled = true;
                ShowConversationTab();
                return;
            }

            if (PlasticAvalonia.Ui.GetPlasticShortcut.ForReviewChanges.Matches(e))
            {
                e.Handled = true;
                ShowReviewChangesTab();
            }
        }

        /// <summary>
        /// Only Save and CloseWindow do anything; every other action is ignored.
        /// </summary>
        void IMainMenuOperations.PerformAction(PlasticGui.MainMenuAction action)
        {
            switch (action)
            {
                case MainMenuAction.Save:
                    // Save goes to the review-changes panel, the same panel whose unsaved state
                    // decides in IsEnabled whether Save is offered.
                    mReviewChangesPanel.SaveChanges();
                    break;
                case MainMenuAction.CloseWindow:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// No view is enabled from this window's menu, and ShowView below does nothing, so view
        /// entries have no effect here.
        /// </summary>
        bool IMainMenuOperations.IsEnabled(PlasticGui.ViewType viewType)
        {
            return false;
        }

        void IMainMenuOperations.ShowView(PlasticGui.ViewType viewType)
        {
        }

        /// <summary>
        /// Save is enabled only while the review-changes panel reports unsaved changes, and
        /// CloseWindow always is. Any other action returns false.
        /// </summary>
        bool IMainMenuOperations.IsEnabled(MainMenuAction action)
        {
            switch (action)
            {
                case MainMenuAction.Save:
                    return mReviewChangesPanel.HasUnsavedChanges();
                case MainMenuAction.CloseWindow:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The view type is ignored; every message goes to this window's own status bar.
        /// </summary>
        void INotify.ShowMessage(PlasticGui.ViewType viewType, Message message)
        {
            mStatusBar.SetStatusBarMessage(message);
        }

        /// <summary>
        /// Keeps only the user names, sorted. For example, members named "zoe" and "amy" become
        /// ["amy", "zoe"]; duplicate names are kept. A null array leaves the list null, and
        /// GetUsers then returns null.
        /// </summary>
        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.SetAllAvailableUsers(SecurityMember[] users)
        {
            mAllAvailableUsers = users != null
                ? users.Select(u => u.Name).OrderBy(u => u).ToList()
                : null;
        }

        /// <summary>
        /// From here on, the ICodeReviewWindow members forward each call from the operations object
        /// to a panel. Comment display, icons and unsaved comments go to mReviewChangesPanel.
        /// Conversation, reviewers and subscription go to mConversationPanel. Review and reviewer
        /// status and pending counts go to mHeaderPanel.
        /// </summary>
        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.ShowNoComments()
        {
            mReviewChangesPanel.ShowNoComments();
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.ShowNoCommentsForFile()
        {
            mReviewChangesPanel.ShowNoCommentsForFile();
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.ShowNoCommentsToShow()
        {
            mReviewChangesPanel.ShowNoCommentsToShow();
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.ShowNoCommentsSupported(string reason)
        {
            mReviewChangesPanel.ShowNoCommentsSupported(reason);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.ShowLineComments(
            int line,
            long commentId,
            List<CodeReviewCommentIndented> comments,
            SEID currentSEID)
        {
            mReviewChangesPanel.ShowLineComments(line, commentId, comments, currentSEID);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.UpdateCurrentLineComments(
            List<CodeReviewCommentIndented> comments)
        {
            mReviewChangesPanel.UpdateCurrentLineComments(comments);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.ShowIcons(LineIndexedCodeReviewIcons icons)
        {
            mReviewChangesPanel.ShowIcons(icons);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.SetIconAsSelected(int line)
        {
            mReviewChangesPanel.SetIconAsSelected(line);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.SelectComment(int line, long commentId)
        {
            mReviewChangesPanel.SelectComment(line, commentId);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.CleanIcons()
        {
            mReviewChangesPanel.CleanIcons();
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.ShowCommentSummary(CommentSummaryData data)
        {
            mReviewChangesPanel.ShowCommentSummary(data);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.SetPendingComments(
            int numOfOwnPendingChanges,
            int numOfOwnPendingQuestions)
        {
            // Own pending changes and questions are shown in the header's status popup, the same
            // one exposed by the StatusPopup property.
            mHeaderPanel.StatusPopup.SetData(
                numOfOwnPendingChanges,
                numOfOwnPendingQuestions);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.ShowConversation(
            List<ConversationComment> comments,
            ResolvedUser currentUser)
        {
            mConversationPanel.SetComments(comments, currentUser);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.HandleUnsavedComment(out bool cancel)
        {
            // The panel decides whether the pending operation must stop; its answer is passed back
            // unchanged through cancel.
            mReviewChangesPanel.HandleUnsavedComment(out cancel);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.ShowIconsBar()
        {
            mReviewChangesPanel.ShowIconsBar();
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.HideIconsBar()
        {
            mReviewChangesPanel.HideIconsBar();
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.SelectCommentOnTextBoxAtLine(
            DiffViewEntry entry,
            int line,
            long commentId)
        {
            mReviewChangesPanel.SelectCommentOnTextBoxAtLine(entry, line, commentId);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.SetReviewers(List<Reviewer> reviewers)
        {
            mConversationPanel.SetReviewers(reviewers);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.EnableSubscriptionButton()
        {
            mConversationPanel.EnableSubscriptionButton();
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.DisableSubscriptionButton()
        {
            mConversationPanel.DisableSubscriptionButton();
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.SetEmailSubscriptionStatusPanelVisibility(bool isVisible)
        {
            mConversationPanel.SetEmailSubscriptionStatusPanelVisibility(isVisible);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.SetSubscriptionStatus(SubscriptionStatus status)
        {
            mConversationPanel.SetSubscriptionStatus(status);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.SetReviewStatus(int? reviewStatusId)
        {
            mHeaderPanel.SetReviewStatus(reviewStatusId);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.SetCurrentReviewerStatus(CodeReviewStatus? currentReviewerStatus)
        {
            mHeaderPanel.SetCurrentReviewerStatus(currentReviewerStatus);
        }

        void PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.RedrawConversationCommentItemPaths()
        {
            mConversationPanel.RedrawItemPaths();
        }

        /// <summary>
        /// Opens the user/group selection dialog for the review's server, owned by this window, and
        /// returns whatever the dialog returns.
        /// </summary>
        UserGroupData PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations.ICodeReviewWindow.AskForUser(RepositorySpec repSpec)
        {
            return SelectUserGroupDialog.Select(
                repSpec.Server, false, this);
        }

        /// <summary>
        /// The review-changes tab is selected before navigating, so the target comment is shown in
        /// the visible panel.
        /// </summary>
        void INavigate.ToComment(RepId repId, long itemId, long revisionId, long changesetId, long commentId, int line)
        {
            ShowReviewChangesTab();
            mReviewChangesPanel.Navigate.ToComment(repId, itemId, revisionId, changesetId, commentId, line);
        }

        /// <summary>
        /// Same pattern: switch to the review-changes tab, then let its navigator locate the
        /// applied changeset.
        /// </summary>
        void INavigate.ToAppliedChangeset(RepId repId, long changesetId)
        {
            ShowReviewChangesTab();
            mReviewChangesPanel.Navigate.ToAppliedChangeset(repId, changesetId);
        }

        /// <summary>
        /// Feeds user-name completion. Null until SetAllAvailableUsers has been called with a
        /// non-null array.
        /// </summary>
        IList<string> IDataProvider.GetUsers()
        {
            return mAllAvailableUsers;
        }

        /// <summary>
        /// Three checks run in order: unsaved title in the header, unsaved description in the
        /// conversation, then unsaved changes in the review-changes panel. The first one that
        /// cancels stops the close and leaves the window registered and undisposed.
        /// </summary>
        void CodeReviewWindow_Closing(
            object sender,
            System.ComponentModel.CancelEventArgs e)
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

            if (((IBeforeShowDiffs)mReviewChangesPanel).IsCanceledByUnsavedChanges())
            {
                e.Cancel = true;
                return;
            }

            // Reached only when nothing cancelled. The size is saved under the same section
            // InitializeWindow loads from, so the next review window opens at this size.
            WindowConfigurations.SaveWindowConfig(
                this,
                PlasticGui.PlasticGuiConfig.GetConfigFile(),
                CODE_REVIEW_WINDOW_SECTION);

            mOpenedCodeReviewWindows.Remove(mReviewChangesPanel);

            // Runs last, after unregistering, because Dispose unhooks this very handler.
            Dispose();
        }

        void InitializeWindow(string title)
        {
            this.Icon = AppUiFramework.PlasticImages.GetApplicationWindowIcon();

            // The review title is passed through the comment formatter before use as the window
            // title.
            this.Title = CommentFormatter.GetFormattedComment(title);

            // Restores the saved window settings from the shared GUI config file, with
            // DEFAULT_WIDTH and DEFAULT_HEIGHT passed as the default size.
            WindowConfigurations.LoadWindowConfig(
                this,
                DEFAULT_WIDTH,
                DEFAULT_HEIGHT,
                PlasticGui.PlasticGuiConfig.GetConfigFile(),
                CODE_REVIEW_WINDOW_SECTION);

            // The minimums are set after loading, so they apply whatever size was restored.
            MinWidth = MIN_WINDOW_WIDTH;
            MinHeight = MIN_WINDOW_HEIGHT;
        }

        /// <summary>
        /// Builds every panel and the layout. The status bar comes first, and the overlapped view
        /// is made before the review-changes panel, which takes it. The layout is header on top,
        /// tabs as content, and help above the status bar at the bottom. The whole tree is wrapped
        /// in the overlapped view, which becomes the window content.
        /// </summary>
        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            long reviewId,
            int reviewStatusId,
            string reviewTitle,
            RepObjectInfo repObjectInfo,
            CodeReviewState codeReviewState,
            PlasticGui.WorkspaceWindow.CodeReview.CodeReviewOperations codeReviewOperations,
            Codice.Client.Common.BranchResolver brResolver,
            NotifyStatusBar notifyStatusBar,
            PlasticGui.IRefreshableView codeReviewsViewRefresher,
            PlasticGui.IRefreshView refreshView,
            PlasticGui.WorkspaceWindow.Diff.IRegisterDiffWindows registerDiffWindows,
            IGetDifferences getDifferences,
            PlasticGui.IProgressControls progressControls,
            INewIncomingChangesUpdater newIncomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow)
        {
            // Created first; INotify.ShowMessage writes to it, and it sits at the very bottom of
            // the layout.
            mStatusBar = WindowStatusBar.CreateForRegularWindow();

            mHeaderPanel = new HeaderPanel(
                repSpec,
                reviewId,
                reviewStatusId,
                reviewTitle,
                this,
                codeReviewOperations,
                codeReviewOperations,
                codeReviewsViewRefresher);

            // This window is passed three times, for parameters the conversation panel takes as
            // separate interfaces.
            mConversationPanel = new ConversationPanel(
                repSpec,
                reviewId,
                codeReviewOperations,
                codeReviewOperations,
                codeReviewOperations,
                this,
                this,
                this);

            // Shared between the window content and the review-changes panel; the main layout is
            // set as its main view below.
            OverlappedView overlappedView = new OverlappedView();
            mReviewChangesPanel = new ReviewChangesPanel(
                wkInfo,
                repSpec,
                repObjectInfo,
                brResolver,
                refreshView,
                registerDiffWindows,
                notifyStatusBar,
                overlappedView,
                this,
                codeReviewState,
                getDifferences,
                progressControls,
                codeReviewOperations,
                codeReviewOperations,
                codeReviewOperations,
                codeReviewOperations,
                newIncomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                this);

            // Built with an empty help-action table, so no help actions are bound here.
            mHelpPanel = HelpPanel.BuildForPlastic(
                PlasticGui.ViewType.CodeReviewWindow,
                new Dictionary<HelpAction, Action>(),
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.CodeReviewButton));

            // The tab strip takes ownership of switching between the conversation and
            // review-changes panels.
            mTabStripPanel = new TabStripPanel(
                mConversationPanel, mReviewChangesPanel);

            DockPanel bottomPanel = new DockPanel();
            bottomPanel.AddChildren(
                bottom: mStatusBar,
                content: mHelpPanel);

            DockPanel mainPanel = new DockPanel();
            mainPanel.AddChildren(
                top: mHeaderPanel,
                content: mTabStripPanel,
                bottom: bottomPanel);

            overlappedView.MainView = mainPanel;
            Content = overlappedView;

            // Shows the main layout once it has been assigned as the overlapped view's main view.
            overlappedView.ShowMainView();
        }

        /// <summary>
        /// Default size handed to LoadWindowConfig in InitializeWindow.
        /// </summary>
        const int DEFAULT_WIDTH = 1450;
        const int DEFAULT_HEIGHT = 764;

        const int MIN_WINDOW_WIDTH = 950;
        const int MIN_WINDOW_HEIGHT = 500;

        /// <summary>
        /// Config section shared by LoadWindowConfig and SaveWindowConfig, so the size persists
        /// across review windows.
        /// </summary>
        const string CODE_REVIEW_WINDOW_SECTION = "codereviewwindow";

        HeaderPanel mHeaderPanel;
        ReviewChangesPanel mReviewChangesPanel;
        ConversationPanel mConversationPanel;
        TabStripPanel mTabStripPanel;
        HelpPanel mHelpPanel;
        WindowStatusBar mStatusBar;
        /// <summary>
        /// Sorted user names for completion; null until SetAllAvailableUsers supplies a non-null
        /// array.
        /// </summary>
        IList<string> mAllAvailableUsers;
        readonly MainMenu mMainMenu;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
        readonly CodeReviewOperations mCodeReviewOperations;
        readonly ProtectedEventsTranslator mEventsTranslator;
    }
}
