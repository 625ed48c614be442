/*
 * Shows a workspace's pending changes and acts on them. The view builds a toolbar, a comments box
 * above a tree of changes, a linked-tasks side pane and an optional shelves pane, then runs
 * checkin, shelve, undo, diff and file actions on the tree's checked or selected changes. The
 * constructor builds the controls, restores a saved comment, creates the operations object and
 * context menu, hooks tree and key events, and then either loads the tree or leaves it disabled.
 * Loading goes through PendingChangesArea.FillTable, which calls back into this view to update the
 * review button, the automatic comment text and the linked-tasks button. Operations report success
 * through delegates that show window notifications. Dispose saves settings and the last comment,
 * then unhooks the handlers it registered with the event catcher.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Help;
using AppUiFramework.Menu;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.Threading;
using Codice.LogWrapper;

using ImagesAvalonia.ImageDiff;
using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.IssueTrackers;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.PendingMergeLinks;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves;
using PlasticAvalonia.WorkspaceWindow.Views.Update;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    /// <summary>
    /// Works in two layouts that share one private constructor. A side panel (bIsOverlappedView
    /// true) gets a header with a close action, fewer toolbar buttons and a borrowed help panel. A
    /// main view builds its own help panel and saves the shelves-view preference. Many interfaces
    /// are implemented explicitly, so menus, dialogs, the shelves view and the changes area each
    /// reach this view only through the callbacks they need.
    /// </summary>
    internal class PendingChangesView :
        OverlappedView,
        IRefreshableView,
        IFocusableView,
        IPendingChangesView,
        IPendingChangesMenuOperations,
        IFilesFilterPatternsMenuOperations,
        IExternalToolsMenuOperations,
        IOpenMenuOperations,
        IChangelistMenuOperations,
        RecentCommentsMenu.IRecentComments,
        ChangesRequestedInReviewMenu.IPendingChangesView,
        MainMenu.IMainMenuActions,
        PendingChangesViewMenu.IGetSelectedNodes,
        ShelvesView.IDiffViewContainer,
        PendingChangesArea.IShowContentView,
        IDisposable
    {
        /// <summary>
        /// These accessors return fields filled during construction. The ones that go through
        /// mPendingChangesArea or mCommentsPanel need BuildComponents to have run first, so they
        /// can only be read after the constructor.
        /// </summary>
        internal PendingChangesArea PendingChangesArea { get { return mPendingChangesArea; } }
        internal PlasticSplitView SplitView { get { return mDynamicViewSplitView; } }
        internal Button RefreshButton { get { return mRefreshButton; } }
        internal SplitButton CheckinSplitButton { get { return mCheckinSplitButton; } }
        internal SplitButton UndoSplitButton { get { return mUndoSplitButton; } }
        internal SplitButton ShelveSplitButton { get { return mShelveSplitButton; } }
        internal Button OptionsButton { get { return mOptionsButton; } }
        /// <summary>
        /// Reaches into the comments panel's recent-comments sub-panel, so it depends on that
        /// panel's structure, not on a field of this class.
        /// </summary>
        internal Button RecentCommentsButton { get { return mCommentsPanel.RecentCommentsPanel.RecentCommentsButton; } }
        internal MenuItem ToggleShelvesViewMenuItem { get { return mToggleShelvesViewMenuItem; } }
        internal Button ChangesRequestedInReviewButton { get { return mChangesRequestedInReviewButton; } }
        internal TreeDataGrid Tree { get { return mPendingChangesArea.Tree; } }
        internal ContextMenu Menu { get { return mPendingChangesViewMenu.Menu; } }
        internal ShelvesView ShelvesView { get { return mShelvesView; } }
        internal TextBox CommentsText { get { return mCommentsPanel.TextBox; } }
        internal PendingMergeLinksArea PendingMergeLinksArea { get { return mPendingChangesArea.PendingMergeLinksArea; } }
        internal DiffViewer DiffViewer { get { return mPendingChangesArea.DiffViewer; } }
        internal LinkedTasksView LinkedTasksView { get { return mPendingChangesArea.LinkedTasksView; } }
        internal GuiHelp GuiHelp { get { return mGuiHelp; } }
        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }
        /// <summary>
        /// Takes two hops: the area's issue tracker wrapper, then its Extension. That extension is
        /// null when no issue tracker is set up, as UpdateLinkedTasksButtonState checks.
        /// </summary>
        internal Codice.Client.IssueTracker.IPlasticIssueTrackerExtension IssueTrackerExtension { get { return mPendingChangesArea.IssueTrackerExtension.Extension; } }
        /// <summary>
        /// Null until the tree first reports it has no content, because ShowEmptyStatePanel creates
        /// the panel lazily.
        /// </summary>
        internal Panel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal PlasticSplitView LinkedTasksSplitView { get { return mLinkedTasksSplitView; } }
        internal Border MainViewContainer { get { return mMainViewContainer; } }
        internal Grid PendingChangesAreaGrid { get { return mPendingChangesAreaGrid; } }
        internal OverlayProgressControl OverlayProgressControl { get { return mOverlayProgressControl; } }

        /// <summary>
        /// Builds the side-panel variant. It passes true for bIsOverlappedView, keeps the caller's
        /// help panel and overlapped view, and creates a fresh checked-state manager, so checkbox
        /// state is not shared with any other pending changes view. bShouldBeRefreshed decides
        /// whether the constructor loads the tree or disables its controls.
        /// </summary>
        internal static PendingChangesView BuildDynamicView(
            WorkspaceInfo wkInfo,
            PlasticWindow plasticWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            bool bShouldBeRefreshed,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            INewChangesInWk newChangesInWk,
            IPendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            IUpdatePendingChanges updatePendingChanges,
            HelpPanel helpPanel,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            PlasticAvalonia.Preferences.PreferencesWindow.IWindowHandler windowHandler)
        {
            return new PendingChangesView(
                wkInfo,
                plasticWindow,
                switcher,
                mergeViewLauncher,
                true,
                bShouldBeRefreshed,
                guiHelpEvents,
                openedCodeReviewWindows,
                newChangesInWk,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                updatePendingChanges,
                helpPanel,
                notifyStatusBar,
                overlappedView,
                new PendingChangesViewCheckedStateManager(),
                windowHandler);
        }

        /// <summary>
        /// Builds the main-window variant. It is not overlapped, always refreshes during
        /// construction, and gets no help panel, so BuildComponents creates one. It passes a null
        /// overlapped view, so Dispose disposes that help panel instead of restoring another view.
        /// </summary>
        internal PendingChangesView(
            WorkspaceInfo wkInfo,
            PlasticWindow plasticWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            INewChangesInWk newChangesInWk,
            IPendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            IUpdatePendingChanges updatePendingChanges,
            NotifyStatusBar notifyStatusBar,
            PendingChangesViewCheckedStateManager checkedStateManager,
            PlasticAvalonia.Preferences.PreferencesWindow.IWindowHandler windowHandler)
            : this(
                  wkInfo,
                  plasticWindow,
                  switcher,
                  mergeViewLauncher,
                  false,
                  true,
                  guiHelpEvents,
                  openedCodeReviewWindows,
                  newChangesInWk,
                  pendingChangesUpdater,
                  incomingChangesUpdater,
                  shelvedChangesUpdater,
                  workspaceModeNotificationUpdater,
                  updatePendingChanges,
                  null,
                  notifyStatusBar,
                  null,
                  checkedStateManager,
                  windowHandler)
        {
        }

        /// <summary>
        /// Order matters here. BuildComponents creates mCommentsPanel and mProgressControls, and
        /// those must exist before InitializeCheckinComments and the PendingChangesOperations
        /// constructor read them. The context menu is created after the operations because it takes
        /// this view as its operation source. Event hooks come before the first Refresh, so the
        /// first load already has its keyboard and context-menu handling.
        /// </summary>
        PendingChangesView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            bool bIsOverlappedView,
            bool bShouldBeRefreshed,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            INewChangesInWk newChangesInWk,
            IPendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            IUpdatePendingChanges updatePendingChanges,
            HelpPanel helpPanel,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            PendingChangesViewCheckedStateManager checkedStateManager,
            PlasticAvalonia.Preferences.PreferencesWindow.IWindowHandler preferencesWindowHandler)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mMergeViewLauncher = mergeViewLauncher;
            mbIsOverlappedView = bIsOverlappedView;
            mGuiHelpEvents = guiHelpEvents;
            mNewChangesInWk = newChangesInWk;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
            mUpdatePendingChanges = updatePendingChanges;
            mNotifyStatusBar = notifyStatusBar;
            mOverlappedView = overlappedView;
            mPreferencesWindowHandler = preferencesWindowHandler;
            mCheckedStateManager = checkedStateManager;

            // Help tracking object used by refresh clicks (NotifyPossibleFrustration) and passed
            // to FillTable and ShowHelp.
            mGuiHelp = GuiHelp.ForPlastic();

            // In this class the overlapped flag doubles as the side-panel flag for
            // BuildComponents.
            BuildComponents(bIsOverlappedView, helpPanel, notifyStatusBar);

            // Displays MainView, which BuildComponents has just set to the root dock panel.
            ShowMainView();

            // Puts back the comment that Dispose saved for this workspace id, so a draft comment
            // survives closing and reopening the view.
            InitializeCheckinComments(mWkInfo.Id, mCommentsPanel);

            // The operations object gets this view as its IPendingChangesView, so it can call back
            // into CheckChanges, ClearComments, IncludeDependencies and the other members below.
            // It also shares the same progress controls, so running operations disable the toolbar
            // buttons.
            mPendingChangesOperations = new PendingChangesOperations(
                wkInfo,
                window.WorkspacePanel.WorkspaceView,
                switcher,
                mergeViewLauncher,
                this,
                mProgressControls,
                new UpdateReport(window),
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceModeNotificationUpdater,
                openedCodeReviewWindows);

            // This view is passed six times, once for each menu interface it implements
            // (operations, filters, external tools, open, changelists, selected nodes).
            mPendingChangesViewMenu = new PendingChangesViewMenu(
                mWkInfo, this, this, this, this, this, this);

            // Each handler goes through the exceptions catcher. Dispose removes it with the
            // matching Unset or RemoveHandler call, so every Set here needs a partner there.
            mEventExceptionsCatcher.AddHandler(mPendingChangesArea.Tree, Avalonia.Controls.Control.ContextRequestedEvent, ChangesTree_ContextRequested);
            mEventExceptionsCatcher.SetKeyDownEvent(mPendingChangesArea.Tree, ChangesTree_KeyDown);
            mEventExceptionsCatcher.SetDoubleTappedEvent(mPendingChangesArea.Tree, ChangesTree_DoubleTapped);
            mEventExceptionsCatcher.SetPropertyChangedEvent(this, PendingChangesView_PropertyChanged);
            mEventExceptionsCatcher.SetKeyDownEvent(this, PendingChangesView_KeyDown);
            mEventExceptionsCatcher.SetKeyDownEvent(this, ShelvesView_LostFocus);

            // With no refresh requested, no load starts. The action buttons, the tree and the
            // linked-task controls stay disabled.
            if (!bShouldBeRefreshed)
            {
                DisableControlsInDynamicViewLoad();
                return;
            }

            // The first load passes no precomputed status to FillView.
            Refresh(null);
        }

        /// <summary>
        /// Handles main-menu commands for this view. Actions not listed are ignored.
        /// </summary>
        void MainMenu.IMainMenuActions.PerformAction(MainMenuAction action)
        {
            switch (action)
            {
                case MainMenuAction.Checkin:
                    CheckinAction();
                    break;
                case MainMenuAction.Refresh:
                    RefreshAction();
                    break;
                case MainMenuAction.SaveChanges:
                    mPendingChangesArea.DiffViewer.SaveChanges();
                    break;
            }
        }

        /// <summary>
        /// Every action is unavailable while the changes area is updating. Save is offered only
        /// when the diff viewer holds unsaved edits, and any other action returns false.
        /// </summary>
        bool MainMenu.IMainMenuActions.CanPerformAction(MainMenuAction action)
        {
            if (mPendingChangesArea.IsUpdating)
                return false;

            switch (action)
            {
                case MainMenuAction.Checkin:
                case MainMenuAction.Refresh:
                    return true;
                case MainMenuAction.SaveChanges:
                    return mPendingChangesArea.DiffViewer.HasUnsavedChanges();
            }

            return false;
        }

        void IRefreshableView.Refresh()
        {
            Refresh(null);
        }

        /// <summary>
        /// Starts focusing the tree without awaiting it.
        /// </summary>
        void IFocusableView.Focus()
        {
            mPendingChangesArea.Tree.FocusAsync();
        }

        /// <summary>
        /// Builds the group info from the selected nodes, then adds whether a workspace-content
        /// diff applies, which is worked out from the tree's own selection.
        /// </summary>
        public SelectedChangesGroupInfo GetSelectedChangesGroupInfo()
        {
            SelectedChangesGroupInfo result = PendingChangesTreeSelection.GetSelectedChangesGroupInfo(
                mWkInfo.ClientPath, mPendingChangesArea.PlasticTree.GetSelectedNodes());

            result.IsApplicableDiffWorkspaceContent =
                PendingChangesTreeSelection.IsApplicableDiffWorkspaceContent(mPendingChangesArea.PlasticTree);

            return result;
        }

        /// <summary>
        /// Turns the selected paths into filter rules relative to the workspace root, shows them
        /// for confirmation, and hands the dialog result to the operation. The operation also gets
        /// the pending-changes updater so it can trigger a reload.
        /// </summary>
        public void AddFilesFilterPatterns(
            FilterTypes type, FilterActions action, FilterOperationType operation)
        {
            List<string> paths = PendingChangesTreeSelection.GetSelectedPaths(
               mPendingChangesArea.PlasticTree);

            string[] rules = FilterRulesGenerator.GenerateRules(
                paths, mWkInfo.ClientPath, action, operation);

            bool isIgnoreOperation = operation == FilterOperationType.Ignore;

            var confirmationData = FilterRulesConfirmationDialog.AskForConfirmation(
                mWindow, rules, isIgnoreOperation, true);

            AddFilesFilterPatternsOperation.Run(mWkInfo, mWindow.WorkspacePanel.WorkspaceView,
                type, operation, confirmationData, mPendingChangesUpdater);
        }

        public void Open()
        {
            OpenOperation.Open(
                PendingChangesTreeSelection.GetSelectedPaths(mPendingChangesArea.PlasticTree));
        }

        /// <summary>
        /// async void is needed for a menu callback, so the try/catch keeps picker or open failures
        /// from escaping. A null path means no executable was chosen, and nothing is opened.
        /// </summary>
        public async void OpenWith()
        {
            try
            {
                string exePath = await FileSystemOperation.GetExePath(mWindow, null, "", false);

                if (exePath == null)
                    return;

                OpenOperation.OpenWith(
                    exePath,
                    PendingChangesTreeSelection.GetSelectedPaths(mPendingChangesArea.PlasticTree));
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        public void OpenWithCustom(string exePath, string args)
        {
            OpenOperation.OpenWith(
                exePath,
                PendingChangesTreeSelection.GetSelectedPaths(mPendingChangesArea.PlasticTree),
                args);
        }

        /// <summary>
        /// Only one path is opened, the one the single-selection helper returns.
        /// </summary>
        public void OpenInExplorer()
        {
            FileSystemOperation.OpenInExplorer(
                PendingChangesTreeSelection.GetSelectedPath(mPendingChangesArea.PlasticTree));
        }

        /// <summary>
        /// Does nothing when no single change is selected. For moved items, GetChangedForMoved
        /// supplies the related change so the diff can compare both sides. Text and image diffs
        /// each have their own launcher.
        /// </summary>
        public void Diff()
        {
            ChangeInfo changeInfo = PendingChangesTreeSelection.GetSelectedChange(
                mPendingChangesArea.PlasticTree);

            if (changeInfo == null)
                return;

            DiffOperation.DiffWorkspaceContent(
                mWkInfo,
                changeInfo, mPendingChangesArea.GetChangedForMoved(changeInfo),
                mProgressControls,
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        /// <summary>
        /// Checks the global config against the file's name, extension and revision before opening
        /// annotate. When the check fails, an alert is shown and no view opens. The path is
        /// converted from a client path to a repository path for the annotate view.
        /// </summary>
        public void Annotate()
        {
            ChangeInfo changeInfo = PendingChangesTreeSelection.GetSelectedChange(
                mPendingChangesArea.PlasticTree);

            if (changeInfo == null)
                return;

            bool canBeAnnotated = AnnotateItemCheck.CanBeAnnotated(
                    Codice.Client.BaseCommands.Config.GlobalConfig.Instance,
                    mWkInfo,
                string.Empty,
                System.IO.Path.GetFileName(changeInfo.Path),
                System.IO.Path.GetExtension(changeInfo.Path),
                changeInfo.RevInfo);

            if (!canBeAnnotated)
            {
                AnnotateItemCheck.ShowCantAnnotateAlert();
                return;
            }

            DynamicViewHandler.ShowAnnotateDynamicView(
                mWkInfo,
                changeInfo.RepositorySpec,
                mWindow,
                this,
                string.Empty,
                changeInfo.RevInfo,
                WorkspacePath.ClientToCM(changeInfo.Path, mWkInfo.ClientPath),
                mNotifyStatusBar,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView);
        }

        /// <summary>
        /// Opens history for the single selected change, using its revision, file name and
        /// repository path. Nothing happens when no single change is selected.
        /// </summary>
        public void History()
        {
            ChangeInfo changeInfo = PendingChangesTreeSelection.GetSelectedChange(
                mPendingChangesArea.PlasticTree);

            if (changeInfo == null)
                return;

            DynamicViewHandler.ShowHistoryDynamicView(
                mWkInfo,
                changeInfo.RepositorySpec,
                mWindow,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                this,
                changeInfo.RevInfo,
                System.IO.Path.GetFileName(changeInfo.Path),
                WorkspacePath.ClientToCM(changeInfo.Path, mWkInfo.ClientPath),
                mNotifyStatusBar);
        }

        /// <summary>
        /// Undoes the selected changes, not the checked ones, together with their dependency
        /// candidates, and without keeping local changes. The help panel also uses this method as
        /// its UndoChanges action.
        /// </summary>
        public void UndoChanges()
        {
            List<ChangeInfo> undoChanges = PendingChangesTreeSelection.GetSelectedChanges(
                mPendingChangesArea.PlasticTree.GetSelectedNodes(), true);

            UndoChanges(
                undoChanges,
                mPendingChangesArea.GetDependenciesCandidates(undoChanges, true),
                false);
        }

        /// <summary>
        /// Does nothing unless a single change is selected. The operation searches matches for that
        /// change among all changes, and on success it resets the checked state the same way
        /// apply-local-changes does.
        /// </summary>
        public void SearchMatches()
        {
            ChangeInfo changeInfo = PendingChangesTreeSelection.GetSelectedChange(
                mPendingChangesArea.PlasticTree);

            if (changeInfo == null)
                return;

            SearchMatchesOperation operation = new SearchMatchesOperation(
                mWkInfo,
                mWindow.WorkspacePanel.WorkspaceView,
                this,
                mProgressControls,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater);

            operation.SearchMatches(changeInfo, mPendingChangesArea.GetAllChanges(),
                ApplyLocalChangesSuccesfullyFinished);
        }

        /// <summary>
        /// Does nothing when the window has no clipboard. The asynchronous set is not awaited.
        /// Paths are written relative to the workspace root when relativePath is true.
        /// </summary>
        public void CopyFilePath(bool relativePath)
        {
            mWindow.Clipboard?.SetTextAsync(
                GetFilePathList.FromSelectedPaths(
                    PendingChangesTreeSelection.GetSelectedPaths(mPendingChangesArea.PlasticTree),
                    relativePath, mWkInfo.ClientPath));
        }

        /// <summary>
        /// An empty selection returns before any operation is created. All changes are passed as
        /// well, so the operation can see the selection in context.
        /// </summary>
        public void ApplyLocalChanges()
        {
            List<ChangeInfo> changes = PendingChangesTreeSelection.GetSelectedChanges(
                mPendingChangesArea.PlasticTree.GetSelectedNodes());

            if (changes.Count == 0)
                return;

            ApplyLocalChangesOperation operation = new ApplyLocalChangesOperation(
                mWkInfo,
                mWindow.WorkspacePanel.WorkspaceView,
                this,
                mProgressControls,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater);

            operation.ApplyLocalChanges(
                changes, mPendingChangesArea.GetAllChanges(),
                ApplyLocalChangesSuccesfullyFinished);
        }

        /// <summary>
        /// Success callback shared by ApplyLocalChanges and SearchMatches. It resets the checkbox
        /// state of the changes that were handled so the next load shows them correctly.
        /// </summary>
        void ApplyLocalChangesSuccesfullyFinished(List<ChangeInfo> changes)
        {
            mCheckedStateManager.ResetStateForCheckedOutChanges(changes);
        }

        /// <summary>
        /// The selection helper splits the selection into plain paths and paths that are already
        /// changes, and returns false when nothing can be deleted.
        /// </summary>
        public void Delete()
        {
            List<string> selectedPaths;
            List<string> selectedChangedPaths;

            if (!PendingChangesTreeSelection.GetSelectedPathsToDelete(
                    mPendingChangesArea.PlasticTree, out selectedPaths, out selectedChangedPaths))
                return;

            DeleteOperation.Delete(
                mWindow.WorkspacePanel.WorkspaceView, mProgressControls,
                mWkInfo, selectedPaths, selectedChangedPaths,
                mPendingChangesUpdater, mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                null);
        }

        /// <summary>
        /// Returns true when work may go on: the diff had nothing unsaved, or the user saved or
        /// discarded it. It returns false only when the user cancels. The flag stops AutoRefresh
        /// while the prompt is open, and the finally block clears it even if the handler throws.
        /// </summary>
        internal bool HandleUnsavedChanges()
        {
            mbHandlingUnsavedChanges = true;

            try
            {
                DiffUnsavedChangesHandler.HandleUnsavedChanges(
                    mPendingChangesArea.DiffViewer, out bool bCanceled);

                return !bCanceled;
            }
            finally
            {
                mbHandlingUnsavedChanges = false;
            }
        }

        /// <summary>
        /// Does nothing until the shelves view exists, because only that view opens the diff. It
        /// puts the linked-tasks split view back in the main container and re-enables the buttons
        /// that ShowDiffViewForParameters disabled.
        /// </summary>
        internal void CloseDiffView(bool bClearShelvesViewSelection = true)
        {
            if (mShelvesView == null)
                return;

            mMainViewContainer.Child = mLinkedTasksSplitView;

            EnablePendingChangesButtons();
            mShelvesView.CloseAttributesPanel();

            if (bClearShelvesViewSelection)
                mShelvesView.ClearSelection();
        }

        /// <summary>
        /// Changelist menu commands go to ChangelistOperations, or to AsyncChangelistOperations
        /// when a dialog is involved, passing this view so the changelist change can refresh it.
        /// </summary>
        void IChangelistMenuOperations.MoveToChangelist(
            List<ChangeInfo> changes, string targetChangelist)
        {
            ChangelistOperations.MoveToChangelist(
                mWkInfo, this, changes, targetChangelist);
        }

        void IChangelistMenuOperations.MoveToNewChangelist(
            List<ChangeInfo> changes)
        {
            AsyncChangelistOperations.MoveToNewChangelist(
                mWkInfo, mWindow, this, changes);
        }

        /// <summary>
        /// Checks in only the changes in the selected changelists, by the same path as the toolbar
        /// Checkin button.
        /// </summary>
        void IChangelistMenuOperations.Checkin()
        {
            CheckinAsync(mPendingChangesArea.Tree.GetSelectedNodesOfType<ChangelistNode>());
        }

        void IChangelistMenuOperations.Shelve()
        {
            ShelveAsync(mPendingChangesArea.Tree.GetSelectedNodesOfType<ChangelistNode>());
        }

        /// <summary>
        /// Undoes the checked changes inside the selected changelists, without keeping local
        /// changes.
        /// </summary>
        void IChangelistMenuOperations.Undo()
        {
            UndoCheckedChanges(
                false,
                mPendingChangesArea.Tree.GetSelectedNodesOfType<ChangelistNode>());
        }

        void IChangelistMenuOperations.CreateNew()
        {
            AsyncChangelistOperations.CreateNew(
                mWkInfo, mWindow, this);
        }

        /// <summary>
        /// Casts the single selected row, so it expects a changelist row to be the selected item
        /// when the menu offers Edit.
        /// </summary>
        void IChangelistMenuOperations.Edit()
        {
            AsyncChangelistOperations.Edit(
                mWkInfo, mWindow, this,
                ((ChangelistNode)mPendingChangesArea.Tree.RowSelection.SelectedItem).ChangelistInfo);
        }

        void IChangelistMenuOperations.Delete()
        {
            ChangelistOperations.Delete(
                mWkInfo, this,
                mPendingChangesArea.Tree.GetSelectedNodesOfType<ChangelistNode>());
        }

        /// <summary>
        /// Collects the info of every selected changelist node, keeping selection order. The result
        /// is empty when no changelist rows are selected.
        /// </summary>
        List<ChangeListInfo> IChangelistMenuOperations.GetSelectedChangelistInfos()
        {
            var result = new List<ChangeListInfo>();

            var listOfSelectedChangelists =
                mPendingChangesArea.Tree.GetSelectedNodesOfType<ChangelistNode>();

            foreach (ChangelistNode node in listOfSelectedChangelists)
                result.Add(node.ChangelistInfo);

            return result;
        }

        /// <summary>
        /// Callbacks used by the operations object after it finishes. They clear or set checkbox
        /// state through the checked-state manager so the reload shows the right checks.
        /// </summary>
        public void CleanCheckedElements(List<ChangeInfo> checkedChanges)
        {
            mCheckedStateManager.Clean(checkedChanges);
        }

        public void ClearChangesToCheck(List<string> changes)
        {
            mCheckedStateManager.ClearChangesToCheck(changes);
        }

        public bool IncludeDependencies(
            IList<ChangeDependencies> changesDependencies,
            string operation)
        {
            return DependenciesDialog.IncludeDependencies(
                mWkInfo, mWindow, changesDependencies, operation);
        }

        public SearchMatchesData AskForMatches(string changePath)
        {
            return SearchMatchesDialog.AskForMatches(mWkInfo, mWindow, changePath);
        }

        /// <summary>
        /// Records the text as the automatic comment as well as showing it, so
        /// UpdateAutoTextCheckinComment and CommentsText_TextDidChange can later find and strip or
        /// swap it.
        /// </summary>
        public void SetDefaultComment(string defaultComment)
        {
            mAutoTextComment = defaultComment;
            mCommentsPanel.TextBox.Text = defaultComment;
        }

        /// <summary>
        /// Also clears the stored last comment, so Dispose saves an empty draft after a checkin
        /// clears the box.
        /// </summary>
        public void ClearComments()
        {
            mCommentsPanel.TextBox.Text = string.Empty;
            mLastCheckinComments = string.Empty;
        }

        public void CleanLinkedTasks()
        {
            mPendingChangesArea.CleanLinkedTasks();
        }

        public void CheckChanges(List<string> changesToCheck)
        {
            mCheckedStateManager.SetChangesToCheck(changesToCheck);
        }

        /// <summary>
        /// Launches the tool once per selected change and stops at the first launch that reports
        /// failure, so later changes are skipped. A change with no repository spec passes an empty
        /// string.
        /// </summary>
        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool)
        {
            List<ChangeInfo> changes = PendingChangesTreeSelection.GetSelectedChanges(
                mPendingChangesArea.PlasticTree.GetSelectedNodes());

            foreach (ChangeInfo changeInfo in changes)
            {
                string strRepSpec = changeInfo.RepositorySpec != null ?
                    changeInfo.RepositorySpec.ToString() : string.Empty;

                if (!LaunchExternalToolOperation.Run(
                        tool, changeInfo.Path, strRepSpec, mWkInfo.ClientPath))
                {
                    return;
                }
            }
        }

        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            return ExternalTool.ExternalToolTarget.ChangeInPendingChanges;
        }

        /// <summary>
        /// A null selection from the recent-comments menu leaves the box untouched. Otherwise the
        /// text is replaced, the caret moves to its end and the box takes focus.
        /// </summary>
        void RecentCommentsMenu.IRecentComments.SetComments(string comments)
        {
            if (comments == null)
                return;

            mCommentsPanel.TextBox.Text = comments;
            mCommentsPanel.TextBox.CaretIndex = comments.Length;
            mCommentsPanel.TextBox.FocusAsync();
        }

        /// <summary>
        /// Inserts at the caret and selects the inserted text. For example, text "abc" with the
        /// caret at 1 and "XY" inserted becomes "aXYbc" with the selection running from 1 to 3.
        /// </summary>
        void ChangesRequestedInReviewMenu.IPendingChangesView.InsertComments(string comments)
        {
            int caretIndex = mCommentsPanel.TextBox.CaretIndex;
            mCommentsPanel.TextBox.Text = mCommentsPanel.TextBox.Text.Insert(caretIndex, comments);
            mCommentsPanel.TextBox.SelectionStart = caretIndex;
            mCommentsPanel.TextBox.SelectionEnd = caretIndex + comments.Length;
        }

        /// <summary>
        /// Returns the list set by UpdateReviewsChangeToApply during the last load. It is null
        /// before the first load.
        /// </summary>
        List<CodeReviewCommentInfo> ChangesRequestedInReviewMenu.IPendingChangesView.GetReviewChangesToApply()
        {
            return mReviewsChangeToApply;
        }

        List<IPlasticTreeNode> PendingChangesViewMenu.IGetSelectedNodes.GetSelectedNodes()
        {
            return mPendingChangesArea.Tree.GetSelectedNodes<IPlasticTreeNode>();
        }

        /// <summary>
        /// Creates the diff view on first use and reuses it after that, feeding it new parameters.
        /// Only on creation does the first column of the shelves split view get its minimum width.
        /// The diff replaces the linked-tasks split view in the main container, and the action
        /// buttons are disabled until CloseDiffView.
        /// </summary>
        void ShelvesView.IDiffViewContainer.ShowDiffViewForParameters(DiffWindowParameters parameters)
        {
            if (mDiffView == null)
            {
                mDiffView = DiffView.CreateForView(
                    parameters, mWindow.WorkspacePanel.WorkspaceView,
                    mNotifyStatusBar,
                    mWindow, this, mShelvesView);

                mDynamicViewSplitView.ColumnDefinitions[0].MinWidth = DIFF_VIEW_MIN_WIDTH;
            }
            else
            {
                mDiffView.UpdateData(parameters);
            }

            mMainViewContainer.Child = mDiffView;
            DisablePendingChangesButtons();
        }

        void ShelvesView.IDiffViewContainer.CloseDiffView(bool bClearShelvesViewSelection)
        {
            CloseDiffView(bClearShelvesViewSelection);
        }

        void ShelvesView.IDiffViewContainer.ShowAttributesPanel()
        {
            mShelvesView.ShowAttributesPanel();
        }

        /// <summary>
        /// Saves settings first, while the shelves header still shows the current state. A side
        /// panel unregisters itself and brings back the view it covered. A main view owns its help
        /// panel and disposes it. The handlers removed here mirror the Set calls in the constructor
        /// and builders.
        /// </summary>
        void IDisposable.Dispose()
        {
            SaveSettings();

            mDynamicViewHeader?.Dispose();

            if (mOverlappedView != null)
            {
                mWindow.WorkspacePanel.WorkspaceView.UnregisterView(
                    ViewType.PendingChangesView, this, this, null);

                mOverlappedView.ShowMainView();
            }
            else
            {
                mHelpPanel.Dispose();
            }

            // Saves the user-typed part of the comment. With an automatic comment in place, that
            // is the text minus the automatic part; see CommentsText_TextDidChange.
            PendingChangesCommentsStorage.SaveComment(
                mWkInfo.Id,
                mLastCheckinComments);

            mEventExceptionsCatcher.UnsetClickEvent(mCheckinSplitButton, CheckinButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCheckinChangesToADifferentBranchMenuItem, CheckinChangesToADifferentBranchMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUndoSplitButton, UndoButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUndoUnchangedMenuItem, UndoUnchangedMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUndoCheckoutsKeepingChangesMenuItem, UndoCheckoutsKeepingChangesMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mShelveSplitButton, ShelveButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mToggleShelvesViewMenuItem, ToggleShelvesViewMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mShowLinkedTasksToggleButton, ShowLinkedTasksViewToggleButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mOptionsButton, OptionsButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mHelpButton, HelpButton_Click);
            mEventExceptionsCatcher.RemoveHandler(mPendingChangesArea.Tree, Avalonia.Controls.Control.ContextRequestedEvent, ChangesTree_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mPendingChangesArea.Tree, ChangesTree_KeyDown);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(mPendingChangesArea.Tree, ChangesTree_DoubleTapped);
            mEventExceptionsCatcher.UnsetPropertyChangedEvent(this, PendingChangesView_PropertyChanged);
            mEventExceptionsCatcher.UnsetKeyDownEvent(this, PendingChangesView_KeyDown);
            mEventExceptionsCatcher.UnsetKeyDownEvent(this, ShelvesView_LostFocus);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetObservableTextProperty(mCommentsPanel.TextBox, CommentsText_TextDidChange);
            mFilterEntry.Dispose();
            mCommentsPanel.Dispose();
            mShelvesView?.Dispose();
            mPendingChangesViewMenu.Dispose();
            mPendingChangesArea.Dispose();
        }

        /// <summary>
        /// Skips the reload when any guard trips: a save prompt is open, a refresh failed less than
        /// MAX_SECONDS_TO_DISABLE_AUTO_REFRESH_BY_EXCEPTION seconds ago, auto refresh is turned off
        /// in config, the diff has unsaved edits, or the change watcher reports nothing new. A null
        /// watcher does not block the refresh.
        /// </summary>
        internal void AutoRefresh()
        {
            if (mbHandlingUnsavedChanges)
                return;

            if (IsAutoRefreshDisabledBecauseExceptionHappened(
                    DateTime.Now, mPendingChangesArea.LastExceptionRaisedDuringRefresh))
            {
                mLog.WarnFormat(
                    "AutoRefresh returning because an exception happened in the last {0} seconds",
                    MAX_SECONDS_TO_DISABLE_AUTO_REFRESH_BY_EXCEPTION);
                return;
            }

            if (!PlasticGui.PlasticGuiConfig.Get().Configuration.CommitAutoRefresh)
                return;

            if (mPendingChangesArea.DiffViewer.HasUnsavedChanges())
                return;

            if (mNewChangesInWk != null &&
                !mNewChangesInWk.Detected())
                return;

            Refresh();
        }

        /// <summary>
        /// While another operation is running, a refresh is queued only if that operation is the
        /// list load, and dropped otherwise. Next, unsaved diff edits may cancel the refresh. Then
        /// the incoming and shelved counters are updated with the current time, the shelves pane
        /// reloads if it exists, and the tree is filled.
        /// </summary>
        internal void Refresh(PendingChangesStatus pendingChangesStatus = null)
        {
            if (((ProgressControlsForViews)mProgressControls).IsOperationRunning())
            {
                // One asked for while the list loads (options saved, window focused) runs after
                // that load, so the list shows what changed meanwhile.
                if (mPendingChangesArea.IsUpdating)
                    mPendingChangesArea.RunAfterUpdate(() => Refresh(pendingChangesStatus));
                return;
            }

            if (!HandleUnsavedChanges())
                return;

            if (mIncomingChangesUpdater != null)
                mIncomingChangesUpdater.Update(DateTime.Now);

            if (mShelvedChangesUpdater != null)
                mShelvedChangesUpdater.Update(DateTime.Now);

            mShelvesView?.Refresh();

            FillView(pendingChangesStatus);
        }

        /// <summary>
        /// The linked-tasks button appears only in the main view, when an issue tracker extension
        /// is loaded and set to explicit working mode. Otherwise the button is hidden and the
        /// linked-tasks pane is closed by unchecking it.
        /// </summary>
        internal void UpdateLinkedTasksButtonState(IssueTrackerExtension extension)
        {
            bool bIsVisible =
                !mbIsOverlappedView &&
                extension != null &&
                extension.Extension != null &&
                extension.GetWorkingMode() == Codice.Client.IssueTracker.ExtensionWorkingMode.Explicit;

            mShowLinkedTasksToggleButton.IsVisible = bIsVisible;

            if (bIsVisible)
                return;

            OnLinkedTasksClose();
        }

        /// <summary>
        /// Runs only when Bounds change from null or empty to a real size, that is, when the view
        /// is first laid out. If the menu header says the shelves view should be shown but the
        /// subview is hidden, it opens it. This is how the saved ShowShelvesView preference, read
        /// into the header by CreateShelveMenu, takes effect.
        /// </summary>
        void PendingChangesView_PropertyChanged(object sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != Visual.BoundsProperty)
                return;

            if (e.OldValue != null && !RectExtensions.IsEmpty((Rect)e.OldValue))
                return;

            if (mbIsOverlappedView)
                return;

            bool isSubViewVisible = mDynamicViewSplitView.IsSubViewVisible();

            if (IsShelvesViewShown() && !isSubViewVisible)
                ShowShelvesView();
        }

        /// <summary>
        /// Lets the flyout items' shortcuts work while their menus are closed. The key is marked
        /// handled only when one of those items has a matching gesture.
        /// </summary>
        void PendingChangesView_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            var subMenuItems = new List<MenuItem>()
            {
                mCheckinChangesToADifferentBranchMenuItem,
                mUndoUnchangedMenuItem,
                mUndoCheckoutsKeepingChangesMenuItem,
                mToggleShelvesViewMenuItem
            };

            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(subMenuItems, keyEvent))
                return;

            keyEvent.Handled = true;
            ProcessMenuShortcut.ForKeyEvent(subMenuItems, keyEvent);
        }

        /// <summary>
        /// When no element has focus, focus returns to this view so keyboard shortcuts keep
        /// reaching it.
        /// </summary>
        void ShelvesView_LostFocus(object sender, RoutedEventArgs e)
        {
            if (mWindow.FocusManager?.GetFocusedElement() == null)
                Focus();
        }

        /// <summary>
        /// Records the click time with the help tracker, then reloads.
        /// </summary>
        void RefreshButton_Click(object sender, EventArgs e)
        {
            mGuiHelp.NotifyPossibleFrustration(
                ViewType.PendingChangesView, "refresh", DateTime.UtcNow);

            Refresh();
        }

        void CheckinButton_Click(object sender, EventArgs e)
        {
            CheckinAsync(null);
        }

        /// <summary>
        /// Main-menu entry points use the same paths as the toolbar buttons.
        /// </summary>
        private void CheckinAction()
        {
            CheckinAsync(null);
        }

        private void RefreshAction()
        {
            Refresh();
        }

        /// <summary>
        /// Collects checked changes, and warns and stops when there are none and no merge links. It
        /// then loads the repository spec and working branch through a waiter, with a progress
        /// message, before opening the branch dialog. The first delegate does the API calls and the
        /// second handles the result: it shows an error and stops when either value is missing or
        /// an exception was raised.
        /// </summary>
        void CheckinChangesToADifferentBranchMenuItem_Click(
            object sender, EventArgs e)
        {
            if (!HandleUnsavedChanges())
                return;

            mPendingChangesArea.GetCheckedChanges(
                null, false, out List<ChangeInfo> changesToCheckin, out List<ChangeInfo> dependenciesCandidates);

            if (CheckEmptyOperation(changesToCheckin, 
                mPendingChangesArea.PendingMergeLinksArea.HasPendingMergeLinks))
            {
                mProgressControls.ShowWarning(PlasticLocalization.GetString(
                    PlasticLocalization.Name.
                    NoSelectedChangesForCheckin));

                return;
            }

            RepositorySpec repSpec = null;
            BranchInfo workingBranch = null;

            var waiter = ThreadWaiter.GetWaiter(10);

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.LoadingWorkspaceSpecificationLabel));

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    repSpec = PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo);
                    workingBranch = PlasticGui.Plastic.API.GetWorkingBranch(mWkInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (repSpec == null || workingBranch == null)
                    {
                        GuiMessage.ShowError(PlasticLocalization.GetString(
                            PlasticLocalization.Name.GetWorkspaceConfigError));
                        return;
                    }

                    CheckinChangesToBranchIfUserWants(repSpec, workingBranch,
                        changesToCheckin, dependenciesCandidates);
                });
        }

        /// <summary>
        /// async void because it continues from the waiter callback, so its own try/catch handles
        /// failures. A dialog result of false means the user cancelled. The comment text and the
        /// linked task are read when the dialog closes, not when the menu item was clicked.
        /// </summary>
        async void CheckinChangesToBranchIfUserWants(
            RepositorySpec repSpec,
            BranchInfo workingBranch,
            List<ChangeInfo> changesToCheckin,
            List<ChangeInfo> dependenciesCandidates)
        {
            try
            {
                MoveChangesToBranchResult moveChangesDialogResult =
                    await MoveChangesToBranchDialog.MoveChangesToBranchAsync(
                        mWindow, mWkInfo, repSpec, workingBranch, mGuiHelpEvents);

                if (!moveChangesDialogResult.Result)
                    return;

                mPendingChangesOperations.CheckinChangesToADifferentBranch(
                    moveChangesDialogResult.MoveChangesMode,
                    moveChangesDialogResult.TargetBranch,
                    changesToCheckin,
                    dependenciesCandidates,
                    mCommentsPanel.TextBox.Text,
                    mPendingChangesArea.GetTaskToBeLinkedData(), null,
                    new SuccessOperationDelegateForCreatedChangeset(
                        CheckinSuccessfullyFinished));
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// The review button is visible only when the last load found at least one requested change
        /// to apply.
        /// </summary>
        void UpdateReviewsChangeToApply(List<CodeReviewCommentInfo> reviewsChangeToApply)
        {
            mReviewsChangeToApply = reviewsChangeToApply;
            mChangesRequestedInReviewButton.IsVisible = mReviewsChangeToApply.Count > 0;
        }

        /// <summary>
        /// Keeps the automatic part of the comment in step with each load. An empty box gets the
        /// new text. If the text is unchanged, nothing happens. If there was no old automatic text,
        /// the new one is put in front of the user's text. Otherwise the old text is replaced by
        /// the new one. For example, old "task 1: " and new "task 2: " turn "task 1: tidy" into
        /// "task 2: tidy".
        /// </summary>
        void UpdateAutoTextCheckinComment(string defaultComment)
        {
            string oldDefaultComment = mAutoTextComment;
            mAutoTextComment = defaultComment;

            if (string.IsNullOrEmpty(mCommentsPanel.TextBox.Text))
            {
                mCommentsPanel.TextBox.Text = mAutoTextComment;
                return;
            }

            if (oldDefaultComment == mAutoTextComment)
                return;

            if (string.IsNullOrEmpty(oldDefaultComment))
            {
                mCommentsPanel.TextBox.Text = mAutoTextComment + mCommentsPanel.TextBox.Text;
                return;
            }

            mCommentsPanel.TextBox.Text = mCommentsPanel.TextBox.Text.Replace(oldDefaultComment, mAutoTextComment);
        }

        /// <summary>
        /// An empty or missing saved comment leaves the box as built.
        /// </summary>
        void InitializeCheckinComments(System.Guid wkGuid, CommentsPanel commentsPanel)
        {
            string savedComment = PendingChangesCommentsStorage.GetComment(wkGuid);

            if (string.IsNullOrEmpty(savedComment))
                return;

            commentsPanel.TextBox.Text = savedComment;
        }

        /// <summary>
        /// Disables the action buttons, the tree and the linked-task controls when the view is
        /// built without a first load.
        /// </summary>
        void DisableControlsInDynamicViewLoad()
        {
            mCheckinSplitButton.IsEnabled = false;
            mUndoSplitButton.IsEnabled = false;
            mShelveSplitButton.IsEnabled = false;
            mPendingChangesArea.Tree.IsEnabled = false;
            LinkedTasksView.RefreshButton.IsEnabled = false;
            LinkedTasksView.AddTaskButton.IsEnabled = false;
            LinkedTasksView.TasksTable.IsEnabled = false;
        }

        /// <summary>
        /// Steps run in order: resolve unsaved diff edits, collect the checked changes (limited to
        /// the given changelists, or null from the toolbar), stop on an empty set unless merge
        /// links are pending, confirm an empty comment if needed, then start the checkin with the
        /// current comment and linked task. async void, so the try/catch is the only error path.
        /// </summary>
        async void CheckinAsync(List<ChangelistNode> selectedChangelists)
        {
            try
            {
                if (!HandleUnsavedChanges())
                    return;

                mPendingChangesArea.GetCheckedChanges(
                    selectedChangelists, false,
                    out List<ChangeInfo> changesToCheckin,
                    out List<ChangeInfo> dependenciesCandidates);

                if (CheckEmptyOperation(changesToCheckin,
                    mPendingChangesArea.PendingMergeLinksArea.HasPendingMergeLinks))
                {
                    mProgressControls.ShowWarning(PlasticLocalization.GetString(
                        PlasticLocalization.Name.NoSelectedChangesForCheckin));

                    return;
                }

                if (!await EmptyCommentWarning.CanCheckinWithEmptyCommentAsync(
                    mWindow, mCommentsPanel, mPreferencesWindowHandler))
                {
                    return;
                }

                mPendingChangesOperations.Checkin(
                    changesToCheckin,
                    dependenciesCandidates,
                    mCommentsPanel.TextBox.Text,
                    mPendingChangesArea.GetTaskToBeLinkedData(),
                    null, // afterFinishedOperationDelegate
                    new SuccessOperationDelegateForCreatedChangeset(
                        CheckinSuccessfullyFinished));

                // Recorded after the checkin is started, not after it finishes.
                mGuiHelpEvents.AddGuiEvent(
                    "pendingchanges-checkin", DateTime.Now);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Like checkin, with one extra step first: pending merge links require the user to confirm
        /// before the checked changes are read. The empty-selection warning reuses the checkin
        /// message. The first delegate opens the shelves options tab of the preferences window.
        /// </summary>
        async void ShelveAsync(List<ChangelistNode> selectedChangelists)
        {
            try
            {
                if (!HandleUnsavedChanges())
                    return;

                if (mPendingChangesArea.PendingMergeLinksArea.HasPendingMergeLinks
                    && !UserWantsShelveWithPendingMergeLinks())
                {
                    return;
                }

                mPendingChangesArea.GetCheckedChanges(
                    selectedChangelists, false,
                    out List<ChangeInfo> changesToShelve,
                    out List<ChangeInfo> dependenciesCandidates);

                if (CheckEmptyOperation(changesToShelve,
                    mPendingChangesArea.PendingMergeLinksArea.HasPendingMergeLinks))
                {
                    mProgressControls.ShowWarning(PlasticLocalization.GetString(
                        PlasticLocalization.Name.NoSelectedChangesForCheckin));

                    return;
                }

                if (!await EmptyCommentWarning.CanShelveWithEmptyCommentAsync(
                    mWindow, mCommentsPanel, mPreferencesWindowHandler))
                {
                    return;
                }

                mPendingChangesOperations.Shelve(
                    changesToShelve,
                    dependenciesCandidates,
                    mCommentsPanel.TextBox.Text,
                    /*openShelvesViewDelegate*/ () =>
                    {
                        mPreferencesWindowHandler.LaunchPreferencesWindowInFirstActiveWindow(
                            PlasticAvalonia.Preferences.PreferencesToolbarArea.TabItem.ShelvesOptions);
                    },
                    /*cancelOperationDelegate*/ null,
                    /*afterFinishedOperationDelegate*/ null,
                    new SuccessOperationDelegateForCreatedChangeset(ShelveSuccessfullyFinished));
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Success callback for shelve. It builds a notification for the new changeset and disposes
        /// it when the notification closes. Nothing is shown if the window has no notification
        /// control.
        /// </summary>
        void ShelveSuccessfullyFinished(
            RepositorySpec repSpec,
            long createdChangesetId)
        {
            var shelveNotification = new ShelveNotification(
                mWkInfo,
                repSpec,
                mWindow.WorkspacePanel.WorkspaceView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                createdChangesetId);

            mWindow.WindowNotificationControl?.Show(
                shelveNotification,
                NotificationType.Information,
                null,
                null,
                () => shelveNotification.Dispose(),
                null);
        }

        /// <summary>
        /// Same as the shelve callback, for the changeset created by a checkin.
        /// </summary>
        void CheckinSuccessfullyFinished(
            RepositorySpec repSpec,
            long createdChangesetId)
        {
            var checkinNotification = new CheckinNotification(
                mWkInfo,
                repSpec,
                mWindow.WorkspacePanel.WorkspaceView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                createdChangesetId);

            mWindow.WindowNotificationControl?.Show(
                checkinNotification,
                NotificationType.Information,
                null,
                null,
                () => checkinNotification.Dispose(),
                null);
        }

        /// <summary>
        /// Only the main view persists whether the shelves pane is shown, so a side panel never
        /// overwrites the user's choice.
        /// </summary>
        void SaveSettings()
        {
            if (mbIsOverlappedView)
                return;

            PlasticGui.PlasticGuiConfig.Get().Configuration.ShowShelvesView = IsShelvesViewShown();
            PlasticGui.PlasticGuiConfig.Get().Save();
        }

        /// <summary>
        /// Reverses DisablePendingChangesButtons. The two lists must name the same controls, or a
        /// control stays disabled after the diff view closes.
        /// </summary>
        void EnablePendingChangesButtons()
        {
            mCheckinSplitButton.IsEnabled = true;
            mShelveSplitButton.IsEnabled = true;
            mUndoSplitButton.IsEnabled = true;
            mChangesRequestedInReviewButton.IsEnabled = true;
            mShowLinkedTasksToggleButton.IsEnabled = true;
            mOptionsButton.IsEnabled = true;
            mFilterEntry.IsEnabled = true;
            mHelpButton.IsEnabled = true;
        }

        void DisablePendingChangesButtons()
        {
            mCheckinSplitButton.IsEnabled = false;
            mShelveSplitButton.IsEnabled = false;
            mUndoSplitButton.IsEnabled = false;
            mChangesRequestedInReviewButton.IsEnabled = false;
            mShowLinkedTasksToggleButton.IsEnabled = false;
            mOptionsButton.IsEnabled = false;
            mFilterEntry.IsEnabled = false;
            mHelpButton.IsEnabled = false;
        }

        /// <summary>
        /// Warns and stops when there is nothing to undo and no merge links are pending. The
        /// merge-link count is passed so the operation can undo pending merges too. On success, an
        /// undo-completed notification is shown.
        /// </summary>
        void UndoChanges(List<ChangeInfo> changesToUndo,
            List<ChangeInfo> dependenciesCandidates, bool bKeepLocalChanges)
        {
            if (CheckEmptyOperation(changesToUndo,
                mPendingChangesArea.PendingMergeLinksArea.HasPendingMergeLinks))
            {
                mProgressControls.ShowWarning(PlasticLocalization.GetString(
                    PlasticLocalization.Name.NoSelectedChangesForUndo));

                return;
            }

            mPendingChangesOperations.Undo(
                changesToUndo,
                dependenciesCandidates,
                mPendingChangesArea.PendingMergeLinksArea.PendingMergeLinksCount,
                bKeepLocalChanges,
                null,  // cancelOperationDelegate
                () => ShowWindowNotification.ForUndoCompleted(mWindow.WindowNotificationControl));
        }

        void UndoButton_Click(object sender, EventArgs e)
        {
            UndoCheckedChanges(false);
        }

        /// <summary>
        /// Resolves unsaved diff edits first. The second argument asks GetCheckedChanges for undo
        /// candidates, and the dependency output is discarded. Merge links are passed as false, so
        /// this always warns when no changes are checked, even with merges pending.
        /// </summary>
        void UndoUnchangedMenuItem_Click(object sender, EventArgs e)
        {
            if (!HandleUnsavedChanges())
                return;

            mPendingChangesArea.GetCheckedChanges(
                null, true, out List<ChangeInfo> changesToUndo, out var _);

            if (CheckEmptyOperation(changesToUndo, false))
            {
                mProgressControls.ShowWarning(PlasticLocalization.GetString(
                    PlasticLocalization.Name.NoSelectedChangesForUndo));

                return;
            }

            mPendingChangesOperations.UndoUnchanged(changesToUndo,
                null,
                () => ShowWindowNotification.ForUndoCompleted(mWindow.WindowNotificationControl));
        }

        void UndoCheckoutsKeepingChangesMenuItem_Click(object sender, EventArgs e)
        {
            UndoCheckedChanges(true);
        }

        /// <summary>
        /// Shared by the Undo button, the keep-changes menu item and the changelist Undo command. A
        /// null changelist list means no changelist filter is passed.
        /// </summary>
        void UndoCheckedChanges(
            bool bKeepLocalChanges,
            List<ChangelistNode> selectedChangelists = null)
        {
            mPendingChangesArea.GetCheckedChanges(
                selectedChangelists,
                true,
                out List<ChangeInfo> changesToUndo,
                out List<ChangeInfo> dependenciesCandidates);

            UndoChanges(changesToUndo, dependenciesCandidates, bKeepLocalChanges);
        }

        /// <summary>
        /// Opening the pane also focuses it. Hiding it also closes any open diff.
        /// </summary>
        void ToggleShelvesViewMenuItem_Click(object sender, EventArgs e)
        {
            if (IsShelvesViewShown())
            {
                HideShelvesView();
                return;
            }

            ShowShelvesView();
            mShelvesView.Focus();
        }

        void ShelveButton_Click(object sender, EventArgs e)
        {
            ShelveAsync(null);
        }

        void ShowLinkedTasksViewToggleButton_Click(object sender, EventArgs e)
        {
            OnShowLinkedTasksViewToggle();
        }

        /// <summary>
        /// Shows or hides the linked-tasks pane to match the toggle's current checked state.
        /// OnLinkedTasksClose also calls it after forcing the toggle off.
        /// </summary>
        void OnShowLinkedTasksViewToggle()
        {
            if (mShowLinkedTasksToggleButton.IsChecked.Value)
            {
                mPendingChangesArea.ShowLinkedTasks();
                return;
            }

            mPendingChangesArea.HideLinkedTasks();
        }

        /// <summary>
        /// async void handler, so failures from the options dialog are caught here.
        /// </summary>
        async void OptionsButton_Click(object sender, EventArgs e)
        {
            try
            {
                await OpenOptionsDialog();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Passes this view's callbacks for the review button, automatic comment and linked-tasks
        /// button to the area's load. The merge-error flag comes from the last operation. After
        /// loading, it updates whether the comments history is shown.
        /// </summary>
        void FillView(PendingChangesStatus pendingChangesStatus)
        {
            mPendingChangesArea.FillTable(
                mProgressControls,
                mGuiHelpEvents,
                mGuiHelp,
                mHelpPanel,
                pendingChangesStatus,
                mNewChangesInWk,
                mFilterEntry,
                mPendingChangesOperations.HasAllMergeChangesRequiredError(),
                UpdateReviewsChangeToApply,
                UpdateAutoTextCheckinComment,
                UpdateLinkedTasksButtonState,
                this,
                mUpdatePendingChanges);

            mCommentsPanel.UpdateCommentsHistoryVisibility();
        }

        /// <summary>
        /// Shows help built from the current filter text and the merge-error flag, in this view's
        /// help panel.
        /// </summary>
        void HelpButton_Click(object sender, EventArgs args)
        {
            mPendingChangesArea.ShowHelp(
                mGuiHelpEvents,
                mGuiHelp,
                mHelpPanel,
                mFilterEntry.GetText(),
                mPendingChangesOperations.HasAllMergeChangesRequiredError());
        }

        /// <summary>
        /// Close action of the side-panel header. It removes the help actions this view added to
        /// the shared help panel, then disposes the view.
        /// </summary>
        void CloseSubview()
        {
            mHelpPanel.RemoveHelpActions(ViewType.PendingChangesView);
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Keeps only the user-typed part for saving. For example, with automatic text "task 1: "
        /// and box text "task 1: tidy", the stored comment is "tidy".
        /// </summary>
        void CommentsText_TextDidChange(string newText)
        {
            mLastCheckinComments = mCommentsPanel.TextBox.Text;

            if (string.IsNullOrEmpty(mAutoTextComment))
                return;

            mLastCheckinComments = mLastCheckinComments.Replace(mAutoTextComment, string.Empty);
        }

        /// <summary>
        /// Double tap opens a diff only when exactly one row is selected and a workspace-content
        /// diff applies to it.
        /// </summary>
        void ChangesTree_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(mPendingChangesArea.Tree,
                OnPendingChangesTreeDoubleTapped,
                args);
        }

        /// <summary>
        /// Space toggles the checkboxes of the selected rows. Other keys go to the context menu's
        /// shortcut handling, which decides whether the event is handled.
        /// </summary>
        void ChangesTree_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (KeyboardEvents.IsSpacebarPressed(keyEvent))
            {
                keyEvent.Handled = true;

                mPendingChangesArea.ToggleSelectedChanges();
                return;
            }

            keyEvent.Handled = mPendingChangesViewMenu.ProcessKeyEvent(keyEvent);
        }

        void ChangesTree_ContextRequested(object? sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                mPendingChangesArea.Tree, mPendingChangesViewMenu,
                (Control)sender, e);
        }

        void OnPendingChangesTreeDoubleTapped()
        {
            if (mPendingChangesArea.Tree.RowSelection.SelectedItems.Count != 1)
                return;

            if (!PendingChangesTreeSelection.IsApplicableDiffWorkspaceContent(
                    mPendingChangesArea.PlasticTree))
            {
                return;
            }

            Diff();
        }

        async Task OpenOptionsDialog()
        {
            await PendingChangesOptionsDialog.ChangeOptionsAsync(mWindow, this);
        }

        bool UserWantsShelveWithPendingMergeLinks()
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveWithPendingMergeLinksTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveWithPendingMergeLinksMessage),
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveButton));
        }

        /// <summary>
        /// Returns true (empty) only when no merge links are pending and the list is null or has no
        /// items. For example, zero changes with a pending merge link gives false, so a merge-only
        /// checkin can go ahead.
        /// </summary>
        bool CheckEmptyOperation(List<ChangeInfo> elements, bool bHasPendingMergeLinks)
        {
            if (bHasPendingMergeLinks)
                return false;

            if (elements != null && elements.Count > 0)
                return false;

            return true;
        }

        /// <summary>
        /// The header is changed first because IsShelvesViewShown reads it. On first use the
        /// shelves view is created inside the shelves split view, with HideShelvesView as its close
        /// callback. Later calls reload it and show the existing subview.
        /// </summary>
        internal void ShowShelvesView()
        {
            mToggleShelvesViewMenuItem.Header = PlasticLocalization.GetString(
                PlasticLocalization.Name.HideShelvesView);

            if (mShelvesView == null)
            {
                mShelvesView = DynamicViewHandler.ShowShelvesDynamicView(
                    mWkInfo,
                    mWindow,
                    this,
                    mMergeViewLauncher,
                    mDynamicViewSplitView,
                    mPreferencesWindowHandler,
                    "PendingChangesView",
                    mNotifyStatusBar,
                    this,
                    HideShelvesView);
                return;
            }

            mShelvesView.Refresh();
            mDynamicViewSplitView.ShowSubview();
        }

        /// <summary>
        /// Clears the shelves selection and closes any diff before hiding the subview.
        /// </summary>
        void HideShelvesView()
        {
            mToggleShelvesViewMenuItem.Header = PlasticLocalization.GetString(
                PlasticLocalization.Name.ShowShelvesView);

            CloseDiffView(true);
            mDynamicViewSplitView.HideSubview();
        }

        /// <summary>
        /// Unchecks the toggle, then applies that state, which hides the pane. The area and
        /// UpdateLinkedTasksButtonState both call this.
        /// </summary>
        void OnLinkedTasksClose()
        {
            mShowLinkedTasksToggleButton.IsChecked = false;
            OnShowLinkedTasksViewToggle();
        }

        /// <summary>
        /// Creates the empty-state panel on first use and swaps it in for the changes area inside
        /// the overlay control.
        /// </summary>
        void PendingChangesArea.IShowContentView.ShowEmptyStatePanel()
        {
            if (mEmptyStatePanel == null)
                mEmptyStatePanel = CreateEmptyStatePanel();

            ReplacePendingChangesGridMainArea(
                mPendingChangesArea, mEmptyStatePanel);
        }

        void PendingChangesArea.IShowContentView.ShowContentPanel()
        {
            ReplacePendingChangesGridMainArea(
                mEmptyStatePanel, mPendingChangesArea);
        }

        /// <summary>
        /// The shown/hidden state is held only in the menu item's text, compared with the localized
        /// "hide" label.
        /// </summary>
        bool IsShelvesViewShown()
        {
            return (string)mToggleShelvesViewMenuItem.Header ==
                PlasticLocalization.GetString(PlasticLocalization.Name.HideShelvesView);
        }

        /// <summary>
        /// Returns early when the panel to add is already shown, so repeated calls do not add it
        /// twice. At first the overlay holds the changes area, because BuildComponents constructs
        /// it with that area.
        /// </summary>
        void ReplacePendingChangesGridMainArea(Panel panelToRemove, Panel panelToAdd)
        {
            if (mOverlayProgressControl.Children.Contains(panelToAdd))
                return;

            mOverlayProgressControl.Children.Remove(panelToRemove);
            mOverlayProgressControl.AddTargetControl(panelToAdd);
        }

        /// <summary>
        /// For example, an exception 30 seconds ago gives 30 &lt; 60, so auto refresh is disabled;
        /// one 61 seconds ago gives false.
        /// </summary>
        static bool IsAutoRefreshDisabledBecauseExceptionHappened(
            DateTime now, DateTime lastExceptionDateTime)
        {
            return (now - lastExceptionDateTime).TotalSeconds <
                MAX_SECONDS_TO_DISABLE_AUTO_REFRESH_BY_EXCEPTION;
        }

        /// <summary>
        /// Nesting from inside out: the changes area sits in an overlay progress control; a grid
        /// puts the comments above it; the linked-tasks split view holds that grid plus the tasks
        /// pane; a bordered container holds that split view; the shelves split view wraps the
        /// container. The root dock panel holds the help panel at the bottom, the side header and
        /// toolbar at the top, and the split view filling the rest. The toolbar is built before
        /// BuildHelpActions because that dictionary captures mFilterEntry.ClearFilter.
        /// </summary>
        void BuildComponents(
            bool bIsSidePanel,
            HelpPanel helpPanel,
            NotifyStatusBar notifyStatusBar)
        {
            mLinkedTasksSplitView = new PlasticSplitView();

            mPendingChangesArea = new PendingChangesArea(
                mWindow,
                mLinkedTasksSplitView,
                mWkInfo,
                mCheckedStateManager,
                notifyStatusBar,
                this,
                bIsSidePanel,
                OnLinkedTasksClose);

            // The overlay shows progress over its target control, starting with the changes area.
            // The empty-state swap later replaces that target.
            mOverlayProgressControl = new OverlayProgressControl(mPendingChangesArea);

            mButtonsArea = CreateButtonsArea(mPendingChangesArea.PlasticTree, bIsSidePanel);

            mPendingChangesAreaGrid = CreatePendingChangesView(helpPanel, mOverlayProgressControl);

            mLinkedTasksSplitView.SetMainView(mPendingChangesAreaGrid);
            // The tasks pane starts at 0.4 of the width with a 200-pixel minimum.
            mLinkedTasksSplitView.SetSubview(
                mPendingChangesArea.LinkedTasksView,
                LINKED_TASKS_VIEW_INITIAL_PROPORTION,
                LINKED_TASKS_VIEW_MIN_WIDTH,
                -1);

            // The top border of one pixel sets this area off from the toolbar.
            mMainViewContainer = Borders.CreateBorder(
                mLinkedTasksSplitView, new Thickness(0, 1, 0, 0));

            // The shelves view is later added as this split view's subview, and the diff view
            // swaps the container's child.
            mDynamicViewSplitView = new PlasticSplitView(mMainViewContainer);

            DockPanel mainPanel = new DockPanel();

            // With no borrowed panel, the view builds and owns a help panel with the full action
            // set, including Clear filter.
            if (helpPanel == null)
            {
                mHelpPanel = HelpPanel.BuildForPlastic(
                    ViewType.PendingChangesView,
                    BuildHelpActions(PlasticGui.Plastic.API),
                    PlasticLocalization.GetString(PlasticLocalization.Name.PendingChangesViewTitle));

                DockPanel.SetDock(mHelpPanel, Dock.Bottom);
                mainPanel.Children.Add(mHelpPanel);
            }

            if (bIsSidePanel)
            {
                mDynamicViewHeader = DetailsViewHeader.CreateForSideView(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PendingChangesSideViewTitle),
                    CloseSubview,
                    null,
                    null,
                    false);

                DockPanel.SetDock(mDynamicViewHeader, Dock.Top);
                mainPanel.Children.Add(mDynamicViewHeader);
            }

            DockPanel.SetDock(mButtonsArea, Dock.Top);
            mainPanel.Children.Add(mButtonsArea);
            // Added last without a dock, so the dock panel's default last-child fill gives the
            // split view the remaining space.
            mainPanel.Children.Add(mDynamicViewSplitView);

            MainView = mainPanel;

            // Passes the status bar, the overlay, and the controls that operations disable while
            // they run. Refresh and the empty-selection warnings use this same object.
            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar,
                mOverlayProgressControl,
                new Control[]
                {
                    mRefreshButton,
                    mCheckinSplitButton,
                    mUndoSplitButton,
                    mShelveSplitButton,
                    mPendingChangesArea.CheckAllCheckbox,
                    mHelpButton,
                    mChangesRequestedInReviewButton,
                    LinkedTasksView.RefreshButton,
                    LinkedTasksView.AddTaskButton,
                    LinkedTasksView.TasksTable
                });
        }

        /// <summary>
        /// Builds three rows: comments at 73 pixels with a 53-pixel minimum, an auto-height
        /// splitter, and the changes area in the remaining row. A borrowed help panel is stored and
        /// gets the side-panel action set, which lacks Clear filter.
        /// </summary>
        Grid CreatePendingChangesView(HelpPanel helpPanel, Control pendingChangesArea)
        {
            Grid result = new Grid();

            mCommentsPanel = new CommentsPanel(mWkInfo.Id, this, "PendingChangesView");
            mCommentsPanel.Margin = new Thickness(5.5, 5.5, 5.5, 0.5);

            // Hooked here, when the box is created, so Dispose's UnsetObservableTextProperty
            // matches it.
            mEventExceptionsCatcher.SetObservableTextProperty(
                mCommentsPanel.TextBox, CommentsText_TextDidChange);

            if (helpPanel != null)
            {
                mHelpPanel = helpPanel;
                mHelpPanel.AddHelpActions(
                    ViewType.PendingChangesView,
                    BuildHelpActionsForDynamicView(PlasticGui.Plastic.API));
            }

            GridSplitter splitter = Splitters.CreateHorizontalSplitter();
            splitter.BorderThickness = new Thickness(0, 0, 0, 1);
            // Trims the splitter two pixels below its default height.
            splitter.Height = splitter.Height - 2;

            RowDefinition commentsRow = new RowDefinition();
            RowDefinition splitterRow = new RowDefinition();
            RowDefinition pendingChangesRow = new RowDefinition();

            commentsRow.Height = new GridLength(73, GridUnitType.Pixel);
            commentsRow.MinHeight = 53;
            splitterRow.Height = GridLength.Auto;

            result.RowDefinitions.Add(commentsRow);
            result.RowDefinitions.Add(splitterRow);
            result.RowDefinitions.Add(pendingChangesRow);

            Grid.SetRow(mCommentsPanel, 0);
            Grid.SetRow(splitter, 1);
            Grid.SetRow(pendingChangesArea, 2);

            result.Children.Add(mCommentsPanel);
            result.Children.Add(splitter);
            result.Children.Add(pendingChangesArea);

            return result;
        }

        /// <summary>
        /// LastChildFill is false so the right-aligned panel docks right instead of stretching over
        /// the middle. The side panel leaves out Shelve and the review button, but both are still
        /// created, so code that reads those fields does not meet null.
        /// </summary>
        Panel CreateButtonsArea(IFilterableTable filterableTable, bool bIsSidePanel)
        {
            DockPanel result = new DockPanel();
            result.LastChildFill = false;
            result.Margin = new Thickness(5);

            // The tooltip adds the refresh shortcut's display string after the label.
            mRefreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Refresh),
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton) +
                    " (" + GetPlasticShortcut.ForRefresh().ToDisplayString() + ")",
                18);
            mRefreshButton.Margin = new Thickness(0, 0, 5, 0);
            mEventExceptionsCatcher.SetClickEvent(mRefreshButton, RefreshButton_Click);

            mCheckinSplitButton = Buttons.CreateSplitButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinButton));
            mCheckinSplitButton.Margin = new Thickness(0, 0, 5, 0);
            mCheckinSplitButton.Flyout = CreateCheckinMenu();
            mEventExceptionsCatcher.SetClickEvent(mCheckinSplitButton, CheckinButton_Click);

            mShelveSplitButton = Buttons.CreateSplitButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveButton));
            mShelveSplitButton.Margin = new Thickness(0, 0, 5, 0);
            mShelveSplitButton.Flyout = CreateShelveMenu();
            mEventExceptionsCatcher.SetClickEvent(mShelveSplitButton, ShelveButton_Click);

            mUndoSplitButton = Buttons.CreateSplitButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoButton));
            mUndoSplitButton.Margin = new Thickness(0, 0, 5, 0);
            mUndoSplitButton.Flyout = CreateUndoMenu();
            mEventExceptionsCatcher.SetClickEvent(mUndoSplitButton, UndoButton_Click);

            // Gives the three split buttons one shared width so the toolbar lines up.
            UniformControlWidth.MakeUniformWidths(new SplitButton[]
            {
                mCheckinSplitButton, mShelveSplitButton, mUndoSplitButton
            });

            mChangesRequestedInReviewButton = Buttons.CreateDropDownButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangesRequestedInReviewButton),
                new ChangesRequestedInReviewMenu(this));
            mChangesRequestedInReviewButton.Margin = new Thickness(0, 0, 5, 0);
            // Hidden until UpdateReviewsChangeToApply finds requested changes.
            mChangesRequestedInReviewButton.IsVisible = false;

            Panel rightAlignedButtonsPanel = CreateRightAlignedButtonsPanel(
                filterableTable, bIsSidePanel);

            if (!bIsSidePanel)
            {
                DockPanel.SetDock(mRefreshButton, Dock.Left);
                DockPanel.SetDock(mCheckinSplitButton, Dock.Left);
                DockPanel.SetDock(mShelveSplitButton, Dock.Left);
                DockPanel.SetDock(mUndoSplitButton, Dock.Left);
                DockPanel.SetDock(mChangesRequestedInReviewButton, Dock.Left);
                DockPanel.SetDock(rightAlignedButtonsPanel, Dock.Right);

                result.Children.Add(mRefreshButton);
                result.Children.Add(mCheckinSplitButton);
                result.Children.Add(mShelveSplitButton);
                result.Children.Add(mUndoSplitButton);
                result.Children.Add(mChangesRequestedInReviewButton);
                result.Children.Add(rightAlignedButtonsPanel);

                return result;
            }

            DockPanel.SetDock(mRefreshButton, Dock.Left);
            DockPanel.SetDock(mCheckinSplitButton, Dock.Left);
            DockPanel.SetDock(mUndoSplitButton, Dock.Left);
            DockPanel.SetDock(rightAlignedButtonsPanel, Dock.Right);

            result.Children.Add(mRefreshButton);
            result.Children.Add(mCheckinSplitButton);
            result.Children.Add(mUndoSplitButton);
            result.Children.Add(rightAlignedButtonsPanel);

            return result;
        }

        /// <summary>
        /// Holds the linked-tasks toggle (hidden until an explicit issue tracker is found),
        /// Options, the filter box bound to the tree, and Help, in that order.
        /// </summary>
        Panel CreateRightAlignedButtonsPanel(IFilterableTable filterableTable, bool bIsSidePanel)
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;

            mShowLinkedTasksToggleButton = Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowLinkedTasksButton));
            mShowLinkedTasksToggleButton.Margin = new Thickness(0, 0, 5, 0);
            mShowLinkedTasksToggleButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(
                mShowLinkedTasksToggleButton, ShowLinkedTasksViewToggleButton_Click);

            mOptionsButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OptionsButton));
            ToolTip.SetTip(mOptionsButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.PendingChangesOptionsTooltip));
            mEventExceptionsCatcher.SetClickEvent(mOptionsButton, OptionsButton_Click);

            mFilterEntry = new FilterEntry(filterableTable, this);

            mHelpButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Help),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpButtonTooltip),
                18);
            mEventExceptionsCatcher.SetClickEvent(mHelpButton, HelpButton_Click);

            result.Children.Add(mShowLinkedTasksToggleButton);
            result.Children.Add(mOptionsButton);
            result.Children.Add(mFilterEntry);
            result.Children.Add(mHelpButton);

            return result;
        }

        /// <summary>
        /// The item's first label comes from the saved ShowShelvesView setting. That label then
        /// carries the shown/hidden state that IsShelvesViewShown and the first-layout check read.
        /// </summary>
        MenuFlyout CreateShelveMenu()
        {
            mToggleShelvesViewMenuItem = MenuBuilder.BuildMenuItem(
                PlasticGui.PlasticGuiConfig.Get().Configuration.ShowShelvesView ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.HideShelvesView) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.ShowShelvesView));
            mEventExceptionsCatcher.SetClickEvent(
                mToggleShelvesViewMenuItem, ToggleShelvesViewMenuItem_Click);
            mToggleShelvesViewMenuItem.InputGesture = GetPlasticShortcut.ForToggleShelvesView;

            return MenuBuilder.BuildMenuFlyout(new Control[] { mToggleShelvesViewMenuItem });
        }

        MenuFlyout CreateCheckinMenu()
        {
            mCheckinChangesToADifferentBranchMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinChangesToADifferentBranchMenuItem));
            mEventExceptionsCatcher.SetClickEvent(
                mCheckinChangesToADifferentBranchMenuItem, CheckinChangesToADifferentBranchMenuItem_Click);

            return MenuBuilder.BuildMenuFlyout(new Control[] { mCheckinChangesToADifferentBranchMenuItem });
        }

        MenuFlyout CreateUndoMenu()
        {
            mUndoUnchangedMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoUnchangedMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mUndoUnchangedMenuItem, UndoUnchangedMenuItem_Click);

            mUndoCheckoutsKeepingChangesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoCheckoutsKeepingChangesMenuItem));
            mEventExceptionsCatcher.SetClickEvent(
                mUndoCheckoutsKeepingChangesMenuItem, UndoCheckoutsKeepingChangesMenuItem_Click);

            return MenuBuilder.BuildMenuFlyout(new Control[]
            {
                mUndoUnchangedMenuItem, mUndoCheckoutsKeepingChangesMenuItem
            });
        }

        /// <summary>
        /// Placed in row 2, the same row the changes area uses in the grid.
        /// </summary>
        static Panel CreateEmptyStatePanel()
        {
            EmptyStatePanel result = new EmptyStatePanel(
                PlasticImages.GetImage(PlasticImages.Name.PendingChangesEmptyState));
            result.SetExplanationText(PlasticLocalization.GetString(
                PlasticLocalization.Name.PendingChangesEmptyStateExplanation));
            Grid.SetRow(result, 2);
            return result;
        }

        /// <summary>
        /// Maps help-panel actions to methods of this view. The main-view set adds Clear filter to
        /// the side-panel set below.
        /// </summary>
        Dictionary<HelpAction, Action> BuildHelpActions(IPlasticAPI api)
        {
            return new Dictionary<HelpAction, Action>()
            {
                { HelpAction.ChangeOptions, async () => await OpenOptionsDialog() },
                { HelpAction.ClearFilter, mFilterEntry.ClearFilter },
                { HelpAction.ConfigureLockRules, () => OpenConfigureLockRulesPage.Run(mWkInfo, api) },
                { HelpAction.AddUnityIgnoreRules, () => AddIgnoreRules.ForUnity(mWkInfo, this) },
                { HelpAction.AddVisualStudioIgnoreRules, () => AddIgnoreRules.ForVisualStudio(mWkInfo, this) },
                { HelpAction.LaunchMerge, () => LaunchInProgressMerge.Run(mWkInfo, PlasticGui.Plastic.API, mMergeViewLauncher) },
                { HelpAction.UndoChanges, UndoChanges }
            };
        }

        Dictionary<HelpAction, Action> BuildHelpActionsForDynamicView(IPlasticAPI api)
        {
            return new Dictionary<HelpAction, Action>()
            {
                { HelpAction.ChangeOptions, async () => await OpenOptionsDialog() },
                { HelpAction.ConfigureLockRules, () => OpenConfigureLockRulesPage.Run(mWkInfo, api) },
                { HelpAction.AddUnityIgnoreRules, () => AddIgnoreRules.ForUnity(mWkInfo, this) },
                { HelpAction.AddVisualStudioIgnoreRules, () => AddIgnoreRules.ForVisualStudio(mWkInfo, this) },
                { HelpAction.LaunchMerge, () => LaunchInProgressMerge.Run(mWkInfo, PlasticGui.Plastic.API, mMergeViewLauncher) },
                { HelpAction.UndoChanges, UndoChanges }
            };
        }

        /// <summary>
        /// mAutoTextComment is the automatic comment text from the last load or SetDefaultComment.
        /// mLastCheckinComments is the box text minus that automatic text, saved on Dispose.
        /// </summary>
        string mAutoTextComment;
        string mLastCheckinComments;
        /// <summary>
        /// Requested review changes from the last load. The review menu reads them through
        /// GetReviewChangesToApply.
        /// </summary>
        List<CodeReviewCommentInfo> mReviewsChangeToApply;

        Button mRefreshButton;
        SplitButton mCheckinSplitButton;
        MenuItem mCheckinChangesToADifferentBranchMenuItem;
        SplitButton mUndoSplitButton;
        MenuItem mUndoUnchangedMenuItem;
        MenuItem mUndoCheckoutsKeepingChangesMenuItem;
        SplitButton mShelveSplitButton;
        MenuItem mToggleShelvesViewMenuItem;
        Button mChangesRequestedInReviewButton;
        ToggleButton mShowLinkedTasksToggleButton;
        Button mOptionsButton;
        FilterEntry mFilterEntry;
        Button mHelpButton;
        Panel mButtonsArea;
        CommentsPanel mCommentsPanel;
        PlasticSplitView mLinkedTasksSplitView;
        Border mMainViewContainer;
        PlasticSplitView mDynamicViewSplitView;
        PendingChangesArea mPendingChangesArea;
        Grid mPendingChangesAreaGrid;
        HelpPanel mHelpPanel;
        /// <summary>
        /// Created in BuildComponents. Refresh casts it to ProgressControlsForViews to ask whether
        /// an operation is running.
        /// </summary>
        IProgressControls mProgressControls;
        /// <summary>
        /// Created on the first ShowShelvesView and kept for the life of this view. Null means the
        /// pane was never opened.
        /// </summary>
        ShelvesView mShelvesView;
        /// <summary>
        /// Created on the first shelve diff request and reused for later ones.
        /// </summary>
        DiffView mDiffView;
        DetailsViewHeader mDynamicViewHeader;
        Panel mEmptyStatePanel;
        OverlayProgressControl mOverlayProgressControl;

        /// <summary>
        /// True only while HandleUnsavedChanges shows its prompt. AutoRefresh checks it to avoid
        /// reloading under the dialog.
        /// </summary>
        bool mbHandlingUnsavedChanges = false;

        /// <summary>
        /// Registers event handlers so they can be removed one by one in Dispose.
        /// </summary>
        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
            new AppUiFramework.Exceptions.EventExceptionsCatcher();

        readonly PendingChangesOperations mPendingChangesOperations;
        readonly PendingChangesViewMenu mPendingChangesViewMenu;
        readonly PendingChangesViewCheckedStateManager mCheckedStateManager;
        readonly GuiHelp mGuiHelp;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly IUpdatePendingChanges mUpdatePendingChanges;
        readonly INewChangesInWk mNewChangesInWk;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly bool mbIsOverlappedView;
        readonly PlasticWindow mWindow;
        readonly WorkspaceInfo mWkInfo;
        readonly OverlappedView mOverlappedView;
        readonly PlasticAvalonia.Preferences.PreferencesWindow.IWindowHandler mPreferencesWindowHandler;

        /// <summary>
        /// Sizing for the side panes: initial tasks-pane share, tasks-pane minimum width, and the
        /// minimum first-column width applied when the diff view is shown.
        /// </summary>
        const double LINKED_TASKS_VIEW_INITIAL_PROPORTION = 0.4;
        const int LINKED_TASKS_VIEW_MIN_WIDTH = 200;
        const int DIFF_VIEW_MIN_WIDTH = 860;
        /// <summary>
        /// Window in seconds after a refresh exception during which AutoRefresh does nothing and
        /// logs a warning.
        /// </summary>
        const int MAX_SECONDS_TO_DISABLE_AUTO_REFRESH_BY_EXCEPTION = 60;

        static ILog mLog = LogManager.GetLogger("PendingChangesView");
    }
}
