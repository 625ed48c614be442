/*
 * Shows the changesets of a workspace's repository in an Avalonia table, together with a button
 * bar, a query panel, a details side panel and an embedded diff viewer. The two callable
 * constructors load either the default query or a given custom query. Both then chain to the
 * private constructor, which builds the controls and wires the helpers. FillChangesetsView loads
 * and filters the rows and calls back into this class through the interfaces it implements, while
 * ChangesetOperations runs every action on the selected changeset. Selection changes are debounced
 * before they update the details panel. Dispose persists panel sizes, unsubscribes every handler
 * and, for a side-panel instance, hands control back to the overlapped main view.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;

using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;
using PlasticGui.WorkspaceWindow.Diff;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Update;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets
{
    internal partial class ChangesetsView :
        OverlappedView,
        PlasticGui.IRefreshableView,
        PlasticGui.IFocusableView,
        FiltersPanel.IFilterableView,
        PlasticGui.WorkspaceWindow.QueryViews.Changesets.IChangesetMenuOperations,
        PlasticGui.WorkspaceWindow.QueryViews.IShowInBranchExplorerMenuOperations,
        PlasticGui.WorkspaceWindow.ExternalTools.IExternalToolsMenuOperations,
        MainMenu.IMainMenuActions,
        PlasticGui.WorkspaceWindow.QueryViews.IGetFilterText,
        PlasticGui.WorkspaceWindow.QueryViews.IGetQueryText,
        FillChangesetsView.IShowHiddenChangesetsButton,
        FillChangesetsView.IShowContentView,
        IDisposable
    {
        /// <summary>
        /// These accessors return controls that the private constructor stores; a control is not
        /// rebuilt when its accessor is read.
        /// </summary>
        internal Button RefreshButton { get { return mRefreshButton; } }
        internal FilterEntry FilterEntry { get { return mFilterEntry; } }

        internal TreeDataGrid Table { get { return mChangesetsTable.Table; } }
        internal ContextMenu Menu { get { return mChangesetsViewMenu.Menu; } }
        internal ToggleButton ShowHiddenChangesetsButton { get { return mShowHiddenChangesetsButton; } }

        internal QueryPanel QueryArea { get { return mQueryArea; } }
        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }

        /// <summary>
        /// Header can be null; OnKeyDown and Dispose treat a null header as the main, non-side
        /// instance of the view.
        /// </summary>
        internal DetailsViewHeader Header { get { return mDynamicViewHeader; } }

        internal FiltersPanel FiltersPanel { get { return mFiltersPanel; } }
        /// <summary>
        /// This returns null until ShowEmptyStatePanel first runs, because the empty-state panel is
        /// created lazily there.
        /// </summary>
        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal Border ContentArea { get { return mContentArea; } }
        internal DetailsView DetailsView { get { return mDetailsView; } }
        internal ToggleButton DetailsToggleButton { get { return mDetailsToggleButton; } }
        internal EmbeddedDiffViewer EmbeddedDiffViewer { get { return mEmbeddedDiffViewer; } }

        /// <summary>
        /// Main-view constructor: it passes a null side-view listener, an empty branch name and a
        /// null overlapped view to the private constructor, so the side-panel teardown in Dispose
        /// does not apply to it.
        /// </summary>
        internal ChangesetsView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            PlasticGui.IViewSwitcher switcher,
            PlasticGui.IMergeViewLauncher mergeViewLauncher,
            PlasticGui.Help.GuiHelpEvents guiHelpEvents,
            PlasticGui.WorkspaceWindow.PendingChangesUpdater pendingChangesUpdater,
            PlasticGui.WorkspaceWindow.IncomingChangesUpdater incomingChangesUpdater,
            PlasticGui.WorkspaceWindow.ShelvedChangesUpdater shelvedChangesUpdater,
            PlasticGui.WorkspaceWindow.IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            PlasticGui.WorkspaceWindow.MergeRequest.OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            NotifyStatusBar notifyStatusBar) :
            this(wkInfo, window, switcher, mergeViewLauncher,
                null, string.Empty, guiHelpEvents,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                workspaceModeNotificationUpdater, openedCodeReviewWindows,
                mergeRequestWindowLauncher, notifyStatusBar, null)
        {
            // The query history and query are loaded before Refresh because Refresh starts with
            // mQueryArea.UpdateQuery and fills the table from the query panel's current state.
            mQueryArea.ReloadQueryHistory();
            mQueryArea.LoadDefaultQuery();
            Refresh();
        }

        /// <summary>
        /// Constructor for a view opened on a given query, typically shown as a side panel over
        /// overlappedView for the named branch; the listener and overlapped view are used again
        /// when Dispose closes it.
        /// </summary>
        internal ChangesetsView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            PlasticGui.IViewSwitcher switcher,
            PlasticGui.IMergeViewLauncher mergeViewLauncher,
            string customQuery,
            ICloseSideViewListener closeSideViewListener,
            string branchName,
            PlasticGui.Help.GuiHelpEvents guiHelpEvents,
            PlasticGui.WorkspaceWindow.PendingChangesUpdater pendingChangesUpdater,
            PlasticGui.WorkspaceWindow.IncomingChangesUpdater incomingChangesUpdater,
            PlasticGui.WorkspaceWindow.ShelvedChangesUpdater shelvedChangesUpdater,
            PlasticGui.WorkspaceWindow.IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            PlasticGui.WorkspaceWindow.MergeRequest.OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView) :
            this(wkInfo, window, switcher, mergeViewLauncher,
                closeSideViewListener, branchName, guiHelpEvents,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                workspaceModeNotificationUpdater, openedCodeReviewWindows,
                mergeRequestWindowLauncher, notifyStatusBar, overlappedView)
        {
            // customQuery goes to the history reload and then becomes the loaded query, so the
            // first Refresh fills the table with it rather than with the default query.
            mQueryArea.ReloadQueryHistory(customQuery);
            mQueryArea.LoadQuery(customQuery);
            Refresh();
        }

        /// <summary>
        /// Shared setup: it stores the dependencies, resolves the repository once, builds the
        /// controls and then creates the debounce runner, the operations object and the menu. Event
        /// wiring comes last, after every control it touches exists.
        /// </summary>
        private ChangesetsView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            PlasticGui.IViewSwitcher switcher,
            PlasticGui.IMergeViewLauncher mergeViewLauncher,
            ICloseSideViewListener closeSideViewListener,
            string branchName,
            PlasticGui.Help.GuiHelpEvents guiHelpEvents,
            PlasticGui.WorkspaceWindow.PendingChangesUpdater pendingChangesUpdater,
            PlasticGui.WorkspaceWindow.IncomingChangesUpdater incomingChangesUpdater,
            PlasticGui.WorkspaceWindow.ShelvedChangesUpdater shelvedChangesUpdater,
            PlasticGui.WorkspaceWindow.IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            PlasticGui.WorkspaceWindow.MergeRequest.OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher ,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView)
        {
            mWkInfo = wkInfo;
            // The workspace's own repository is resolved once here. CanShowInBranchExplorer
            // compares the selected row's repository against it, and the filters and empty-state
            // panels receive it.
            mRepSpec = PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo);
            mWindow = window;
            mGuiHelpEvents = guiHelpEvents;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mNotifyStatusBar = notifyStatusBar;
            mMergeRequestWindowLauncher = mergeRequestWindowLauncher;
            mCloseSideViewListener = closeSideViewListener;
            mOverlappedView = overlappedView;

            mGuiHelp = PlasticGui.Help.GuiHelp.ForPlastic();

            // The view itself is passed for all four callback parameters, which lets
            // FillChangesetsView toggle the hidden-changesets button, swap the content panel and
            // read filter or query text through the interfaces this class implements.
            mFillChangesetsView = new FillChangesetsView(
                wkInfo, mGuiHelp, mGuiHelpEvents,
                this, this, this, this);

            // The "ChangesetsView" key must match the one that Dispose saves under, otherwise the
            // details panel's visibility and size would not survive a reopen.
            DetailsViewSettings.Data dvData = DetailsViewSettings.GetDetailsViewSettings(
                PlasticGui.PlasticGuiConfig.GetConfigFile(), "ChangesetsView");

            // The readonly control fields are assigned only through these out parameters, so no
            // code above this call can touch them.
            BuildComponents(wkInfo, mRepSpec, notifyStatusBar, window, branchName, dvData, mFillChangesetsView,
                out mEmbeddedDiffViewer,
                out mChangesetsTable,
                out mRefreshButton,
                out mFiltersPanel,
                out mShowHiddenChangesetsButton,
                out mShowHiddenChangesetsImage,
                out mAdvancedButton,
                out mDetailsToggleButton,
                out mFilterEntry,
                out mHelpButton,
                out mQueryArea,
                out mDetailsViewSplitView,
                out mContentArea,
                out mDetailsView,
                out mDynamicViewHeader,
                out mProgressControls,
                out mHelpPanel);

            ShowMainView();

            // Selection events reach DelayedSelectionChanged only through this runner, so a burst
            // of selection changes does not rebuild the details panel once per event; the two
            // numbers are its timing arguments.
            mDelayedActionRunner = new DelayedActionRunner(50, 150, DelayedSelectionChanged);

            // Every branch, label, switch, merge, move and delete command in this view hands the
            // selected repository and changeset to this object, which uses the progress controls,
            // reports and questioners given here.
            mChangesetOperations = new ChangesetOperations(
                wkInfo,
                window.WorkspacePanel.WorkspaceView,
                switcher, mergeViewLauncher,
                mProgressControls,
                new Update.UpdateReport(window),
                new Merge.ApplyShelveReport(window),
                new ContinueWithPendingChangesQuestionerBuilder(window, switcher),
                new ShelvePendingChangesQuestionerBuilder(window),
                new ApplyShelveWithConflictsQuestionerBuilder(mWindow),
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                openedCodeReviewWindows,
                new EnableSwitchAndShelveFeature(wkInfo, window.DialogHost));

            // The view serves as the menu's operation handler; wkInfo.IsTemporary is passed so the
            // menu can adjust itself for temporary workspaces.
            mChangesetsViewMenu = ChangesetsViewMenu.BuildForChangesetsView(
                this, this, this, wkInfo.IsTemporary);

            // This is subscribed after the controls exist because the handler reads
            // mDetailsToggleButton and mDetailsViewSplitView.
            mEventExceptionsCatcher.SetPropertyChangedEvent(this, ChangesetsView_PropertyChanged);
        }

        /// <summary>
        /// Routes main-menu commands to the same methods that the context menu uses; any action not
        /// listed falls through without effect, and CanPerformAction reports false for it.
        /// </summary>
        void MainMenu.IMainMenuActions.PerformAction(PlasticGui.MainMenuAction action)
        {
            switch (action)
            {
                case PlasticGui.MainMenuAction.MERGE_SOURCE_TO_DESTINATION:
                    MergeAction();
                    break;

                case PlasticGui.MainMenuAction.CREATE_BRANCH:
                    CreateBranchAction();
                    break;

                case PlasticGui.MainMenuAction.CREATE_LABEL:
                    CreateLabelAction();
                    break;

                case PlasticGui.MainMenuAction.SWITCH_TO:
                    SwitchToAction();
                    break;

                case PlasticGui.MainMenuAction.REFRESH_VIEW:
                    RefreshAction();
                    break;
            }
        }

        void MergeAction()
        {
            MergeChangeset();
        }

        void CreateBranchAction()
        {
            CreateBranch();
        }

        void CreateLabelAction()
        {
            LabelChangeset();
        }

        void SwitchToAction()
        {
            SwitchToChangeset();
        }

        void RefreshAction()
        {
            Refresh();
        }

        /// <summary>
        /// The four selection-based actions need exactly one selected row, so with two rows
        /// selected CREATE_LABEL is disabled. Every action is disabled while FillChangesetsView is
        /// updating, and an exception is logged and reported as false rather than thrown to the
        /// menu.
        /// </summary>
        bool MainMenu.IMainMenuActions.CanPerformAction(PlasticGui.MainMenuAction action)
        {
            try
            {
                if (mFillChangesetsView.IsUpdating)
                    return false;

                switch (action)
                {
                    case PlasticGui.MainMenuAction.MERGE_SOURCE_TO_DESTINATION:
                    case PlasticGui.MainMenuAction.CREATE_BRANCH:
                    case PlasticGui.MainMenuAction.CREATE_LABEL:
                    case PlasticGui.MainMenuAction.SWITCH_TO:
                        return GetSelectedChangesetsCount() == 1;

                    case PlasticGui.MainMenuAction.REFRESH_VIEW:
                        return true;

                    default:
                        return false;
                }
            }
            catch(Exception e)
            {
                ExceptionsHandler.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// The filter and query text are exposed here so that readers of these interfaces never
        /// need the controls themselves.
        /// </summary>
        string PlasticGui.WorkspaceWindow.QueryViews.IGetFilterText.Get()
        {
            return mFilterEntry.GetText();
        }

        void PlasticGui.WorkspaceWindow.QueryViews.IGetFilterText.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        string PlasticGui.WorkspaceWindow.QueryViews.IGetQueryText.Get()
        {
            return mQueryArea.QueryValue;
        }

        /// <summary>
        /// The toggle's nullable state is read as true only when it is exactly true, so an
        /// indeterminate (null) state counts as unchecked.
        /// </summary>
        bool FillChangesetsView.IShowHiddenChangesetsButton.IsChecked
        {
            get { return mShowHiddenChangesetsButton.IsChecked == true; }
            set { mShowHiddenChangesetsButton.IsChecked = value; }
        }

        /// <summary>
        /// Restores the embedded diff viewer as the content; ReplaceContent skips the assignment
        /// when it is already shown.
        /// </summary>
        void FillChangesetsView.IShowContentView.ShowContentPanel()
        {
            ReplaceContent(mEmbeddedDiffViewer);
        }

        /// <summary>
        /// The panel is built once on first use and reused afterwards, with only its text and
        /// reset-button visibility updated. The diff viewer's subview is hidden before the swap, so
        /// it is not left open behind the empty state.
        /// </summary>
        void FillChangesetsView.IShowContentView.ShowEmptyStatePanel(string explanationText, bool showResetFilterButton)
        {
            if (mEmptyStatePanel == null)
            {
                mEmptyStatePanel = new EmptyStatePanel(this.ResetFiltersClick, mRepSpec);
            }

            mEmptyStatePanel.SetExplanationText(explanationText);
            mEmptyStatePanel.SetResetFiltersButtonVisibility(showResetFilterButton);

            mEmbeddedDiffViewer.HideSubview();

            ReplaceContent(mEmptyStatePanel);
        }

        /// <summary>
        /// bRefreshView is not consulted: the filter is always re-applied to the loaded rows
        /// through UpdateView, without running the query again.
        /// </summary>
        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
            mFillChangesetsView.UpdateView(mChangesetsTable, null);
        }

        /// <summary>
        /// A date change re-runs the fill with both the old and the new filter and the current
        /// hidden-changesets state; the panel receives FillView's result unchanged.
        /// </summary>
        bool FiltersPanel.IFilterableView.ApplyDateFilter(
            DateFilter oldFilter, DateFilter newFilter)
        {
            return mFillChangesetsView.FillView(
                mChangesetsTable, mProgressControls, mHelpPanel, mFiltersPanel, mQueryArea,
                null, mShowHiddenChangesetsButton.IsChecked == true, null, oldFilter, newFilter);
        }

        /// <summary>
        /// Shared by the constructors, the refresh button, the main-menu refresh action and
        /// ResetFiltersClick. It first syncs the query from the panel, then re-initializes the
        /// filters and refills the table, and finally refreshes the details panel.
        /// </summary>
        public void Refresh()
        {
            mQueryArea.UpdateQuery();
            mFillChangesetsView.InitializeFiltersAndFillView(
                mChangesetsTable, mProgressControls, mHelpPanel, mFiltersPanel, mQueryArea, null,
                mShowHiddenChangesetsButton.IsChecked == true, null, null, null);

            mDetailsView.Refresh();
        }

        /// <summary>
        /// The focus task is started without being awaited, so this method returns before focus is
        /// applied.
        /// </summary>
        void PlasticGui.IFocusableView.Focus()
        {
            mChangesetsTable.Table.FocusAsync();
        }

        /// <summary>
        /// The selected row count is the basis for the one-row checks in CanPerformAction,
        /// OnChangesetsTableDoubleTapped, UpdateDetailsViewInfo and CanShowInBranchExplorer.
        /// </summary>
        public int GetSelectedChangesetsCount()
        {
            return mChangesetsTable.GetSelectedRowsCount();
        }

        /// <summary>
        /// Opens a diff of the single selected changeset; the workspace view fills several
        /// parameter roles at once alongside its three updaters.
        /// </summary>
        public void DiffChangeset()
        {
            DiffWindowParameters diffWindowParameters =
                DiffWindowParametersBuilder.Build(
                    mWkInfo,
                    GetSelectedRepository(),
                    mWindow.WorkspacePanel.WorkspaceView,
                    mWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                    mWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                    mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                    mWindow.WorkspacePanel.WorkspaceView,
                    GetSelectedChangeset());

            DiffWindow.Diff(
                diffWindowParameters, mWindow.WorkspacePanel.WorkspaceView, null);
        }

        /// <summary>
        /// This is async void, so every exception from the dialog or the diff is handled here
        /// rather than escaping. The selected changeset is captured before the dialog opens, and
        /// the method returns without a diff when either changeset is null.
        /// </summary>
        public async void DiffWithAnotherChangeset()
        {
            try
            {
                ChangesetInfo selectedCset = GetSelectedChangeset();
                ChangesetInfo targetedCset = await ChangesetExplorerDialog.AskForChangesetAsync(
                    mWindow, mWkInfo, GetSelectedRepository(), mGuiHelpEvents);

                if (selectedCset == null || targetedCset == null)
                    return;

                DiffWindowParameters diffParams = DiffWindowParametersBuilder.Build(
                    mWkInfo,
                    GetSelectedRepository(),
                    mWindow.WorkspacePanel.WorkspaceView,
                    mWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                    mWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                    mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                    mWindow.WorkspacePanel.WorkspaceView,
                    selectedCset,
                    targetedCset);

                DiffWindow.Diff(
                    diffParams, mWindow.WorkspacePanel.WorkspaceView, null);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Diffs the first two selected changesets, in selection order, against each other. The
        /// repository comes from GetSelectedRepository alone, and at least two rows must be
        /// selected for selectedCSets[1] to exist.
        /// </summary>
        public void DiffSelectedChangesets()
        {
            IList<ChangesetInfo> selectedCSets = QueryViewTableSelection.GetSelectedInfos<ChangesetInfo>(mChangesetsTable);

            DiffWindowParameters diffParams = DiffWindowParametersBuilder.Build(
                mWkInfo,
                GetSelectedRepository(),
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView,
                selectedCSets[0], selectedCSets[1]);

            DiffWindow.Diff(
                diffParams, mWindow.WorkspacePanel.WorkspaceView, null);
        }

        /// <summary>
        /// Opens the repository browser at the selected changeset's id, passing the
        /// "ChangesetsView" name and this view along.
        /// </summary>
        public void BrowseRepositoryOnChangeset()
        {
            DynamicViewHandler.ShowBrowseRepositoryView(
                mWkInfo,
                mWindow,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                GetSelectedRepository(),
                this,
                GetSelectedChangeset().ChangesetId,
                "ChangesetsView",
                mNotifyStatusBar);
        }

        public void CreateCodeReview()
        {
            mChangesetOperations.CreateCodeReview(
                GetSelectedRepository(),
                GetSelectedChangeset(),
                mMergeRequestWindowLauncher);
        }

        /// <summary>
        /// The dialog result goes straight to ChangesetOperations.CreateBranch; the last dialog
        /// argument is true only for a non-temporary workspace. Because the method is async void,
        /// failures are handled here.
        /// </summary>
        public async void CreateBranch()
        {
            try
            {
                var branchCreationData = await CreateBranchDialog.CreateBranchFromChangesetAsync(
                    Codice.Client.BaseCommands.Config.GlobalConfig.Instance,
                    GetSelectedRepository(),
                    GetSelectedChangeset(),
                    mWindow,
                    !mWkInfo.IsTemporary);

                mChangesetOperations.CreateBranch(branchCreationData, null, null);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// As with CreateBranch, the label data from the dialog is handed on unchanged, and any
        /// failure from the dialog or the operation is handled in this method.
        /// </summary>
        public async void LabelChangeset()
        {
            try
            {
                ChangesetLabelData changesetLabelData = await LabelChangesetDialog.LabelAsync(
                    GetSelectedRepository(), GetSelectedChangeset(), mWindow);

                mChangesetOperations.LabelChangeset(changesetLabelData);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// This and the merge, cherry-pick and subtractive methods below act on the single selected
        /// row and leave all checks and prompts to ChangesetOperations.
        /// </summary>
        public void SwitchToChangeset()
        {
            mChangesetOperations.SwitchToChangeset(
                GetSelectedRepository(), GetSelectedChangeset(), null, null);
        }

        public void MergeChangeset()
        {
            mChangesetOperations.MergeChangeset(
                GetSelectedRepository(), GetSelectedChangeset());
        }

        public void CherryPickChangeset()
        {
            mChangesetOperations.CherryPickChangeset(
                GetSelectedRepository(),
                GetSelectedChangeset());
        }

        public void SubtractiveChangeset()
        {
            mChangesetOperations.SubtractiveChangeset(
                GetSelectedRepository(),
                GetSelectedChangeset());
        }

        /// <summary>
        /// Works on the first two selected changesets and their repositories, which are paired by
        /// index. If the repositories differ, a MUST_BE_ON_SAME_REP exception carrying both specs
        /// is thrown to the caller; otherwise the first repository is used for the interval.
        /// </summary>
        public void SubtractiveChangesetInterval()
        {
            IList<ChangesetInfo> selectedChangesetInfos = QueryViewTableSelection.GetSelectedInfos<ChangesetInfo>(mChangesetsTable);
            IList<RepositorySpec> selectedRepSpecs = QueryViewTableSelection.GetSelectedRepositories(
                mChangesetsTable, mFillChangesetsView);

            if (!selectedRepSpecs[0].Equals(selectedRepSpecs[1]))
            {
                throw new Codice.Client.Common.CmClientException(
                    "MUST_BE_ON_SAME_REP",
                    Codice.Client.Common.SpecGenerator.GetSpecFromRepObjectInfo(selectedRepSpecs[0], selectedChangesetInfos[0], mWkInfo, Codice.Client.Common.CmConnection.Get().UnityOrgResolver),
                    Codice.Client.Common.SpecGenerator.GetSpecFromRepObjectInfo(selectedRepSpecs[1], selectedChangesetInfos[1], mWkInfo, Codice.Client.Common.CmConnection.Get().UnityOrgResolver));
            }

            mChangesetOperations.SubtractiveChangesetInterval(
                selectedRepSpecs[0], selectedChangesetInfos[0], selectedChangesetInfos[1]);
        }

        /// <summary>
        /// Same pairing and same-repository check as SubtractiveChangesetInterval, but for a
        /// cherry-pick of the interval.
        /// </summary>
        public void CherryPickChangesetInterval()
        {
            IList<ChangesetInfo> selectedChangesetInfos = QueryViewTableSelection.GetSelectedInfos<ChangesetInfo>(mChangesetsTable);
            IList<RepositorySpec> selectedRepSpecs = QueryViewTableSelection.GetSelectedRepositories(
                mChangesetsTable, mFillChangesetsView);

            if (!selectedRepSpecs[0].Equals(selectedRepSpecs[1]))
            {
                throw new Codice.Client.Common.CmClientException(
                    "MUST_BE_ON_SAME_REP",
                    Codice.Client.Common.SpecGenerator.GetSpecFromRepObjectInfo(selectedRepSpecs[0], selectedChangesetInfos[0], mWkInfo, Codice.Client.Common.CmConnection.Get().UnityOrgResolver),
                    Codice.Client.Common.SpecGenerator.GetSpecFromRepObjectInfo(selectedRepSpecs[1], selectedChangesetInfos[1], mWkInfo, Codice.Client.Common.CmConnection.Get().UnityOrgResolver));
            }

            mChangesetOperations.CherryPickChangesetInterval(
                selectedRepSpecs[0], selectedChangesetInfos[0], selectedChangesetInfos[1]);
        }

        /// <summary>
        /// Arguments are evaluated left to right, so the repository and changeset are read before
        /// the destination-branch dialog is awaited; the dialog then reads the repository a second
        /// time.
        /// </summary>
        public async void MergeToChangeset()
        {
            try
            {
                mChangesetOperations.MergeToChangeset(
                    GetSelectedRepository(),
                    GetSelectedChangeset(),
                    await MergeToDestinationBranch.GetAsync(
                        GetSelectedRepository(), mWindow, mGuiHelpEvents));
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// The repository and changeset are captured before the dialog, so the move uses the row
        /// that was selected when the command started; a false dialog result ends the method
        /// without a move.
        /// </summary>
        public async void MoveChangeset()
        {
            try
            {
                RepositorySpec repSpec = GetSelectedRepository();
                ChangesetInfo cset = GetSelectedChangeset();

                MoveChangesetsToBranchResult selectionResult =
                    await MoveChangesetsToBranchDialog.MoveChangesetsToBranchAsync(
                        mWindow,
                        mWkInfo,
                        repSpec,
                        cset,
                        mGuiHelpEvents);

                if (!selectionResult.Result)
                    return;

                mChangesetOperations.MoveChangeset(
                    repSpec, cset, selectionResult.TargetBranch, null, null);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        public void DeleteChangeset()
        {
            mChangesetOperations.DeleteChangeset(
                GetSelectedRepository(), GetSelectedChangeset(), null, null);
        }

        /// <summary>
        /// Combines the selection count, the selected row's repository and the view's own
        /// repository; the decision itself is made by ShowInBranchExplorerMenuUpdater.
        /// </summary>
        public bool CanShowInBranchExplorer()
        {
            return PlasticGui.WorkspaceWindow.QueryViews.ShowInBranchExplorerMenuUpdater.CanShowInBranchExplorer(
                GetSelectedChangesetsCount(),
                GetSelectedRepository(),
                mRepSpec);
        }

        /// <summary>
        /// Does nothing when no changeset is selected.
        /// </summary>
        public void ShowInBranchExplorer()
        {
            ChangesetInfo changeset = GetSelectedChangeset();
            if (changeset == null)
                return;

            mWindow.WorkspacePanel.WorkspaceView.ShowBranchExplorerView(
                changeset);
        }

        /// <summary>
        /// In the main view (no header) the method returns before base.OnKeyDown, so keys never
        /// reach the base handler there. In a side panel, Escape closes and disposes the view and
        /// marks the event handled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (mDynamicViewHeader == null)
                return;

            base.OnKeyDown(e);

            if (e.Key == Key.Escape)
            {
                CloseSubview();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The working changeset is updated first, then only the rows already on screen have their
        /// font weights re-applied, so the highlight moves without a refill.
        /// </summary>
        internal void SetWorkingObject(ChangesetInfo changesetInfo)
        {
            mFillChangesetsView.UpdateWorkingObject(changesetInfo);

            RedrawRealizedRows(mChangesetsTable.Table, mFillChangesetsView);
        }

        void PlasticGui.WorkspaceWindow.QueryViews.Changesets.IChangesetMenuOperations.RevertToChangeset()
        {
        }

        /// <summary>
        /// Selected changesets and repositories are paired by index. The loop stops at the first
        /// launch that returns false, so with three rows selected and the second launch failing,
        /// the third is never started.
        /// </summary>
        void PlasticGui.WorkspaceWindow.ExternalTools.IExternalToolsMenuOperations.LaunchExternalTool(
            PlasticGui.WorkspaceWindow.ExternalTools.ExternalTool tool)
        {
            IList<ChangesetInfo> selectedChangesets = QueryViewTableSelection.GetSelectedInfos<ChangesetInfo>(mChangesetsTable);
            IList<RepositorySpec> repSpecs = QueryViewTableSelection.GetSelectedRepositories(mChangesetsTable, mFillChangesetsView);

            for (int i = 0; i < selectedChangesets.Count; i++)
            {
                if (!PlasticGui.WorkspaceWindow.ExternalTools.LaunchExternalToolOperation.Run(
                        tool,
                        PlasticGui.WorkspaceWindow.ExternalTools.ExternalToolsObjectNameBuilder.GetObjectName(selectedChangesets[i]),
                        repSpecs[i].ToString(),
                        mWkInfo.ClientPath))
                {
                    return;
                }
            }
        }

        WorkspaceInfo PlasticGui.WorkspaceWindow.ExternalTools.IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        /// <summary>
        /// The tool is always targeted at the selected changesets, whatever the selection count.
        /// </summary>
        PlasticGui.WorkspaceWindow.ExternalTools.ExternalTool.ExternalToolTarget PlasticGui.WorkspaceWindow.ExternalTools.IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            return PlasticGui.WorkspaceWindow.ExternalTools.ExternalTool.ExternalToolTarget.SelectedChangesets;
        }

        /// <summary>
        /// Teardown runs in a fixed order: save the panel settings, unsubscribe the button
        /// handlers, run either the side-panel teardown or the help-panel disposal, unsubscribe the
        /// table and property handlers, then dispose the child controls.
        /// </summary>
        void IDisposable.Dispose()
        {
            DetailsViewSettings.SaveDetailsViewSettings(
                PlasticGui.PlasticGuiConfig.GetConfigFile(),
                "ChangesetsView",
                new DetailsViewSettings.Data(
                    mDetailsViewSplitView.IsSubViewVisible(),
                    mDetailsViewSplitView.GetSubviewSizePercent()));

            // The diff viewer height is written to the global configuration, separately from the
            // details settings, and the Save call below persists both changes.
            PlasticGui.PlasticGuiConfig.Get().Configuration.EmbeddedChangesetsViewDiffsHeightPercent = mEmbeddedDiffViewer.GetSubviewSizePercent();

            PlasticGui.PlasticGuiConfig.Get().Save();

            mEventExceptionsCatcher.UnsetClickEvent(mAdvancedButton, AdvancedButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mShowHiddenChangesetsButton, ShowHiddenChangesetsButton_Click);
            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(mShowHiddenChangesetsButton, ShowHiddenChangesetsButton_CheckedChanged);
            mEventExceptionsCatcher.UnsetClickEvent(mHelpButton, HelpButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDetailsToggleButton, DetailsToggleButton_Click);

            // A non-null header marks the side-panel instance, the only case in which the listener
            // and overlapped view were supplied. The main-view constructor passes nulls for them,
            // and this branch keeps them from being used.
            if (mDynamicViewHeader != null)
            {
                mDynamicViewHeader.Dispose();

                mCloseSideViewListener.OnSideViewClosed(this);
                mWindow.WorkspacePanel.WorkspaceView.UnregisterView(PlasticGui.ViewType.ChangesetsView, this, this, null);
                mOverlappedView.ShowMainView();
            }
            else
            {
                // Only the main-view instance disposes the help panel; the side-panel branch
                // leaves it alone.
                mHelpPanel.Dispose();
            }

            mEventExceptionsCatcher.RemoveHandler(
                mChangesetsTable.Table, Avalonia.Controls.Control.ContextRequestedEvent, ChangesetsTable_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mChangesetsTable.Table, ChangesetsTable_KeyDown);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mChangesetsTable.Table, ChangesetsTable_DoubleTapped);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mChangesetsTable.Table.RowSelection, Selection_SelectionChanged);

            mEventExceptionsCatcher.UnsetPropertyChangedEvent(this, ChangesetsView_PropertyChanged);

            mFilterEntry.Dispose();
            mChangesetsViewMenu.Dispose();
            mDetailsView.Dispose();
            mChangesetsTable.Dispose();
            // The empty-state panel exists only if an empty state was shown at some point, hence
            // the null-conditional call.
            mEmptyStatePanel?.Dispose();
            mFiltersPanel.Dispose();
            mEmbeddedDiffViewer.Dispose();
        }

        /// <summary>
        /// Returns the info of the selected row; ShowInBranchExplorer and DiffWithAnotherChangeset
        /// handle a null result.
        /// </summary>
        ChangesetInfo GetSelectedChangeset()
        {
            return QueryViewTableSelection.GetSelectedInfo<ChangesetInfo>(mChangesetsTable);
        }

        /// <summary>
        /// FillChangesetsView is passed so the selected row can be mapped to the repository it came
        /// from.
        /// </summary>
        RepositorySpec GetSelectedRepository()
        {
            return QueryViewTableSelection.GetSelectedRepository(mChangesetsTable, mFillChangesetsView);
        }

        /// <summary>
        /// Acts only on the first layout pass, when Bounds changes from null or an empty rect to a
        /// real size. An old value of a zero-size rect continues, while an old value of 800x600
        /// returns early. At that point a details panel that was saved as open, but is not yet
        /// visible, gets shown.
        /// </summary>
        void ChangesetsView_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != BoundsProperty)
                return;

            if (e.OldValue != null && !((Rect)e.OldValue).IsEmpty())
                return;

            if (mDetailsToggleButton.IsChecked.Value && !mDetailsViewSplitView.IsSubViewVisible())
                ShowDetailsView();
        }

        /// <summary>
        /// Each click toggles the query panel's visibility.
        /// </summary>
        void AdvancedButton_Click(object sender, EventArgs e)
        {
            mQueryArea.ChangeVisibility();
        }

        /// <summary>
        /// The refresh click is reported to the help system with a UTC timestamp before the view is
        /// refreshed.
        /// </summary>
        void RefreshButton_Click(object sender, EventArgs e)
        {
            mGuiHelp.NotifyPossibleFrustration(
                PlasticGui.ViewType.ChangesetsView, "refresh", DateTime.UtcNow);

            Refresh();
        }

        /// <summary>
        /// The toggle has already flipped when Click arrives, so the flag is the new state and the
        /// first boolean is true only when the button is now exactly false. If FillView returns
        /// false, the toggle is flipped back, which also fires CheckedChanged and restores the
        /// icon.
        /// </summary>
        void ShowHiddenChangesetsButton_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(GetSelectedRepository(), "toggle show hidden branch changesets");

            if (!mFillChangesetsView.FillView(
                mChangesetsTable,
                mProgressControls,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                null,
                !mShowHiddenChangesetsButton.IsChecked == true,
                mShowHiddenChangesetsButton.IsChecked,
                null,
                null))

            {
                mShowHiddenChangesetsButton.IsChecked = !mShowHiddenChangesetsButton.IsChecked;
            }
        }

        /// <summary>
        /// Keeps the icon and tooltip in step with the toggle, including when
        /// ShowHiddenChangesetsButton_Click reverts it in code; a null state gets the "show"
        /// variant.
        /// </summary>
        void ShowHiddenChangesetsButton_CheckedChanged(object sender, EventArgs e)
        {
            mShowHiddenChangesetsImage.Source = mShowHiddenChangesetsButton.IsChecked == true ?
                PlasticImages.GetImage(PlasticImages.Name.Preferences, ThemeBrushes.Name.Contrast) :
                PlasticImages.GetImage(PlasticImages.Name.PreferencesDisabled, ThemeBrushes.Name.Enabled);
            ToolTip.SetTip(
                mShowHiddenChangesetsButton,
                mShowHiddenChangesetsButton.IsChecked == true ?
                    PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.ClickToHideHiddenChangesets) :
                    PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.ClickToShowHiddenChangesets));
        }

        /// <summary>
        /// The help panel receives the unfiltered row count together with the current filter and
        /// query text.
        /// </summary>
        void HelpButton_Click(object sender, EventArgs args)
        {
            PlasticGui.Help.ShowHelp.ForQueryView(
                mWkInfo, mGuiHelp, PlasticGui.ViewType.ChangesetsView,
                mChangesetsTable.GetUnfilteredCount(), mFilterEntry.GetText(), mQueryArea.QueryValue,
                mHelpPanel, true);
        }

        /// <summary>
        /// The toggle already holds its new state, so checked shows the details panel and unchecked
        /// hides it.
        /// </summary>
        void DetailsToggleButton_Click(object sender, EventArgs args)
        {
            if (mDetailsToggleButton.IsChecked.Value)
            {
                ShowDetailsView();
                return;
            }

            HideDetailsView();
        }

        void ChangesetsTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mChangesetsTable.Table, OnChangesetsTableDoubleTapped, args);
        }

        void ChangesetsTable_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(mChangesetsTable.Table, mChangesetsViewMenu, (Control)sender, e);
        }

        /// <summary>
        /// The key is marked handled only when the context menu consumes it as a shortcut.
        /// </summary>
        void ChangesetsTable_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            keyEvent.Handled = mChangesetsViewMenu.ProcessKeyEvent(keyEvent);
        }

        void Selection_SelectionChanged(
            object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            mLog.Debug("ChangesetsView.Selection_SelectionChanged invoked");
            // Selection changes are debounced here instead of updating the details panel directly.
            mDelayedActionRunner.Run();
        }

        /// <summary>
        /// Called both by the debounce runner and directly by ShowDetailsView. The details panel is
        /// updated only while the toggle is checked, and errors are handled here instead of
        /// reaching the runner.
        /// </summary>
        void DelayedSelectionChanged()
        {
            try
            {
                if (mDetailsToggleButton.IsChecked.Value)
                    UpdateDetailsViewInfo();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// A double-tap opens a diff only when exactly one row is selected.
        /// </summary>
        void OnChangesetsTableDoubleTapped()
        {
            if (GetSelectedChangesetsCount() != 1)
                return;

            DiffChangeset();
        }

        /// <summary>
        /// After the subview is shown, it is filled at once instead of waiting for the next
        /// selection change.
        /// </summary>
        void ShowDetailsView()
        {
            mDetailsViewSplitView.ShowSubview();
            DelayedSelectionChanged();
        }

        /// <summary>
        /// The details panel needs exactly one selected row: with none or several it is cleared
        /// instead.
        /// </summary>
        void UpdateDetailsViewInfo()
        {
            const int NUM_SELECTED_ITEMS = 1;

            if (GetSelectedChangesetsCount() != NUM_SELECTED_ITEMS)
            {
                mDetailsView.Clear();
                return;
            }

            mDetailsView.UpdateSelectedObject(
                GetSelectedRepository(), GetSelectedChangeset());
        }

        /// <summary>
        /// Hides the embedded diff's subview too and clears the details panel, so stale content is
        /// gone when it reopens.
        /// </summary>
        void HideDetailsView()
        {
            mDetailsViewSplitView.HideSubview();
            mEmbeddedDiffViewer.HideSubview();
            mDetailsView.Clear();
        }

        /// <summary>
        /// The filters are reset first, then a query for changesets since one month ago is built
        /// with the current hidden flag. That query becomes both the beginning query and the loaded
        /// query before the stored query is reset and Refresh runs.
        /// </summary>
        void ResetFiltersClick()
        {
            mFillChangesetsView.ResetFilters(mWkInfo);

            var date = DateFilter.OneMonthAgo;

            string queryText = PlasticGui.WorkspaceWindow.QueryViews.QueryConstants.BuildChangesetsQuery(
                date, mShowHiddenChangesetsButton.IsChecked == true);

            mQueryArea.UpdateBeginningQuery(queryText);
            mQueryArea.LoadQuery(queryText);

            // Restore the filters to their default values. Otherwise, they will keep the value
            // they have now
            PlasticGui.WorkspaceWindow.QueryViews.ViewQueryStorer.Get(mWkInfo).Reset(
                PlasticGui.ViewType.ChangesetsView);

            Refresh();
        }

        /// <summary>
        /// Runs from the Escape key and from the side-panel header's close action. The help actions
        /// are removed before Dispose, which performs the side-panel teardown.
        /// </summary>
        void CloseSubview()
        {
            mHelpPanel.RemoveHelpActions(PlasticGui.ViewType.ChangesetsView);
            (this as IDisposable).Dispose();
        }

        /// <summary>
        /// When the rows presenter does not exist yet, no rows are realized and nothing is redrawn.
        /// The working object is cast to ChangesetInfo, so it must be a changeset or null.
        /// </summary>
        static void RedrawRealizedRows(
            TreeDataGrid tree, PlasticGui.WorkspaceWindow.QueryViews.IGetWorkingObject getWorkingObject)
        {
            if (tree.RowsPresenter == null)
                return;

            QueryViewTableDefinition.UpdateFontWeightsForRealizedElements(
                tree,
                0,
                (ChangesetInfo)getWorkingObject.Get()
            );
        }

        /// <summary>
        /// Assigning the same child again is skipped, so the control shown is never detached and
        /// reattached needlessly.
        /// </summary>
        void ReplaceContent(Control content)
        {
            if (mContentArea.Child == content)
                return;

            mContentArea.Child = content;
        }

        /// <summary>
        /// The DockPanel does not stretch its last child, so the right-aligned panel keeps its
        /// natural width. The refresh button and filters panel are grouped apart from it, and every
        /// click handler goes through mEventExceptionsCatcher so that Dispose can remove the same
        /// pairs.
        /// </summary>
        Control CreateButtonsArea(
            PlasticGui.IFilterableTable filterableTable,
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            bool isDetailsViewOpened,
            out Button refreshButton,
            out FiltersPanel filtersPanel,
            out ToggleButton showHiddenChangesetsButton,
            out Image showHiddenChangesetsImage,
            out Button advancedButton,
            out ToggleButton detailsToggleButton,
            out FilterEntry filterEntry,
            out Button helpButton)
        {
            DockPanel result = new DockPanel();
            result.LastChildFill = false;
            result.Margin = new Thickness(5);

            // The tooltip text appends the refresh shortcut's display string in parentheses after
            // the localized label.
            refreshButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Refresh),
                PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.RefreshButton)
                + " (" + PlasticAvalonia.Ui.GetPlasticShortcut.ForRefresh().ToDisplayString() + ")",
                18);
            refreshButton.Margin = new Thickness(0, 0, 10, 0);

            mEventExceptionsCatcher.SetClickEvent(refreshButton, RefreshButton_Click);

            filtersPanel = new FiltersPanel(
                wkInfo, repSpec, PlasticGui.WorkspaceWindow.Filters.FilterableViewType.Changesets, this);

            Panel rightAlignedButtonsPanel = CreateRightAlignedButtonsPanel(
                filterableTable,
                isDetailsViewOpened,
                out showHiddenChangesetsButton,
                out showHiddenChangesetsImage,
                out advancedButton,
                out detailsToggleButton,
                out filterEntry,
                out helpButton);

            result.AddChildren(
                null,
                new Control[] { refreshButton, filtersPanel },
                null,
                new Control[] { rightAlignedButtonsPanel });

            return result;
        }

        /// <summary>
        /// Controls appear left to right in the order they are added below. The hidden-changesets
        /// toggle has two handlers: Click refills the table and IsCheckedChanged updates its icon.
        /// </summary>
        Panel CreateRightAlignedButtonsPanel(
            PlasticGui.IFilterableTable filterableTable,
            bool isDetailsViewOpened,
            out ToggleButton showHiddenChangesetsButton,
            out Image showHiddenChangesetsImage,
            out Button advancedButton,
            out ToggleButton detailsToggleButton,
            out FilterEntry filterEntry,
            out Button helpButton)
        {
            StackPanel result = new StackPanel();
            result.Orientation = Avalonia.Layout.Orientation.Horizontal;

            showHiddenChangesetsButton = new ToggleButton();
            showHiddenChangesetsImage = ControlBuilder.Buttons.CreateButtonImage(
                PlasticImages.GetImage(PlasticImages.Name.PreferencesDisabled), 18);
            showHiddenChangesetsButton.Content = showHiddenChangesetsImage;
            ToolTip.SetTip(
                showHiddenChangesetsButton, PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.ClickToShowHiddenChangesets));

            mEventExceptionsCatcher.SetClickEvent(
                showHiddenChangesetsButton, ShowHiddenChangesetsButton_Click);
            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                showHiddenChangesetsButton, ShowHiddenChangesetsButton_CheckedChanged);

            showHiddenChangesetsButton.Margin = ControlBuilder.Margin.DefaultRight;

            advancedButton = ControlBuilder.Buttons.CreateButton(
                PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.Advanced));
            mEventExceptionsCatcher.SetClickEvent(advancedButton, AdvancedButton_Click);
            advancedButton.Margin = ControlBuilder.Margin.DefaultRight;

            detailsToggleButton = ControlBuilder.Buttons.CreateToggleButton(
                PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.Details));

            // The initial checked state comes from the saved settings; the panel itself is opened
            // later by ChangesetsView_PropertyChanged once the view has a size.
            detailsToggleButton.IsChecked = isDetailsViewOpened;
            mEventExceptionsCatcher.SetClickEvent(detailsToggleButton, DetailsToggleButton_Click);

            filterEntry = new FilterEntry(filterableTable, this);
            filterEntry.Watermark = PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.SearchPlaceholder);

            helpButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Help),
                PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.Help),
                18);

            mEventExceptionsCatcher.SetClickEvent(helpButton, HelpButton_Click);

            result.Children.Add(showHiddenChangesetsButton);
            result.Children.Add(advancedButton);
            result.Children.Add(detailsToggleButton);
            result.Children.Add(filterEntry);
            result.Children.Add(helpButton);

            return result;
        }

        /// <summary>
        /// The grid has four auto rows and a final star row, so the content area takes all
        /// remaining height. Row 0 holds the header only in a side panel and otherwise stays empty,
        /// at zero height. The header title includes branchName, and its close action is
        /// CloseSubview.
        /// </summary>
        Panel CreateChangesetsView(bool bIsSidePanel, string branchName, Control buttonsArea, QueryPanel queryArea, Control contentArea, out DetailsViewHeader dynamicViewHeader)
        {
            Grid result = new Grid();

            result.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            result.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            result.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            result.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            result.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));

            Panel horizontalSeparator = ControlBuilder.Separators.CreateHorizontalSeparator();

            Grid.SetRow(buttonsArea, 1);
            Grid.SetRow(queryArea, 2);
            Grid.SetRow(horizontalSeparator, 3);
            Grid.SetRow(contentArea, 4);

            dynamicViewHeader = null;

            if (bIsSidePanel)
            {
                dynamicViewHeader = DetailsViewHeader.CreateForSideView(
                    PlasticGui.PlasticLocalization.GetString(
                        PlasticGui.PlasticLocalization.Name.BranchChangesetsTitle, branchName),
                        CloseSubview, null, null, false);
                Grid.SetRow(dynamicViewHeader, 0);
                result.Children.Add(dynamicViewHeader);
            }

            result.Children.Add(buttonsArea);
            result.Children.Add(queryArea);
            result.Children.Add(horizontalSeparator);
            result.Children.Add(contentArea);

            return result;
        }

        /// <summary>
        /// The ExpandQuery help action makes the query panel visible.
        /// </summary>
        Dictionary<PlasticGui.Help.Actions.HelpAction, Action> BuildHelpActions()
        {
            return new Dictionary<PlasticGui.Help.Actions.HelpAction, Action>()
            {
                {
                    PlasticGui.Help.Actions.HelpAction.ExpandQuery,
                    () => mQueryArea.IsVisible = true
                }
            };
        }

        /// <summary>
        /// This field is not readonly because ShowEmptyStatePanel creates the panel lazily.
        /// </summary>
        EmptyStatePanel mEmptyStatePanel;

        readonly PlasticGui.IProgressControls mProgressControls;
        readonly EmbeddedDiffViewer mEmbeddedDiffViewer;
        readonly PlasticTable<object> mChangesetsTable;
        readonly Button mRefreshButton;
        readonly FiltersPanel mFiltersPanel;
        readonly Button mAdvancedButton;
        readonly Image mShowHiddenChangesetsImage;
        readonly ToggleButton mShowHiddenChangesetsButton;
        readonly ToggleButton mDetailsToggleButton;
        readonly FilterEntry mFilterEntry;
        readonly Button mHelpButton;
        readonly QueryPanel mQueryArea;
        readonly PlasticSplitView mDetailsViewSplitView;
        readonly Border mContentArea;
        readonly DetailsView mDetailsView;
        /// <summary>
        /// Null for the main-view instance; OnKeyDown and Dispose branch on this.
        /// </summary>
        readonly DetailsViewHeader mDynamicViewHeader;
        readonly AppUiFramework.Help.HelpPanel mHelpPanel;
        readonly PlasticGui.Help.GuiHelp mGuiHelp;
        /// <summary>
        /// Fills and filters the table, tracks the working changeset and maps rows to their
        /// repositories.
        /// </summary>
        readonly FillChangesetsView mFillChangesetsView;
        readonly DelayedActionRunner mDelayedActionRunner;
        readonly ChangesetOperations mChangesetOperations;
        readonly ChangesetsViewMenu mChangesetsViewMenu;
        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly PlasticWindow mWindow;
        readonly PlasticGui.Help.GuiHelpEvents mGuiHelpEvents;
        readonly PlasticGui.WorkspaceWindow.PendingChangesUpdater mPendingChangesUpdater;
        readonly PlasticGui.WorkspaceWindow.IncomingChangesUpdater mIncomingChangesUpdater;
        readonly PlasticGui.WorkspaceWindow.ShelvedChangesUpdater mShelvedChangesUpdater;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly MergeRequestWindowLauncher mMergeRequestWindowLauncher;
        readonly ICloseSideViewListener mCloseSideViewListener;
        readonly OverlappedView mOverlappedView;

        /// <summary>
        /// Every handler subscription in this class goes through this catcher, and Dispose
        /// unregisters each one through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int DIFF_VIEWER_MIN_HEIGHT = 400;

        /// <summary>
        /// Used to log selection-change events at debug level.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("ChangesetsView");
    }
}
