/*
 * Shows the labels returned by a query in a filterable table, with a query editor, a filters bar,
 * a help panel and an optional details panel beside the table. The constructor builds the controls
 * first, then the label operations and the context menu, loads the stored default query and runs a
 * first Refresh. Filling is handed to FillLabelsView, which calls back through
 * FillLabelsView.IShowContentView to swap the table for an empty-state panel. Commands from the
 * context menu, the main menu and the keyboard read the current selection through
 * QueryViewTableSelection and pass it to LabelOperations or to a dialog. Selection changes reach
 * the details panel through a delayed runner, and Dispose saves the details panel layout and
 * unhooks every event handler set up during construction.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;

using Codice.Client.Common.Threading;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Security;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.Update;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels.Dialogs;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Labels;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.Update;
using PlasticGui.WorkspaceWindow.Update.SwitchController;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.SwitchAndShelve;


namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels
{
    /// <summary>
    /// View class that owns every control of the labels screen and implements the menu, filter,
    /// query and content callbacks that its helper objects call back into.
    /// </summary>
    internal class LabelsView : OverlappedView,
        IRefreshableView,
        IFocusableView,
        FiltersPanel.IFilterableView,
        IQueryRefreshableView,
        ILabelMenuOperations,
        IShowInBranchExplorerMenuOperations,
        IExternalToolsMenuOperations,
        MainMenu.IMainMenuActions,
        IGetFilterText,
        IGetQueryText,
        FillLabelsView.IShowContentView,
        IDisposable
    {
        /// <summary>
        /// Exposes the view's controls, mainly so that code outside the class can reach them; each
        /// getter returns a field set in BuildComponents or its helpers, and EmptyStatePanel stays
        /// null until the first empty state is shown.
        /// </summary>
        internal Avalonia.Controls.Button RefreshButton { get { return mRefreshButton; } }
        internal FilterEntry FilterEntry { get { return mFilterEntry; } }
        internal TreeDataGrid Table { get { return mLabelsTable.Table; } }
        internal ContextMenu Menu { get { return mLabelsViewMenu.Menu; } }
        internal Button AdvancedButton { get { return mAdvancedButton; } }
        internal QueryPanel QueryArea { get { return mQueryArea; } }
        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }
        internal Border ContentArea { get { return mContentArea; } }
        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal DetailsView DetailsView { get { return mDetailsView; } }
        internal ToggleButton DetailsToggleButton { get { return mDetailsToggleButton; } }
        internal FiltersPanel FiltersPanel { get { return mFiltersPanel; } }

        /// <summary>
        /// The assignment order matters: the updaters, window and status bar must be stored before
        /// BuildComponents, which hands them to DetailsView.BuildForLabelsView, and BuildComponents
        /// must run before LabelOperations is built, because it creates the mProgressControls that
        /// LabelOperations receives.
        /// </summary>
        internal LabelsView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            GuiHelpEvents guiHelpEvents,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            NotifyStatusBar notifyStatusBar)
        {
            mWkInfo = wkInfo;
            // Repository of the workspace itself, kept so CanShowInBranchExplorer can compare it
            // with the repository of the selected label.
            mRepSpec = PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo);
            mWindow = window;
            mGuiHelpEvents = guiHelpEvents;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mNotifyStatusBar = notifyStatusBar;

            mGuiHelp = GuiHelp.ForPlastic();
            // The fill helper receives this view several times as its callback targets, so it can
            // read the filter and query text and ask the view to show the table or the empty
            // state.
            mFillLabelsView = new FillLabelsView(
                mWkInfo, mGuiHelp, mGuiHelpEvents,
                this, this, this);

            // Details panel settings are read under the "LabelsView" key, the same key Dispose
            // writes them back under, so the panel's open state and width carry over between
            // sessions.
            DetailsViewSettings.Data detailsViewSettings = 
                DetailsViewSettings.GetDetailsViewSettings(
                    PlasticGui.PlasticGuiConfig.GetConfigFile(),
                    "LabelsView");

            BuildComponents(detailsViewSettings, mFillLabelsView);

            // Can only run after BuildComponents, because that method is what assigns MainView.
            ShowMainView();

            // Selection changes are routed through this runner, so the details panel is updated
            // from DelayedSelectionChanged later rather than inside the selection event itself.
            mDelayedActionRunner = new DelayedActionRunner(
                50, 150, DelayedSelectionChanged);

            mLabelOperations = new LabelOperations(
                mWkInfo,
                window.WorkspacePanel.WorkspaceView,
                mergeViewLauncher,
                this,
                ViewType.LabelsView,
                mProgressControls,
                new UpdateReport(window),
                new ApplyShelveReport(window),
                new ContinueWithPendingChangesQuestionerBuilder(window, switcher),
                new ShelvePendingChangesQuestionerBuilder(window),
                new ApplyShelveWithConflictsQuestionerBuilder(window),
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                new EnableSwitchAndShelveFeature(
                    mWkInfo, window.DialogHost));

            // The context menu gets the temporary-workspace flag so it can adapt its entries to
            // that kind of workspace.
            mLabelsViewMenu = LabelsViewMenu.BuildForContextMenu(
                this,
                this,
                this,
                mWkInfo.IsTemporary);

            // Bounds changes are watched so that a details panel saved as open can be shown once
            // the view first gets a real size.
            mEventExceptionsCatcher.SetPropertyChangedEvent(
                this, LabelsView_PropertyChanged);

            // The query history and the stored default query are loaded before the first Refresh,
            // so the first fill runs the saved query instead of an empty one.
            mQueryArea.ReloadQueryHistory();
            mQueryArea.LoadDefaultQuery(); 

            Refresh();
        }

        /// <summary>
        /// Dispatches the main menu commands this view supports; any other action is ignored, and
        /// CanPerformAction decides which ones are enabled.
        /// </summary>
        void MainMenu.IMainMenuActions.PerformAction(MainMenuAction action)
        {
            switch (action)
            {
                case MainMenuAction.Merge:
                    MergeAction();
                    break;
                case MainMenuAction.CreateBranch:
                    CreateBranchAction();
                    break;
                case MainMenuAction.CreateLabel:
                    CreateLabelAction();
                    break;
                case MainMenuAction.Switch:
                    SwitchToAction();
                    break;
                case MainMenuAction.Refresh:
                    RefreshAction();
                    break;
            }
        }

        void MergeAction()
        {
            MergeLabel();
        }

        void CreateBranchAction()
        {
            CreateBranchFromLabel();
        }

        void CreateLabelAction()
        {
            CreateLabel();
        }

        void SwitchToAction()
        {
            SwitchToLabel();
        }

        void RefreshAction()
        {
            Refresh();
        }

        /// <summary>
        /// Every action is disabled while the view is being filled; merge, create branch and switch
        /// need exactly one selected label. Any exception is logged and the action reported as
        /// disabled, so a menu status check never propagates an error.
        /// </summary>
        bool MainMenu.IMainMenuActions.CanPerformAction(MainMenuAction action)
        {
            try
            {
                if (mFillLabelsView.IsUpdating)
                    return false;

                switch (action)
                {
                    case MainMenuAction.Merge:
                    case MainMenuAction.CreateBranch:
                    case MainMenuAction.Switch:
                        return GetSelectedLabelsCount() == 1;
                    case MainMenuAction.CreateLabel:
                    case MainMenuAction.Refresh:
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
                return false;
            }
        }

        string IGetFilterText.Get()
        {
            return mFilterEntry.GetText();
        }

        void IGetFilterText.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        string IGetQueryText.Get()
        {
            return mQueryArea.QueryValue;
        }

        void FillLabelsView.IShowContentView.ShowContentPanel()
        {
            ReplaceContent(mLabelsTable.Table);
        }

        /// <summary>
        /// The empty-state panel is created lazily on first use and then reused; its reset button
        /// calls ResetFiltersClick, and later calls only update its text and the visibility of that
        /// button.
        /// </summary>
        void FillLabelsView.IShowContentView.ShowEmptyStatePanel(string explanationText, bool showResetFilterButton)
        {
            if (mEmptyStatePanel == null)
            {
                mEmptyStatePanel = new EmptyStatePanel(
                    ResetFiltersClick,
                    PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo));
            }

            mEmptyStatePanel.SetExplanationText(explanationText);
            mEmptyStatePanel.SetResetFiltersButtonVisibility(showResetFilterButton);
            ReplaceContent(mEmptyStatePanel);
        }

        /// <summary>
        /// UpdateQuery runs first so the fill uses whatever text is now in the query panel; null
        /// means no row is selected again after the fill.
        /// </summary>
        public void Refresh()
        {
            mQueryArea.UpdateQuery();

            mFillLabelsView.InitializeFiltersAndFillView(
                mLabelsTable, mProgressControls, mHelpPanel, mFiltersPanel,
                mQueryArea, null);

            mDetailsView.Refresh();
        }

        void IFocusableView.Focus()
        {
            mLabelsTable.Table.FocusAsync();
        }

        /// <summary>
        /// Same as Refresh, but asks the fill to select the given object afterwards; it does not
        /// call mDetailsView.Refresh.
        /// </summary>
        public void RefreshAndSelect(RepObjectInfo objectToSelect)
        {
            mQueryArea.UpdateQuery();

            mFillLabelsView.InitializeFiltersAndFillView(
                mLabelsTable, mProgressControls, mHelpPanel, mFiltersPanel,
                mQueryArea, new List<object>() { objectToSelect });
        }

        /// <summary>
        /// Re-applies the table filters through UpdateView on the rows already loaded, without
        /// running the query again.
        /// </summary>
        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
            mFillLabelsView.UpdateView(mLabelsTable, null);
        }

        /// <summary>
        /// When the current query differs from the one the old date filter would have produced, the
        /// user has edited it, so they are asked before it is replaced; if they decline, false is
        /// returned and nothing changes. Otherwise the new date query is loaded, stored as the
        /// view's default and run.
        /// </summary>
        bool FiltersPanel.IFilterableView.ApplyDateFilter(
            DateFilter oldFilter, DateFilter newFilter)
        {
            if (mQueryArea.QueryValue != 
                QueryConstants.BuildQueryFromDateFilter("find label", oldFilter) &&
                !FilterWarningDialog.UserWantsToResetQueryAfterChangingDateFilter())
            {
                return false;
            }

            string newQuery = QueryConstants.BuildQueryFromDateFilter(
                "find label", newFilter);

            mQueryArea.LoadQuery(newQuery);

            ViewQueryStorer.Get(mWkInfo).SetDefaultQuery(ViewType.LabelsView, newQuery);

            Refresh();
            return true;
        }

        public int GetSelectedLabelsCount()
        {
            return mLabelsTable.GetSelectedRowsCount();
        }

        /// <summary>
        /// Exceptions in this async void method could not reach a caller, so every failure, whether
        /// from the dialog or from the operation, goes to ExceptionsHandler.
        /// </summary>
        public async void CreateLabel()
        {
            try
            {
                LabelCreationData labelCreationData = 
                    await CreateLabelDialog.CreateLabelAsync(
                        mWkInfo, mWindow, mGuiHelpEvents);

                // The two null arguments are passed straight through to
                // LabelOperations.CreateLabel unchanged.
                mLabelOperations.CreateLabel(labelCreationData, null, null);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Like the other single-label commands, this takes the repository and the
        /// MarkerExtendedInfo of the selected row; the menu is expected to enable it only for a
        /// suitable selection.
        /// </summary>
        public void ApplyLabelToWorkspace()
        {
            mLabelOperations.ApplyLabelToWorkspace(
                QueryViewTableSelection.GetSelectedRepository(mLabelsTable, mFillLabelsView),
                QueryViewTableSelection.GetSelectedInfo<MarkerExtendedInfo>(mLabelsTable));
        }

        public void SwitchToLabel()
        {
            mLabelOperations.SwitchToLabel(
                QueryViewTableSelection.GetSelectedRepository(mLabelsTable, mFillLabelsView),
                QueryViewTableSelection.GetSelectedInfo<MarkerExtendedInfo>(mLabelsTable),
                null, null);
        }

        /// <summary>
        /// Opens a repository browser at the changeset the selected label points to; double-tap
        /// reaches this only when exactly one label is selected.
        /// </summary>
        public void BrowseRepositoryOnLabel()
        {
            var selectedLabel = 
                QueryViewTableSelection.GetSelectedInfo<MarkerExtendedInfo>(mLabelsTable);

            DynamicViewHandler.ShowBrowseRepositoryView(
                mWkInfo, mWindow, 
                mPendingChangesUpdater, mIncomingChangesUpdater, mShelvedChangesUpdater,
                QueryViewTableSelection.GetSelectedRepository(mLabelsTable, mFillLabelsView),
                this,
                selectedLabel.Changeset,
                "LabelsView",
                mNotifyStatusBar);
        }

        /// <summary>
        /// Asks the user for a second label and diffs the selected label against it; a null answer
        /// means the dialog was cancelled and nothing is opened.
        /// </summary>
        public async void DiffWithAnotherLabel()
        {
            try
            {
                MarkerInfo selectedLabel = 
                    QueryViewTableSelection.GetSelectedInfo<MarkerInfo>(mLabelsTable);

                MarkerInfo targetedLabel = await LabelExplorerDialog.AskForLabelAsync(
                    mWindow, mWkInfo, GetSelectedRepository(), mGuiHelpEvents);

                if (targetedLabel == null)
                    return;

                DiffWindowParameters diffParams =
                    DiffWindowParametersBuilder.Build(
                        mWkInfo, GetSelectedRepository(),
                        mWindow.WorkspacePanel.WorkspaceView,
                        mWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                        mWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                        mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                        mWindow.WorkspacePanel.WorkspaceView,
                        selectedLabel,
                        targetedLabel);

                DiffWindow.Diff(diffParams, mWindow.WorkspacePanel.WorkspaceView, null);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Expects at least two selected labels: the first two in selection order become the two
        /// sides of the diff, and any further selected labels are ignored.
        /// </summary>
        public void DiffSelectedLabels()
        {
            IList<MarkerInfo> selectedLabels =
                 QueryViewTableSelection.GetSelectedInfos<MarkerInfo>(mLabelsTable);

            DiffWindowParameters diffParams =
                DiffWindowParametersBuilder.Build(
                    mWkInfo, GetSelectedRepository(),
                    mWindow.WorkspacePanel.WorkspaceView,
                    mWindow.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                    mWindow.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                    mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                    mWindow.WorkspacePanel.WorkspaceView,
                    selectedLabels[0],
                    selectedLabels[1]);

            DiffWindow.Diff(diffParams, mWindow.WorkspacePanel.WorkspaceView, null);
        }

        public void MergeLabel()
        {
            mLabelOperations.MergeLabel(
                QueryViewTableSelection.GetSelectedRepository(mLabelsTable, mFillLabelsView),
                QueryViewTableSelection.GetSelectedInfo<MarkerExtendedInfo>(mLabelsTable));
        }

        /// <summary>
        /// The arguments are evaluated left to right, so the repository and the selected label are
        /// captured before the destination branch dialog is awaited; the merge starts only after
        /// that dialog returns.
        /// </summary>
        public async void MergeToLabel()
        {
            try
            {
                var repSpec = QueryViewTableSelection.GetSelectedRepository(
                    mLabelsTable, mFillLabelsView);

                mLabelOperations.MergeToLabel(
                    repSpec,
                    QueryViewTableSelection.GetSelectedInfo<MarkerExtendedInfo>(mLabelsTable),
                    await MergeToDestinationBranch.GetAsync(
                        repSpec, mWindow, mGuiHelpEvents));
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The last argument is true only for non-temporary workspaces and is passed to the branch
        /// creation dialog.
        /// </summary>
        public async void CreateBranchFromLabel()
        {
            try
            {
                BranchCreationData branchCreationData =
                    await CreateBranchDialog.CreateBranchFromLabelAsync(
                        GlobalConfig.Instance,
                        QueryViewTableSelection.GetSelectedRepository(mLabelsTable, mFillLabelsView),
                        QueryViewTableSelection.GetSelectedInfo<MarkerExtendedInfo>(mLabelsTable),
                        mWindow,
                        !mWkInfo.IsTemporary);

                mLabelOperations.CreateBranchFromLabel(branchCreationData, null, null);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public async void RenameLabel()
        {
            try
            {
                LabelRenameData labelRenameData =
                    await RenameLabelDialog.RenameLabelAsync(
                        QueryViewTableSelection.GetSelectedRepository(mLabelsTable, mFillLabelsView),
                        QueryViewTableSelection.GetSelectedInfo<MarkerExtendedInfo>(mLabelsTable),
                        mWindow);

                mLabelOperations.RenameLabel(labelRenameData);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Unlike the single-label commands, deletion takes every selected label together with the
        /// repository of each one.
        /// </summary>
        public void DeleteLabel()
        {
            mLabelOperations.DeleteLabel(
                QueryViewTableSelection.GetSelectedRepositories(mLabelsTable, mFillLabelsView),
                QueryViewTableSelection.GetSelectedInfos<MarkerExtendedInfo>(mLabelsTable));
        }

        /// <summary>
        /// The server passed to the permissions dialog is taken from the selected label's
        /// repository, not from the workspace.
        /// </summary>
        public void ViewPermissions()
        {
            RepositorySpec selectedRepSpec = 
                QueryViewTableSelection.GetSelectedRepository(mLabelsTable, mFillLabelsView);

            PermissionsDialog.ShowPermissions(
                selectedRepSpec,
                QueryViewTableSelection.GetSelectedInfo<MarkerExtendedInfo>(mLabelsTable),
                selectedRepSpec.Server,
                mGuiHelpEvents, mWindow,
                new PlasticGuiMessage(mWindow));
        }

        /// <summary>
        /// The rule itself lives in ShowInBranchExplorerMenuUpdater; it receives the selection
        /// count together with the repositories of the selected label and of the workspace.
        /// </summary>
        public bool CanShowInBranchExplorer()
        {
            return ShowInBranchExplorerMenuUpdater.CanShowInBranchExplorer(
                GetSelectedLabelsCount(),
                GetSelectedRepository(), mRepSpec);
        }

        /// <summary>
        /// Does nothing when no label is selected.
        /// </summary>
        public void ShowInBranchExplorer()
        {
            var labelInfo = QueryViewTableSelection.GetSelectedInfo<MarkerInfo>(mLabelsTable);

            if (labelInfo == null)
                return;

            mWindow.WorkspacePanel.WorkspaceView.ShowBranchExplorerView(labelInfo);
        }

        /// <summary>
        /// The label list and the repository list are read from the same selection and indexed
        /// together, so label i is paired with repository i; the loop stops at the first launch
        /// that returns false, and labels after it are skipped.
        /// </summary>
        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool)
        {
            var selectedLabels = 
                QueryViewTableSelection.GetSelectedInfos<MarkerExtendedInfo>(mLabelsTable);

            var reps =
                QueryViewTableSelection.GetSelectedRepositories(mLabelsTable, this.mFillLabelsView);

            for (int i = 0; i < selectedLabels.Count; i++)
            {
                if (!LaunchExternalToolOperation.Run(
                                   tool,
                                   ExternalToolsObjectNameBuilder.GetObjectName(
                                       selectedLabels[i]),
                                   reps[i].ToString(),
                                   mWkInfo.ClientPath))
                    return;
            }
        }

        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        /// <summary>
        /// Reports the group target, which goes with this view launching the tool once per selected
        /// label.
        /// </summary>
        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            return ExternalTool.ExternalToolTarget.Group;
        }

        /// <summary>
        /// Saves whether the details panel is visible and its width percentage, then unhooks every
        /// handler registered through mEventExceptionsCatcher, so this list must match the Set and
        /// Add calls in BuildComponents and its helpers.
        /// </summary>
        void IDisposable.Dispose()
        {
            DetailsViewSettings.SaveDetailsViewSettings(
                PlasticGui.PlasticGuiConfig.GetConfigFile(),
                "LabelsView",
                new DetailsViewSettings.Data(
                    mDetailsViewSplitView.IsSubViewVisible(),
                    mDetailsViewSplitView.GetSubviewSizePercent()));

            mEventExceptionsCatcher.UnsetClickEvent(mAdvancedButton, AdvancedButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mHelpButton, HelpButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDetailsToggleButton, DetailsToggleButton_Click);

            mEventExceptionsCatcher.RemoveHandler(
                mLabelsTable.Table,
                Avalonia.Controls.Control.ContextRequestedEvent,
                LabelsTable_ContextRequested);

            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mLabelsTable.Table, LabelsTable_KeyDown);

            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mLabelsTable.Table, LabelsTable_DoubleTapped);

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mLabelsTable.Table.RowSelection, Selection_SelectionChanged);

            mEventExceptionsCatcher.UnsetPropertyChangedEvent(
                this, LabelsView_PropertyChanged);

            mFilterEntry.Dispose();
            mQueryArea.Dispose();
            mLabelsViewMenu.Dispose();
            mHelpPanel.Dispose();
            mDetailsView.Dispose();
            mLabelsTable.Dispose();
            mFiltersPanel.Dispose();

            // The empty-state panel exists only if an empty result was ever shown, hence the null
            // check.
            if (mEmptyStatePanel != null)
                mEmptyStatePanel.Dispose();
        }

        /// <summary>
        /// Acts only on the first layout, when the old bounds were null or empty: if the toggle
        /// came from the saved settings as checked but the panel is not visible yet, it is shown
        /// now. Later resizes fall through the early returns.
        /// </summary>
        void LabelsView_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != BoundsProperty)
                return;

            if (e.OldValue != null && !((Rect)e.OldValue).IsEmpty())
                return;

            if (mDetailsToggleButton.IsChecked.Value && !mDetailsViewSplitView.IsSubViewVisible())
                ShowDetailsView();
        }

        void AdvancedButton_Click(object sender, EventArgs e)
        {
            mQueryArea.ChangeVisibility();
        }

        /// <summary>
        /// The click is reported to the help system with the current UTC time before the refresh
        /// runs.
        /// </summary>
        void RefreshButton_Click(object sender, EventArgs e)
        {
            mGuiHelp.NotifyPossibleFrustration(
                ViewType.LabelsView, 
                "refresh",
                DateTime.UtcNow);

            Refresh();
        }

        /// <summary>
        /// Passes the unfiltered row count, the filter text and the query text so the help panel
        /// can choose what to show for the current state.
        /// </summary>
        void HelpButton_Click(object sender, EventArgs e)
        {
            ShowHelp.ForQueryView(
                mWkInfo,
                mGuiHelp,
                ViewType.LabelsView, 
                mLabelsTable.GetUnfilteredCount(),
                mFilterEntry.GetText(), 
                mQueryArea.QueryValue, 
                mHelpPanel,
                true);
        }

        /// <summary>
        /// The toggle has already changed its state when the click arrives, so IsChecked is the
        /// state the user asked for.
        /// </summary>
        void DetailsToggleButton_Click(object sender, EventArgs e)
        {
            if (mDetailsToggleButton.IsChecked.Value)
            {
                ShowDetailsView();
                return;
            }

            HideDetailsView();
        }

        private void LabelsTable_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                mLabelsTable.Table,
                mLabelsViewMenu,
                (Control)sender,
                e);
        }

        /// <summary>
        /// Marks the key as handled only when the context menu consumed it as a shortcut, so other
        /// keys keep normal table behaviour.
        /// </summary>
        private void LabelsTable_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            keyEvent.Handled = mLabelsViewMenu.ProcessKeyEvent(keyEvent);
        }

        private void LabelsTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mLabelsTable.Table,
                OnLabelsTableDoubleTapped,
                args);
        }

        /// <summary>
        /// Double-tap browses the repository only for a single selection; with zero or several
        /// selected rows it does nothing.
        /// </summary>
        void OnLabelsTableDoubleTapped()
        {
            if (GetSelectedLabelsCount() != 1)
                return;

            BrowseRepositoryOnLabel();
        }

        private void Selection_SelectionChanged(
            object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            mDelayedActionRunner.Run();
        }

        /// <summary>
        /// Selection changes are ignored while the details panel is hidden; ShowDetailsView calls
        /// this directly to catch up when it is reopened.
        /// </summary>
        private void DelayedSelectionChanged()
        {
            if (!mDetailsToggleButton.IsChecked.Value)
                return;

            try
            {
                UpdateDetailsViewInfo();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The details panel shows one label at a time: zero or several selected rows clear it.
        /// </summary>
        private void UpdateDetailsViewInfo()
        {
            if (GetSelectedLabelsCount() != 1)
            {
                mDetailsView.Clear();
                return;
            }

            mDetailsView.UpdateSelectedObject(
                QueryViewTableSelection.GetSelectedRepository(mLabelsTable, mFillLabelsView),
                QueryViewTableSelection.GetSelectedInfo<MarkerExtendedInfo>(mLabelsTable));
        }

        /// <summary>
        /// Showing the panel also fills it at once from the current selection, since selection
        /// changes made while it was hidden were skipped.
        /// </summary>
        void ShowDetailsView()
        {
            mDetailsViewSplitView.ShowSubview();
            DelayedSelectionChanged();
        }

        void HideDetailsView()
        {
            mDetailsViewSplitView.HideSubview();
            mDetailsView.Clear();
        }

        /// <summary>
        /// Resets the stored filters, restores the base "find label" query, drops the query saved
        /// for this view and runs a fresh fill.
        /// </summary>
        void ResetFiltersClick()
        {
            mFillLabelsView.ResetFilters(mWkInfo);
            mQueryArea.LoadQuery("find label");
            ViewQueryStorer.Get(mWkInfo).Reset(ViewType.LabelsView);
            Refresh();
        }

        /// <summary>
        /// Maps the help panel's advanced-find action to opening the query panel.
        /// </summary>
        Dictionary<HelpAction, Action> BuildHelpActions()
        {
            return new Dictionary<HelpAction, Action>()
            {
                { HelpAction.ShowAdvancedFind, () => mQueryArea.Show() }
            };
        }

        RepositorySpec GetSelectedRepository()
        {
            return QueryViewTableSelection.GetSelectedRepository(mLabelsTable, mFillLabelsView);
        }

        /// <summary>
        /// Skips the assignment when the requested control is already shown, so repeated fill
        /// callbacks do not reassign the same child.
        /// </summary>
        void ReplaceContent(Control content)
        {
            if (mContentArea.Child == content)
                return;

            mContentArea.Child = content;
        }

        /// <summary>
        /// Must run with mEventExceptionsCatcher, the updaters and mWindow already set;
        /// CreateButtonsArea must run before the QueryPanel and the progress controls are built,
        /// because it creates the buttons and the filters panel those controls use.
        /// </summary>
        void BuildComponents(
            DetailsViewSettings.Data detailsViewSettings, 
            FillLabelsView fillLabelsView)
        {
            // The table renders, searches, sorts and filters through functions built from the fill
            // helper, and its updateContent callback is the fill helper's ShowContentOrEmptyState,
            // which decides between the table and the empty state.
            mLabelsTable = new PlasticTable<object>(
                /* columns */
                QueryViewTableDefinition.BuildColumns(ViewType.LabelsView),
                /* cellRenderFunction */
                QueryViewTableDefinition.BuildCellRenderFunction(
                    fillLabelsView,
                    PlasticImages.Name.Label,
                    PlasticLocalization.Name.ColumnLabel.GetString(),
                    null, null),
                /* searchValueFunction */
                QueryViewTableDefinition.BuildSearchValueFunction(
                    fillLabelsView,
                    PlasticLocalization.Name.ColumnLabel.GetString()),
                /* equalityComparer */
                EqualityComparer<object>.Default,
                /* columnComparers */
                QueryViewTableDefinition.BuildColumnComparers(
                    ViewType.LabelsView, fillLabelsView),
                /* filterFunction */
                QueryViewTableDefinition.BuildFilterFunction(fillLabelsView),
                /* filterColumnIndex */
                1,
                /* filterPlaceholderText */
                PlasticLocalization.Name.ColumnLabel.GetString(),
                /* reverseSortOrder */
                true,
                /* tableName */
                "LabelsTable",
                /* emptyContentBackgroundPadding */
                new Thickness(0),
                /* updateContent */
                fillLabelsView.ShowContentOrEmptyState);

            mEventExceptionsCatcher.SetKeyDownEvent(
                mLabelsTable.Table, LabelsTable_KeyDown);

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mLabelsTable.Table, LabelsTable_DoubleTapped);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mLabelsTable.Table.RowSelection, Selection_SelectionChanged);

            RepositorySpec repSpec = PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo);

            Control buttonsArea = CreateButtonsArea(
                repSpec, mLabelsTable, detailsViewSettings.IsOpened);

            mQueryArea = new QueryPanel(
                mWkInfo,
                this,
                ViewType.LabelsView,
                "find label");

            // The content border starts with the table as its child; ReplaceContent later swaps it
            // with the empty-state panel and back.
            mContentArea = ControlBuilder.Borders.CreateBorder(
                mLabelsTable.Table, new Thickness(0));
            mContentArea.Background = Brushes.Transparent;

            // Nesting is split view, then overlay progress, then content border, so the progress
            // overlay covers the table area but not the details panel.
            OverlayProgressControl progressControl = new OverlayProgressControl(mContentArea);
            mDetailsViewSplitView = new PlasticSplitView(progressControl);

            mDetailsView = DetailsView.BuildForLabelsView(
                repSpec,
                mWkInfo, mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                this, mNotifyStatusBar,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow);

            // The initial width percent comes from the saved settings; the subview is only
            // attached here and is shown later by LabelsView_PropertyChanged or the toggle.
            mDetailsViewSplitView.SetSubview(
                mDetailsView,
                detailsViewSettings.WidthPercent,
                332,
                -1);

            mEventExceptionsCatcher.AddHandler(
                mLabelsTable.Table,
                Avalonia.Controls.Control.ContextRequestedEvent,
                LabelsTable_ContextRequested);

            Panel labelsTableView = CreateLabelsView(
                buttonsArea, mQueryArea, mDetailsViewSplitView);

            // The help panel is added to the dock panel before the labels area, because in a
            // DockPanel the last child fills the space the docked children leave.
            mHelpPanel = HelpPanel.BuildForPlastic(
                ViewType.LabelsView,
                BuildHelpActions(),
                PlasticLocalization.Name.HelpLabel.GetString());
            DockPanel.SetDock(mHelpPanel, Dock.Bottom);

            DockPanel dockPanel = new DockPanel();
            dockPanel.Children.Add(mHelpPanel);
            dockPanel.Children.Add(labelsTableView);

            MainView = dockPanel;

            // Gathers the status bar, progress overlay and the controls the fill can disable while
            // it runs, so this must come after all of them exist.
            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar,
                progressControl,
                mRefreshButton,
                mAdvancedButton,
                mHelpButton,
                mQueryArea,
                mFiltersPanel);
        }

        /// <summary>
        /// LastChildFill is turned off so the right-docked button panel keeps its own width instead
        /// of stretching over the row.
        /// </summary>
        Control CreateButtonsArea(
            RepositorySpec repSpec,
            IFilterableTable filterableTable,
            bool isDetailsViewOpened)
        {
            DockPanel buttonsArea = new DockPanel();
            buttonsArea.LastChildFill = false;
            buttonsArea.Margin = new Thickness(5);

            // The tooltip combines the localized refresh text with the display string of the
            // refresh shortcut in parentheses.
            mRefreshButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ButtonRefresh),
                PlasticLocalization.Name.RefreshButton.GetString() +
                " (" + PlasticAvalonia.Ui.GetPlasticShortcut.ForRefresh().ToDisplayString() + ")",
                18);

            mRefreshButton.Margin = new Thickness(0, 0, 10, 0);
            mEventExceptionsCatcher.SetClickEvent(mRefreshButton, RefreshButton_Click);

            mFiltersPanel = new FiltersPanel(
                mWkInfo, repSpec, PlasticGui.WorkspaceWindow.Filters.FilterableViewType.Labels, this);

            Panel rightAlignedPanel = CreateRightAlignedButtonsPanel(
                filterableTable, isDetailsViewOpened);

            DockPanel.SetDock(mRefreshButton, Dock.Left);
            DockPanel.SetDock(mFiltersPanel, Dock.Left);
            DockPanel.SetDock(rightAlignedPanel, Dock.Right);

            buttonsArea.Children.Add(mRefreshButton);
            buttonsArea.Children.Add(mFiltersPanel);
            buttonsArea.Children.Add(rightAlignedPanel);

            return buttonsArea;
        }

        /// <summary>
        /// The toggle's initial state comes from the saved settings; the filter entry filters the
        /// given table and gets this view as its second argument.
        /// </summary>
        Panel CreateRightAlignedButtonsPanel(
            IFilterableTable filterableTable,
            bool isDetailsViewOpened)
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;

            mAdvancedButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.Name.AdvancedButton.GetString());
            mEventExceptionsCatcher.SetClickEvent(mAdvancedButton, AdvancedButton_Click);
            mAdvancedButton.Margin = ControlBuilder.Margin.DefaultRight;

            mDetailsToggleButton = ControlBuilder.Buttons.CreateToggleButton(
                PlasticLocalization.Name.DetailsToggleButton.GetString());
            mDetailsToggleButton.IsChecked = isDetailsViewOpened;
            mEventExceptionsCatcher.SetClickEvent(
                mDetailsToggleButton, DetailsToggleButton_Click);

            mFilterEntry = new FilterEntry(filterableTable, this);
            mFilterEntry.Watermark =
                PlasticLocalization.Name.TextToFilterWatermark.GetString();

            mHelpButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ButtonHelpQuestion),
                PlasticLocalization.Name.LabelsHelpTooltip.GetString(),
                18);
            mEventExceptionsCatcher.SetClickEvent(mHelpButton, HelpButton_Click);

            result.Children.Add(mAdvancedButton);
            result.Children.Add(mDetailsToggleButton);
            result.Children.Add(mFilterEntry);
            result.Children.Add(mHelpButton);

            return result;
        }

        /// <summary>
        /// Four rows: buttons, query panel and separator size to their content, and the last,
        /// star-sized row gives all remaining height to the table and details area.
        /// </summary>
        Panel CreateLabelsView(
            Control buttonsArea, QueryPanel queryArea, Control labelsArea)
        {
            Grid result = new Grid();
            result.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            result.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            result.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            result.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));

            Panel separatorRow = ControlBuilder.Separators.CreateHorizontalSeparator();

            Grid.SetRow(buttonsArea, 0);
            Grid.SetRow(queryArea, 1);
            Grid.SetRow(separatorRow, 2);
            Grid.SetRow(labelsArea, 3);

            result.Children.Add(buttonsArea);
            result.Children.Add(queryArea);
            result.Children.Add(separatorRow);
            result.Children.Add(labelsArea);

            return result;
        }

        /// <summary>
        /// Created last in BuildComponents and shared with LabelOperations and the fill calls.
        /// </summary>
        ProgressControlsForViews mProgressControls;

        Avalonia.Controls.Button mRefreshButton;
        Avalonia.Controls.Button mAdvancedButton;
        FiltersPanel mFiltersPanel;
        Avalonia.Controls.Primitives.ToggleButton mDetailsToggleButton;
        FilterEntry mFilterEntry;
        Avalonia.Controls.Button mHelpButton;

        QueryPanel mQueryArea;

        AppUiFramework.DataGrid.Table.PlasticTable<object> mLabelsTable;
        HelpPanel mHelpPanel;
        PlasticSplitView mDetailsViewSplitView;
        DetailsView mDetailsView;
        /// <summary>
        /// Null until the fill first reports an empty result.
        /// </summary>
        EmptyStatePanel mEmptyStatePanel;

        /// <summary>
        /// Holds whichever of the table or the empty-state panel is currently displayed.
        /// </summary>
        Border mContentArea;

        readonly PendingChangesUpdater mPendingChangesUpdater;
        readonly IncomingChangesUpdater mIncomingChangesUpdater;
        readonly ShelvedChangesUpdater mShelvedChangesUpdater;
        readonly LabelsViewMenu mLabelsViewMenu;
        readonly LabelOperations mLabelOperations;
        readonly FillLabelsView mFillLabelsView;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly DelayedActionRunner mDelayedActionRunner;
        readonly GuiHelp mGuiHelp;
        readonly PlasticWindow mWindow;
        readonly WorkspaceInfo mWkInfo;
        /// <summary>
        /// Repository of the workspace, read once in the constructor.
        /// </summary>
        readonly RepositorySpec mRepSpec;
        /// <summary>
        /// Initialized at declaration so it already exists when the constructor calls
        /// BuildComponents, which registers handlers through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = 
            new EventExceptionsCatcher();
    }
}
