/*
 * Lets the user manage saved sync views, which are named sets of replication source repositories
 * and their target repositories, and push or pull their pending branches through a
 * SyncViewDetailsTable. LoadSyncViews reads every view from SyncViewDataStore through a
 * ThreadWaiter, then fills the combo box with the names, selects one view, fills the table and
 * refreshes its replication targets. The button handlers change the in-memory SyncView objects and
 * save them with SyncViewDataStore.SaveSyncView. When the set of views changes they reload
 * everything through LoadSyncViews; otherwise they refill only the table through
 * LoadSyncViewDetails. The table calls back through IShowContentView and IPushPullButtons to swap
 * in the empty-state panel and to update push/pull enablement, while mbIsLoading keeps two loads
 * from overlapping.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Sync;
using PlasticGui.WorkspaceWindow.Replication;

using Codice.Client.Common.Threading;
using Codice.Client.Common;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;

namespace PlasticAvalonia.WorkspaceWindow.Views.Sync
{
    /// <summary>
    /// A Grid with five rows: the sync-view header, a caption, the details toolbar, the table
    /// content and the help panel. It passes itself to the details table as both of that table's
    /// callback interfaces.
    /// </summary>
    internal class SyncReplicationView : Grid,
        IRefreshableView,
        IFocusableView,
        IHelpView,
        MainMenu.IMainMenuActions,
        SyncViewDetailsTable.IShowContentView,
        SyncViewDetailsTable.IPushPullButtons,
        IDisposable
    {
        NotifyStatusBar notifyStatusBar;
        /// <summary>
        /// Created at the end of BuildComponents; LoadSyncViews uses it to show the overlay
        /// progress and disable the listed controls while views are read.
        /// </summary>
        IProgressControls progressControls;
        GuiHelp guiHelp;

        ComboBox syncViewComboBox;
        Button refreshButton, addSyncViewButton, renameSyncViewButton,
            deleteSyncViewButton, addSrcSyncViewRepoButton, removeSrcSyncViewRepoButton,
            addDstSyncViewRepoButton, removeDstSyncViewRepoButton, pushVisibleButton,
            pullVisibleButton, helpButton;
        CheckBox showExcludedBranchesCheckButton;

        SyncViewDetailsTable detailsTable;
        HelpPanel helpPanel;

        /// <summary>
        /// Starts false, so combo box selection events are ignored until SelectSyncView first sets
        /// a selection. It is then switched off around each programmatic selection so the handler
        /// does not load the details a second time.
        /// </summary>
        bool isComboBoxEventsEnabled;
        /// <summary>
        /// True for the whole of a LoadSyncViews run. A second call made meanwhile returns at once,
        /// and CanPerformAction reports every menu action as unavailable.
        /// </summary>
        bool mbIsLoading;

        /// <summary>
        /// Null until the first load completes. Its order matches the combo box items, because
        /// UpdateSyncViewsData builds the names in the same order, so GetSelectedSyncView can index
        /// it with SelectedIndex.
        /// </summary>
        List<SyncView> mSyncViews;

        /// <summary>
        /// Accessors that expose inner controls and helpers to other code in the assembly.
        /// </summary>
        internal TreeDataGrid Table { get { return detailsTable.Tree; } }
        internal GuiHelp GuiHelp { get { return guiHelp; } }
        internal NotifyStatusBar NotifyStatusBar { get { return notifyStatusBar; } }

        internal Border EmptyStatePanel { get { return emptyStateBorderPanel; } }
        internal Panel CurrentContent { get { return mMainContentPanel; } }
        internal OverlayProgressControl OverlayProgressControl { get { return mOverlayProgressControl; } }

        internal Button AddSyncViewButton { get { return addSyncViewButton; } }
        internal Button AddSrcSyncViewRepoButton { get { return addSrcSyncViewRepoButton; } }
        internal Button RemoveSrcSyncViewRepoButton { get { return removeSrcSyncViewRepoButton; } }
        internal Button DeleteSyncViewButton { get { return deleteSyncViewButton; } }
        internal Button RenameSyncViewButton { get { return renameSyncViewButton; } }
        internal Button AddDstSyncViewRepoButton { get { return addDstSyncViewRepoButton; } }
        internal Button PushVisibleButton { get { return pushVisibleButton; } }

        /// <summary>
        /// Wires every click and selection handler below; Dispose unsets the same handler/control
        /// pairs through it.
        /// </summary>
        readonly EventExceptionsCatcher eventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Only stores dependencies and builds the controls; no sync view is read until
        /// LoadSyncViews is called.
        /// </summary>
        internal SyncReplicationView(
            Codice.Client.Common.WebApi.IPlasticWebRestApi restApi,
            PlasticWindow window,
            GuiHelpEvents guiHelpEvents,
            NotifyStatusBar notifyStatusBar)
        {
            mRestApi = restApi;
            mWindow = window;
            mGuiHelpEvents = guiHelpEvents;
            this.notifyStatusBar = notifyStatusBar;
            guiHelp = GuiHelp.ForPlastic();

            // Row selection changes go through this runner instead of calling
            // UpdateSyncViewDetailsButtonsEnablement directly, so the recompute is deferred.
            mSelectionChangedRunner = new DelayedActionRunner(50, 150,
                new ThreadWaiter.TimerTick(UpdateSyncViewDetailsButtonsEnablement));

            // Must come after the assignments above, because building the table and progress
            // controls reads mWindow and notifyStatusBar.
            BuildComponents();
        }

        /// <summary>
        /// Refresh is the only menu action acted on; every other action is ignored here, matching
        /// CanPerformAction.
        /// </summary>
        void MainMenu.IMainMenuActions.PerformAction(MainMenuAction action)
        {
            switch (action)
            {
                case MainMenuAction.Refresh:
                    RefreshAction();
                    break;
            }
        }

        void RefreshAction()
        {
            // Menu refresh reloads the table contents but does not report a possible frustration
            // to the help system.
            Refresh(false, true);
        }

        /// <summary>
        /// While a load is running, even Refresh is refused, so the menu cannot start a refresh
        /// over a half-filled table.
        /// </summary>
        bool MainMenu.IMainMenuActions.CanPerformAction(MainMenuAction action)
        {
            if (mbIsLoading)
                return false;

            switch (action)
            {
                case MainMenuAction.Refresh:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A null name means "keep the current selection". For example, after a delete the name is
        /// read from the old list and combo index, so it is the deleted view's name; it no longer
        /// matches anything, and GetSyncViewToSelect falls back to the first view, or to null when
        /// none remain.
        /// </summary>
        internal void LoadSyncViews(string syncViewToSelect)
        {
            if (mbIsLoading)
                return;

            mbIsLoading = true;

            if (syncViewToSelect == null)
                syncViewToSelect = GetSelectedSyncViewName();

            // Progress is shown before the read starts and hidden in the finally block below,
            // whatever the outcome.
            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.LoadingMessage));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            // The first delegate only reads from the store; any exception it throws is picked up
            // through waiter.Exception in the second delegate, which does all the control updates.
            waiter.Execute(
                () =>
                {
                    mSyncViews = SyncViewDataStore.ReadSyncViews();
                },
                () =>
                {
                    try
                    {
                        // On a failed read the error is shown and the combo box and table keep
                        // their previous content; the finally block still hides progress and
                        // clears mbIsLoading.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        // Order matters: the combo box items must exist before SelectSyncView sets
                        // SelectedItem by name, and the table must be filled by SelectSyncView
                        // before Refresh refreshes its replication targets.
                        UpdateSyncViewsData(mSyncViews);
                        SelectSyncView(syncViewToSelect);

                        ShowHelp.ForSyncRepositories(mGuiHelpEvents, guiHelp,
                            helpPanel, false);

                        // Reports the refresh to the help system but passes false for refreshing
                        // contents, because the table was just filled.
                        Refresh(true, false);
                    }
                    finally
                    {
                        // Runs even after the early return or an exception, so controls are
                        // re-enabled and later loads are not blocked by a stuck flag.
                        progressControls.HideProgress();

                        // Recomputed after HideProgress so the final enablement follows the new
                        // selection and table contents.
                        UpdateSyncViewDetailsButtonsEnablement();
                        UpdatePushPullButtonsEnablement();

                        mbIsLoading = false;
                    }
                }
            );
        }

        /// <summary>
        /// Unhooks the click handlers and the row selection handler registered in BuildComponents
        /// and its helpers, then disposes the table and help panel.
        /// </summary>
        void IDisposable.Dispose()
        {
            eventExceptionsCatcher.UnsetClickEvent(refreshButton, RefreshButton_Click);
            eventExceptionsCatcher.UnsetClickEvent(helpButton, HelpButton_Click);
            eventExceptionsCatcher.UnsetClickEvent(addSyncViewButton, AddSyncViewButton_Click);
            eventExceptionsCatcher.UnsetClickEvent(renameSyncViewButton, RenameSyncViewButton_Click);
            eventExceptionsCatcher.UnsetClickEvent(deleteSyncViewButton, DeleteSyncViewButton_Click);
            eventExceptionsCatcher.UnsetClickEvent(addSrcSyncViewRepoButton, AddSrcSyncViewRepoButton_Click);
            eventExceptionsCatcher.UnsetClickEvent(removeSrcSyncViewRepoButton, RemoveSrcSyncViewRepoButton_Click);
            eventExceptionsCatcher.UnsetClickEvent(addDstSyncViewRepoButton, AddDstSyncViewRepoButton_Click);
            eventExceptionsCatcher.UnsetClickEvent(removeDstSyncViewRepoButton, RemoveDstSyncViewRepoButton_Click);
            eventExceptionsCatcher.UnsetClickEvent(pushVisibleButton, PushVisibleButton_Click);
            eventExceptionsCatcher.UnsetClickEvent(pullVisibleButton, PullVisibleButton_Click);
            eventExceptionsCatcher.UnsetClickEvent(showExcludedBranchesCheckButton, ShowExcludedBranchesCheckButton_Click);

            eventExceptionsCatcher.UnsetSelectionChangedEvent(
                detailsTable.Tree.RowSelection, RowSelection_SelectionChanged);

            detailsTable.Dispose();

            helpPanel.Dispose();
        }

        /// <summary>
        /// Same behaviour as the menu Refresh: contents are reloaded and no frustration is
        /// reported.
        /// </summary>
        void IRefreshableView.Refresh()
        {
            Refresh(false, true);
        }

        /// <summary>
        /// Keyboard focus goes to the details tree, not to the header controls.
        /// </summary>
        void IFocusableView.Focus()
        {
            detailsTable.Tree.FocusAsync();
        }

        /// <summary>
        /// bShouldNotifyGuiHelp is true for the Refresh button and after a load, and false for menu
        /// and IRefreshableView refreshes; bShouldRefreshContents is passed to the table unchanged.
        /// </summary>
        void Refresh(bool bShouldNotifyGuiHelp, bool bShouldRefreshContents)
        {
            if (bShouldNotifyGuiHelp)
                guiHelp.NotifyPossibleFrustration(ViewType.SyncReplicationView, "refresh", DateTime.UtcNow);

            detailsTable.RefreshAllReplicationTargets(bShouldRefreshContents);
        }

        void IHelpView.ShowHelp()
        {
            ShowHelp.ForSyncRepositories(mGuiHelpEvents, guiHelp, helpPanel, true);
        }

        /// <summary>
        /// Builds the names in list order, so combo index i always names mSyncViews[i].
        /// </summary>
        void UpdateSyncViewsData(List<SyncView> syncViews)
        {
            List<string> syncViewNames = new List<string>();

            foreach (SyncView syncView in syncViews)
                syncViewNames.Add(syncView.Name);

            syncViewComboBox.ItemsSource = syncViewNames;
        }

        /// <summary>
        /// Events are disabled around the assignment so the combo handler does not fill the table;
        /// LoadSyncViewDetails below fills it exactly once. When no view exists, the selection is
        /// left as is and the table is filled with null.
        /// </summary>
        void SelectSyncView(string proposedSyncView)
        {
            SyncView syncView = GetSyncViewToSelect(proposedSyncView);

            if (syncView != null)
            {
                isComboBoxEventsEnabled = false;
                syncViewComboBox.SelectedItem = syncView.Name;
                isComboBoxEventsEnabled = true;
            }

            UpdateSyncViewsButtonsEnablement();
            LoadSyncViewDetails(syncView);
        }

        /// <summary>
        /// The table is filled using the checkbox's current state, so a refill keeps the user's
        /// excluded-branches choice.
        /// </summary>
        void LoadSyncViewDetails(SyncView syncView)
        {
            detailsTable.FillTable(syncView, GetShowExcludedBranchesPreference(), this);

            UpdateSyncViewDetailsButtonsEnablement();
            UpdatePushPullButtonsEnablement();
        }

        /// <summary>
        /// New is always available; Rename and Remove need a selected view.
        /// </summary>
        void UpdateSyncViewsButtonsEnablement()
        {
            bool bAnyViewSelected = syncViewComboBox.SelectedIndex != -1;

            addSyncViewButton.IsEnabled = true;
            renameSyncViewButton.IsEnabled = bAnyViewSelected;
            deleteSyncViewButton.IsEnabled = bAnyViewSelected;
        }

        /// <summary>
        /// Add source needs only a selected view. Remove source and add target both need exactly
        /// one selected group that includes a replication source, and remove target needs exactly
        /// one with a target. For example, a group count of 2 disables all three, whatever rows are
        /// chosen.
        /// </summary>
        void UpdateSyncViewDetailsButtonsEnablement()
        {
            bool bAnyViewSelected = syncViewComboBox.SelectedIndex != -1;

            SelectedSyncViewDetailsGroupInfo selectedInfo =
                detailsTable.GetSelectedSyncViewDetailsGroupInfo();

            bool bOnlyOneGroupSelected = selectedInfo.SelectedCount == 1;

            addSrcSyncViewRepoButton.IsEnabled = bAnyViewSelected;
            removeSrcSyncViewRepoButton.IsEnabled = bOnlyOneGroupSelected &&
                selectedInfo.IsAnyReplicationSourceSelected;
            addDstSyncViewRepoButton.IsEnabled = bOnlyOneGroupSelected &&
                selectedInfo.IsAnyReplicationSourceSelected;
            removeDstSyncViewRepoButton.IsEnabled = bOnlyOneGroupSelected &&
                selectedInfo.IsAnyReplicationTargetSelected;
        }

        /// <summary>
        /// Push follows pending push branches only; pull is enabled when pending pull or clone
        /// branches are visible.
        /// </summary>
        void UpdatePushPullButtonsEnablement()
        {
            pushVisibleButton.IsEnabled =
                detailsTable.HasVisiblePendingBranches(ReplicationType.Push);

            pullVisibleButton.IsEnabled =
                detailsTable.HasVisiblePendingBranches(ReplicationType.Pull) ||
                detailsTable.HasVisiblePendingBranches(ReplicationType.Clone);
        }

        /// <summary>
        /// Returns null when the combo box has no selection; otherwise it depends on the index
        /// alignment with mSyncViews.
        /// </summary>
        SyncView GetSelectedSyncView()
        {
            if (syncViewComboBox.SelectedIndex == -1)
                return null;

            return mSyncViews[syncViewComboBox.SelectedIndex];
        }

        string GetSelectedSyncViewName()
        {
            SyncView syncView = GetSelectedSyncView();

            if (syncView == null)
                return null;

            return syncView.Name;
        }

        /// <summary>
        /// Names match by exact, case-sensitive string equality. For example, with views [A, B], a
        /// proposed "Nightly" finds no match and A is returned; with no views the result is null.
        /// </summary>
        SyncView GetSyncViewToSelect(string proposedSyncView)
        {
            foreach (SyncView syncView in mSyncViews)
            {
                if (syncView.Name == proposedSyncView)
                    return syncView;
            }

            return mSyncViews.Count == 0 ? null : mSyncViews[0];
        }

        /* Handlers */

        void SyncViewComboBox_SelectionChanged(object sender, EventArgs args)
        {
            // Ignores selection changes made by SelectSyncView, and any before the first load, and
            // reloads the details only for user changes.
            if (!isComboBoxEventsEnabled)
                return;

            LoadSyncViewDetails(GetSelectedSyncView());
        }

        /// <summary>
        /// A null or empty name from the dialog means the user cancelled. The new empty view is
        /// saved and everything is reloaded by name, so it appears in the combo box already
        /// selected.
        /// </summary>
        async void AddSyncViewButton_Click(object sender, EventArgs args)
        {
            try
            {
                string syncViewName = await NewNameDialog.NewNameAsync(
                    mWindow, PlasticLocalization.GetString(PlasticLocalization.Name.SyncViewNameDialogTitle), true);

                if (string.IsNullOrEmpty(syncViewName))
                    return;

                SyncView syncView = new SyncView(syncViewName);

                SyncViewDataStore.SaveSyncView(syncView);

                LoadSyncViews(syncViewName);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// The stored view is deleted while it still has its old name, and only then renamed and
        /// saved again. Reloading with the new name keeps it selected.
        /// </summary>
        async void RenameSyncViewButton_Click(object sender, EventArgs args)
        {
            try
            {
                SyncView selectedSyncView = GetSelectedSyncView();

                if (selectedSyncView == null)
                    return;

                string newSyncViewName = await NewNameDialog.NewNameAsync(
                    mWindow, selectedSyncView.Name, false);

                if (string.IsNullOrEmpty(newSyncViewName))
                    return;

                SyncViewDataStore.DeleteSyncView(selectedSyncView);

                selectedSyncView.Name = newSyncViewName;
                SyncViewDataStore.SaveSyncView(selectedSyncView);

                LoadSyncViews(newSyncViewName);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Asks for confirmation of one object; the reload passes null, so selection falls back as
        /// described on LoadSyncViews.
        /// </summary>
        void DeleteSyncViewButton_Click(object sender, EventArgs args)
        {
            SyncView selectedSyncView = GetSelectedSyncView();

            if (selectedSyncView == null)
                return;

            if (!DeleteObjectsAlert.ShowAlert(1))
                return;

            SyncViewDataStore.DeleteSyncView(selectedSyncView);

            LoadSyncViews(null);
        }

        /// <summary>
        /// The chosen repository's spec becomes a new source of the selected view. The view is
        /// saved, and only the table is refilled because the list of views is unchanged.
        /// </summary>
        async void AddSrcSyncViewRepoButton_Click(object sender, EventArgs args)
        {
            try
            {
                SyncView selectedSyncView = GetSelectedSyncView();

                if (selectedSyncView == null)
                    return;

                RepositoryInfo chosenRepo = await RepositoryExplorerDialog
                    .AskForRepositoryAsync(mRestApi, mWindow, new PlasticGuiMessage(mWindow));

                // Null means the repository dialog was closed without a choice.
                if (chosenRepo == null)
                    return;

                selectedSyncView.ReplicationSources.Add(
                    new SyncReplicationSource(selectedSyncView, chosenRepo.GetRepSpec()));

                SyncViewDataStore.SaveSyncView(selectedSyncView);

                LoadSyncViewDetails(selectedSyncView);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// The owning view is taken from the selected source itself, not from the combo box, before
        /// the source is removed and the view saved.
        /// </summary>
        void RemoveSrcSyncViewRepoButton_Click(object sender, EventArgs args)
        {
            SyncReplicationSource selectedReplicationSource =
                detailsTable.GetSelectedSyncReplicationSource();

            if (selectedReplicationSource == null)
                return;

            if (!DeleteObjectsAlert.ShowAlert(1))
                return;

            SyncView syncView = selectedReplicationSource.SyncView;
            syncView.ReplicationSources.Remove(selectedReplicationSource);

            SyncViewDataStore.SaveSyncView(syncView);

            LoadSyncViewDetails(syncView);
        }

        /// <summary>
        /// The new target is attached through the selected source's AddReplicationTarget, then the
        /// source's owning view is saved and redisplayed.
        /// </summary>
        async void AddDstSyncViewRepoButton_Click(object sender, EventArgs args)
        {
            try
            {
                SyncReplicationSource selectedReplicationSource =
                    detailsTable.GetSelectedSyncReplicationSource();

                if (selectedReplicationSource == null)
                    return;

                RepositoryInfo chosenRepo = await RepositoryExplorerDialog
                    .AskForRepositoryAsync(mRestApi, mWindow, new PlasticGuiMessage(mWindow));

                if (chosenRepo == null)
                    return;

                selectedReplicationSource.AddReplicationTarget(
                    new SyncReplicationTarget(selectedReplicationSource, chosenRepo.GetRepSpec()));

                SyncViewDataStore.SaveSyncView(selectedReplicationSource.SyncView);

                LoadSyncViewDetails(selectedReplicationSource.SyncView);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// The target is removed straight from its source's Targets list, and the view it belongs
        /// to is saved and redisplayed.
        /// </summary>
        void RemoveDstSyncViewRepoButton_Click(object sender, EventArgs args)
        {
            SyncReplicationTarget selectedReplicationTarget =
                detailsTable.GetSelectedSyncReplicationTarget();

            if (selectedReplicationTarget == null)
                return;

            if (!DeleteObjectsAlert.ShowAlert(1))
                return;

            SyncView syncView = selectedReplicationTarget.SyncView;

            selectedReplicationTarget.SyncReplicationSource.Targets.Remove(
                selectedReplicationTarget
            );

            SyncViewDataStore.SaveSyncView(syncView);

            LoadSyncViewDetails(syncView);
        }

        /// <summary>
        /// Push and pull act on the table's visible branches; the table later calls
        /// IPushPullButtons.UpdateButtonsEnablement to refresh these buttons.
        /// </summary>
        void PushVisibleButton_Click(object sender, EventArgs args)
        {
            detailsTable.PushVisibleBranches();
        }

        void PullVisibleButton_Click(object sender, EventArgs args)
        {
            detailsTable.PullVisibleBranches();
        }

        /// <summary>
        /// Toggles excluded branches in the table already shown instead of refilling it from the
        /// view.
        /// </summary>
        void ShowExcludedBranchesCheckButton_Click(object sender, EventArgs args)
        {
            detailsTable.ChangeExcludedBranchesVisibility(
                GetShowExcludedBranchesPreference());
        }

        /// <summary>
        /// The toolbar button reports a possible frustration and reloads contents.
        /// </summary>
        void RefreshButton_Click(object sender, EventArgs e)
        {
            Refresh(true, true);
        }

        void HelpButton_Click(object sender, EventArgs args)
        {
            ShowHelp.ForSyncRepositories(mGuiHelpEvents, guiHelp, helpPanel, true);
        }

        /// <summary>
        /// Enablement is recomputed through the delayed runner rather than on every selection
        /// event.
        /// </summary>
        void RowSelection_SelectionChanged(object sender,
            TreeSelectionModelSelectionChangedEventArgs e)
        {
            mSelectionChangedRunner.Run();
        }

        /// <summary>
        /// Read both when filling the table and on checkbox click, so both paths use the same
        /// checkbox state.
        /// </summary>
        bool GetShowExcludedBranchesPreference()
        {
            return showExcludedBranchesCheckButton.IsChecked.Value;
        }

        /// <summary>
        /// The empty-state panel is built on first use and reused. It replaces the single child of
        /// mMainContentPanel, which BuildComponents adds.
        /// </summary>
        void SyncViewDetailsTable.IShowContentView.ShowEmptyStatePanel()
        {
            if (emptyStateBorderPanel == null)
                emptyStateBorderPanel = CreateEmptyStatePanel();

            mMainContentPanel.Children[0] = emptyStateBorderPanel;
        }

        /// <summary>
        /// Puts the overlay control, which wraps the tree, back as the only child.
        /// </summary>
        void SyncViewDetailsTable.IShowContentView.ShowContentPanel()
        {
            mMainContentPanel.Children[0] = mOverlayProgressControl;
        }

        /// <summary>
        /// Called by the table when its pending branches change, so push/pull enablement follows
        /// it.
        /// </summary>
        void SyncViewDetailsTable.IPushPullButtons.UpdateButtonsEnablement()
        {
            UpdatePushPullButtonsEnablement();
        }

        /// <summary>
        /// The table is created first because its FilterEntry and Tree are needed by the header
        /// area and the overlay. progressControls is created last because it lists controls made by
        /// the Create methods.
        /// </summary>
        void BuildComponents()
        {
            detailsTable = new SyncViewDetailsTable(
                mWindow.WorkspacePanel.WorkspaceView, this, this);

            eventExceptionsCatcher.SetSelectionChangedEvent(
                detailsTable.Tree.RowSelection, RowSelection_SelectionChanged);

            Panel userSyncViewsArea = CreateUserDefinedSyncViewsArea(detailsTable.FilterEntry);

            TextBlock additionalSyncViewsTextBlock = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.RepositoriesReplicationTable));

            additionalSyncViewsTextBlock.Margin = new Thickness(5);

            Panel syncViewDetailsArea = CreateSyncViewsDetailsArea();

            mOverlayProgressControl = new OverlayProgressControl(
                detailsTable.Tree);

            mMainContentPanel = new Panel();
            mMainContentPanel.Children.Add(mOverlayProgressControl);

            helpPanel = HelpPanel.BuildForPlastic(
                ViewType.SyncReplicationView,
                new Dictionary<HelpAction, Action>(),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpSyncReplicationViewDetails));

            // Three auto-sized header rows, one star row that takes the remaining height for the
            // content, and an auto-sized row for the help panel.
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            Grid.SetRow(userSyncViewsArea, 0);
            Grid.SetRow(additionalSyncViewsTextBlock, 1);
            Grid.SetRow(syncViewDetailsArea, 2);
            Grid.SetRow(mMainContentPanel, 3);
            Grid.SetRow(helpPanel, 4);

            Children.Add(userSyncViewsArea);
            Children.Add(additionalSyncViewsTextBlock);
            Children.Add(syncViewDetailsArea);
            Children.Add(mMainContentPanel);
            Children.Add(helpPanel);

            // These controls are disabled while progress is shown, so no edit or refresh can start
            // during a load.
            progressControls = new ProgressControlsForViews(notifyStatusBar, mOverlayProgressControl,
                new Control[] {
                    refreshButton, syncViewComboBox,
                    addSyncViewButton, renameSyncViewButton, deleteSyncViewButton,
                    addSrcSyncViewRepoButton, removeSrcSyncViewRepoButton,
                    addDstSyncViewRepoButton, removeDstSyncViewRepoButton,
                    pushVisibleButton, pullVisibleButton,
                    showExcludedBranchesCheckButton, detailsTable.FilterEntry,
                    helpButton });
        }

        /// <summary>
        /// With LastChildFill off, no child stretches. Left-docked items line up in the order
        /// added, and helpButton, the first right-docked child, sits at the far right with the
        /// filter entry to its left.
        /// </summary>
        Panel CreateUserDefinedSyncViewsArea(FilterEntry filterEntry)
        {
            DockPanel panel = new DockPanel();
            panel.LastChildFill = false;
            panel.Margin = new Thickness(5);

            TextBlock userDefinedSyncViewsTextBlock = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.SyncViewsLabel));

            userDefinedSyncViewsTextBlock.VerticalAlignment = VerticalAlignment.Center;

            // Subscribed here, but the handler ignores events until isComboBoxEventsEnabled
            // becomes true.
            syncViewComboBox = ComboBoxes.CreateComboBox(false);
            eventExceptionsCatcher.SetSelectionChangedEvent(syncViewComboBox, SyncViewComboBox_SelectionChanged);
            syncViewComboBox.Width = 250;
            syncViewComboBox.Margin = new Thickness(5, 0, 0, 0);

            addSyncViewButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.New));
            eventExceptionsCatcher.SetClickEvent(addSyncViewButton, AddSyncViewButton_Click);
            addSyncViewButton.Margin = new Thickness(5, 0, 0, 0);

            renameSyncViewButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.Rename));
            eventExceptionsCatcher.SetClickEvent(renameSyncViewButton, RenameSyncViewButton_Click);
            renameSyncViewButton.Margin = new Thickness(5, 0, 0, 0);

            deleteSyncViewButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.Remove));
            eventExceptionsCatcher.SetClickEvent(deleteSyncViewButton, DeleteSyncViewButton_Click);
            deleteSyncViewButton.Margin = new Thickness(5, 0, 0, 0);

            // The three sync-view buttons share one width.
            UniformControlWidth.MakeUniformWidths(
                new Button[] {
                    addSyncViewButton, renameSyncViewButton, deleteSyncViewButton });

            helpButton = Buttons.CreateButton(PlasticImages.GetImage(PlasticImages.Name.Pencil16), PlasticLocalization.GetString(PlasticLocalization.Name.ClickForHelpCommand), 18);
            eventExceptionsCatcher.SetClickEvent(helpButton, HelpButton_Click);

            DockPanel.SetDock(userDefinedSyncViewsTextBlock, Dock.Left);
            DockPanel.SetDock(syncViewComboBox, Dock.Left);
            DockPanel.SetDock(addSyncViewButton, Dock.Left);
            DockPanel.SetDock(renameSyncViewButton, Dock.Left);
            DockPanel.SetDock(deleteSyncViewButton, Dock.Left);

            DockPanel.SetDock(filterEntry, Dock.Right);
            DockPanel.SetDock(helpButton, Dock.Right);

            panel.Children.Add(userDefinedSyncViewsTextBlock);
            panel.Children.Add(syncViewComboBox);
            panel.Children.Add(addSyncViewButton);
            panel.Children.Add(renameSyncViewButton);
            panel.Children.Add(deleteSyncViewButton);
            panel.Children.Add(helpButton);
            panel.Children.Add(filterEntry);

            return panel;
        }

        /// <summary>
        /// Builds the details toolbar; the refresh tooltip appends the refresh shortcut's display
        /// string in parentheses.
        /// </summary>
        Panel CreateSyncViewsDetailsArea()
        {
            refreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.StatusRefresh),
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton) +
                " (" + PlasticAvalonia.Ui.GetPlasticShortcut.ForRefresh().ToDisplayString() + ")",
                18);

            eventExceptionsCatcher.SetClickEvent(refreshButton, RefreshButton_Click);

            addSrcSyncViewRepoButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddRepoBranchToSync));

            ToolTip.SetTip(addSrcSyncViewRepoButton, PlasticLocalization.GetString(
                PlasticLocalization.Name.AddRepoBranchToSyncTooltip));

            eventExceptionsCatcher.SetClickEvent(addSrcSyncViewRepoButton, AddSrcSyncViewRepoButton_Click);

            removeSrcSyncViewRepoButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.RemoveRepoBranchFromSync));

            ToolTip.SetTip(removeSrcSyncViewRepoButton, PlasticLocalization.GetString(
                PlasticLocalization.Name.RemoveRepoBranchFromSyncTooltip));

            eventExceptionsCatcher.SetClickEvent(removeSrcSyncViewRepoButton, RemoveSrcSyncViewRepoButton_Click);

            addDstSyncViewRepoButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddDstRepoBranchToSync));

            ToolTip.SetTip(addDstSyncViewRepoButton, PlasticLocalization.GetString(
                PlasticLocalization.Name.AddDstRepoBranchToSyncTooltip));

            eventExceptionsCatcher.SetClickEvent(addDstSyncViewRepoButton, AddDstSyncViewRepoButton_Click);

            removeDstSyncViewRepoButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.RemoveDstRepoBranchFromSync));

            ToolTip.SetTip(removeDstSyncViewRepoButton, PlasticLocalization.GetString(
                PlasticLocalization.Name.RemoveDstRepoBranchFromSyncTooltip));

            eventExceptionsCatcher.SetClickEvent(removeDstSyncViewRepoButton, RemoveDstSyncViewRepoButton_Click);

            pushVisibleButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.PushVisibleButton));

            ToolTip.SetTip(pushVisibleButton, PlasticLocalization.GetString(
                PlasticLocalization.Name.PushVisibleTooltip));

            eventExceptionsCatcher.SetClickEvent(pushVisibleButton, PushVisibleButton_Click);

            pullVisibleButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.PullVisibleButton));

            ToolTip.SetTip(pullVisibleButton, PlasticLocalization.GetString(
                PlasticLocalization.Name.PullVisibleTooltip));

            eventExceptionsCatcher.SetClickEvent(pullVisibleButton, PullVisibleButton_Click);

            // The six details buttons share one width, separate from the header buttons.
            UniformControlWidth.MakeUniformWidths(
                new Button[] {
                    addSrcSyncViewRepoButton, removeSrcSyncViewRepoButton,
                    addDstSyncViewRepoButton, removeDstSyncViewRepoButton,
                    pushVisibleButton, pullVisibleButton
                });

            showExcludedBranchesCheckButton = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowAllBranches));

            eventExceptionsCatcher.SetClickEvent(showExcludedBranchesCheckButton, ShowExcludedBranchesCheckButton_Click);

            // The refresh button, the six action buttons and the checkbox sit in one horizontal
            // panel with 5 units between entries.
            Panel panel = EntriesPacker.CreateHPanel(5,
                refreshButton, addSrcSyncViewRepoButton, removeSrcSyncViewRepoButton,
                addDstSyncViewRepoButton, removeDstSyncViewRepoButton,
                pushVisibleButton, pullVisibleButton, showExcludedBranchesCheckButton);

            panel.Margin = new Thickness(5);

            return panel;
        }

        /// <summary>
        /// Built only when the table first asks for the empty state; the border draws a top line
        /// only.
        /// </summary>
        static Border CreateEmptyStatePanel()
        {
            EmptyStatePanel emptyStatePanel = new EmptyStatePanel(PlasticImages.GetImage(PlasticImages.Name.ReplicationLarge));

            emptyStatePanel.SetExplanationText(
                PlasticLocalization.GetString(PlasticLocalization.Name.EmptyStateReplication));

            return Borders.CreateBorder(emptyStatePanel, new Thickness(0, 1, 0, 0));
        }

        readonly Codice.Client.Common.WebApi.IPlasticWebRestApi mRestApi;

        readonly PlasticWindow mWindow;

        readonly GuiHelpEvents mGuiHelpEvents;

        /// <summary>
        /// Null until the first ShowEmptyStatePanel call, so EmptyStatePanel returns null before
        /// then.
        /// </summary>
        Border emptyStateBorderPanel;
        /// <summary>
        /// Both are assigned in BuildComponents and read by the IShowContentView callbacks to swap
        /// content.
        /// </summary>
        OverlayProgressControl mOverlayProgressControl;
        Panel mMainContentPanel;

        /// <summary>
        /// Created in the constructor; Run is called on each row selection change.
        /// </summary>
        readonly DelayedActionRunner mSelectionChangedRunner;
    }
}
