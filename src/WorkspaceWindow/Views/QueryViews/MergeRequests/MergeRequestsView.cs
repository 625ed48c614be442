/*
 * Shows the merge-request (review) list of a workspace in a Grid. Around the list it adds a
 * toolbar, a query panel, a filters panel, an optional details pane and a help panel.
 * FillMergeRequestsView runs the query from QueryPanel into MergeRequestsList. It calls back
 * through IShowContentView, and the view then swaps the content between the table and an
 * empty-state panel. mActivePreset records the sidebar preset currently applied. A preset is kept
 * only while the query is exactly "find reviews" and the filters still match it; otherwise the
 * view falls back to MergeRequests and asks IPresetSelector to clear the sidebar selection.
 * Row-selection changes reach the details pane only through a DelayedActionRunner. Dispose saves
 * the split-view layout and unhooks the event handlers registered during construction.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.LogWrapper;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.QueryViews.MergeRequests;
using PlasticGui.WorkspaceWindow.Update;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;
using AppUiFramework.Theme;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests
{
    internal class MergeRequestsView :
        Grid,
        IRefreshableView,
        IFocusableView,
        IQueryRefreshableView,
        ICodeReviewMenuOperations,
        MainMenu.IMainMenuActions,
        IGetFilter,
        IGetQueryText,
        FillMergeRequestsView.IShowContentView,
        FiltersPanel.IFilterableView,
        IDisposable,
        AppTheme.IChangeListener
    {
        /// <summary>
        /// Exposes the view's inner controls. EmptyStatePanel returns null until the first empty
        /// default result builds that panel.
        /// </summary>
        internal TreeDataGrid Table { get { return mMergeRequestsList.TreeDataGrid; } }
        internal Button AdvancedButton { get { return mAdvancedButton; } }
        internal Button NewMergeRequestButton { get { return mCreateMergeRequestButton; } }
        internal QueryPanel QueryArea { get { return mQueryArea; } }
        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }
        internal GuiHelp GuiHelp { get { return mGuiHelp; } }
        internal Panel CurrentContent { get { return mCurrentContent; } }
        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal FiltersPanel FiltersPanel { get { return mFiltersPanel; } }
        internal FilterEntry FilterEntry { get { return mFilterEntry; } }
        internal ToggleButton DetailsToggleButton { get { return mDetailsToggleButton; } }
        internal MergeRequestDetailsView DetailsView { get { return mDetailsView; } }

        /// <summary>
        /// Callback to the sidebar. The view calls it whenever it drops the active preset on its
        /// own, so the sidebar stops showing that preset as selected.
        /// </summary>
        internal interface IPresetSelector
        {
            void ClearPresetSelection();
        }

        /// <summary>
        /// Image height shared by the two preset-specific empty-state panels. The default
        /// empty-state panel does not use it.
        /// </summary>
        const double PRESET_EMPTY_STATE_IMAGE_HEIGHT = 60;

        internal MergeRequestsView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            GuiHelpEvents guiHelpEvents,
            ILaunchCodeReviewWindow mergeRequestWindowLauncher,
            NotifyStatusBar notifyStatusBar,
            IPresetSelector presetSelector,
            MergeRequestsSidebarPresetOperations.IUpdatePresetCounts updatePresetCounts,
            MergeRequestsSidebarPreset initialPreset)
        {
            // mActivePreset starts as the caller's preset, so the first fill at the end of the
            // constructor can apply it.
            mWkInfo = wkInfo;
            mWindow = window;
            mGuiHelpEvents = guiHelpEvents;
            mNotifyStatusBar = notifyStatusBar;
            mPresetSelector = presetSelector;
            mUpdatePresetCounts = updatePresetCounts;
            mActivePreset = initialPreset;

            mLaunchMergeRequestWindow = mergeRequestWindowLauncher;
            mGuiHelp = GuiHelp.ForPlastic();

            // The view itself is passed for all three constructor arguments. It implements the
            // filter, query-text and content-switching interfaces the filler calls back into.
            mFillMergeRequestsView = new FillMergeRequestsView(
                this,
                this,
                this);

            // Layout is read under the "MergeRequestsView" key, and Dispose saves under the same
            // key. The two strings must stay equal or saved settings are never read back.
            DetailsViewSettings.Data detailsViewSettings =
                DetailsViewSettings.GetDetailsViewSettings(
                    PlasticGuiConfig.GetConfigFile(),
                    "MergeRequestsView");

            // Must run before CodeReviewsOperations is built below, because mProgressControls is
            // only assigned inside BuildComponents. Moving this call later would pass null
            // progress controls.
            BuildComponents(
                mFillMergeRequestsView,
                detailsViewSettings);

            // Selection_SelectionChanged only calls Run on this runner, and
            // DelayedSelectionChanged is the callback it invokes. The details pane is therefore
            // never updated directly from the selection event.
            mDelayedActionRunner = new DelayedActionRunner(50, 150, DelayedSelectionChanged);

            mCodeReviewsOperations = new CodeReviewsOperations(
                wkInfo,
                window.WorkspacePanel.WorkspaceView,
                window.WorkspacePanel.WorkspaceView.Sidebar,
                mProgressControls,
                new Views.Update.UpdateReport(window),
                new Views.Merge.ApplyShelveReport(window),
                new Views.Update.ContinueWithPendingChangesQuestionerBuilder(
                    window, window.WorkspacePanel.WorkspaceView.Sidebar),
                new Views.Update.ShelvePendingChangesQuestionerBuilder(window),
                new Views.Update.ApplyShelveWithConflictsQuestionerBuilder(window),
                window.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                window.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                window.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                new Views.Update.EnableSwitchAndShelveFeature(
                    wkInfo, window.DialogHost));

            mMergeRequestsViewMenu = new MergeRequestsViewMenu(this);

            // The handler below watches Bounds so that a details pane saved as open is shown once
            // the view first gets a real size.
            mEventExceptionsCatcher.SetPropertyChangedEvent(
                this, MergeRequestsView_PropertyChanged);

            // The query history and the default query are loaded before the first fill, so that
            // fill runs the stored query rather than an empty one.
            mQueryArea.ReloadQueryHistory();
            mQueryArea.LoadDefaultQuery();

            // The first fill applies initialPreset. Later refreshes through Refresh always pass
            // MergeRequests.
            RefreshWithPreset(initialPreset);

            AppTheme.AddChangeListener(this);
        }

        /// <summary>
        /// MergeRequests is the "no preset" value. Choosing it restores the saved filters and query
        /// instead of applying a preset.
        /// </summary>
        internal void SwitchToPreset(MergeRequestsSidebarPreset preset)
        {
            if (preset == MergeRequestsSidebarPreset.MergeRequests)
            {
                RevertToSavedFilters();
                return;
            }

            ApplyPreset(preset);
        }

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
            Refresh();
        }

        /// <summary>
        /// Every action is disabled while a fill is running. Otherwise only Refresh is supported.
        /// </summary>
        bool MainMenu.IMainMenuActions.CanPerformAction(MainMenuAction action)
        {
            if (mFillMergeRequestsView.IsUpdating)
                return false;

            switch (action)
            {
                case MainMenuAction.Refresh:
                    return true;
            }

            return false;
        }

        Filter IGetFilter.Get()
        {
            return mFilterEntry.GetFilter();
        }

        void IGetFilter.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        string IGetQueryText.Get()
        {
            return mQueryArea.QueryValue;
        }

        void IRefreshableView.Refresh()
        {
            Refresh();
        }

        /// <summary>
        /// The working branch is stored first, so rows redrawn from it pick up the new branch. Only
        /// rows already realized in the grid are redrawn.
        /// </summary>
        internal void SetWorkingObject(BranchInfo branchInfo)
        {
            mFillMergeRequestsView.UpdateWorkingBranch(branchInfo);
            mMergeRequestsList.RedrawRealizedRows(branchInfo);
        }

        void FillMergeRequestsView.IShowContentView.ShowContentPanel()
        {
            ReplaceContent(mMergeRequestsList.TreeDataGrid);
        }

        /// <summary>
        /// The two preset panels are built on first use, cached, and shown without looking at
        /// areFiltersApplied. The default panel is reconfigured on every call. For example, with
        /// areFiltersApplied true it shows the "no results, consider resetting filters" text, shows
        /// the reset button and de-emphasizes the create action. With false it shows the
        /// getting-started text, hides the reset button and emphasizes create.
        /// </summary>
        void FillMergeRequestsView.IShowContentView.ShowEmptyStatePanel(bool areFiltersApplied)
        {
            if (mActivePreset == MergeRequestsSidebarPreset.NeedsMyReview)
            {
                if (mNeedsMyReviewEmptyStatePanel == null)
                    mNeedsMyReviewEmptyStatePanel = BuildNeedsMyReviewEmptyStatePanel();

                ReplaceContent(mNeedsMyReviewEmptyStatePanel);
                return;
            }

            if (mActivePreset == MergeRequestsSidebarPreset.OpenedByMe)
            {
                if (mOpenedByMeEmptyStatePanel == null)
                    mOpenedByMeEmptyStatePanel = BuildOpenedByMeEmptyStatePanel();

                ReplaceContent(mOpenedByMeEmptyStatePanel);
                return;
            }

            if (mEmptyStatePanel == null)
                mEmptyStatePanel = BuildDefaultEmptyStatePanel();

            mEmptyStatePanel.SetExplanationText(
                areFiltersApplied
                    ? PlasticLocalization.GetString(PlasticLocalization.Name.NoResultsConsiderResetFilters)
                    : PlasticLocalization.GetString(PlasticLocalization.Name.GetStartedWithPlasticReviews));
            mEmptyStatePanel.SetResetFiltersButtonVisibility(areFiltersApplied);
            mEmptyStatePanel.SetPrimaryActionEmphasized(!areFiltersApplied);
            ReplaceContent(mEmptyStatePanel);
        }

        void IFocusableView.Focus()
        {
            mMergeRequestsList.TreeDataGrid.FocusAsync();
        }

        /// <summary>
        /// Like Refresh, but it passes the object to select after the fill. The fill always uses
        /// the MergeRequests preset, even when ClearActivePresetIfQueryChanged keeps mActivePreset
        /// because the query is still "find reviews".
        /// </summary>
        void IQueryRefreshableView.RefreshAndSelect(RepObjectInfo objectToSelect)
        {
            mQueryArea.UpdateQuery();
            ClearActivePresetIfQueryChanged();

            mFillMergeRequestsView.FillView(
                mMergeRequestsList,
                mWkInfo,
                new List<object> { objectToSelect },
                mProgressControls,
                mGuiHelp,
                mGuiHelpEvents,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                MergeRequestsSidebarPreset.MergeRequests);

            // Sidebar counts are requested again after each fill started here, the same as in
            // RefreshWithPreset.
            MergeRequestsSidebarPresetOperations.RefreshCounts(mWkInfo, mUpdatePresetCounts);
        }

        int ICodeReviewMenuOperations.GetSelectedCount()
        {
            return mMergeRequestsList.GetSelectedRowsCount();
        }

        ReviewInfo ICodeReviewMenuOperations.GetSelectedReview()
        {
            return mMergeRequestsList.GetSelectedReview();
        }

        /// <summary>
        /// Each operation below acts on the repository and review of the current grid selection.
        /// CodeReviewsOperations gets no row count.
        /// </summary>
        void ICodeReviewMenuOperations.Open()
        {
            mCodeReviewsOperations.Open(
                mMergeRequestsList.GetSelectedRepository(),
                mMergeRequestsList.GetSelectedReview(),
                mLaunchMergeRequestWindow);
        }

        void ICodeReviewMenuOperations.Delete()
        {
            mCodeReviewsOperations.Delete(
                mMergeRequestsList.GetSelectedRepository(),
                mMergeRequestsList.GetSelectedReview());
        }

        void ICodeReviewMenuOperations.SwitchToBranch()
        {
            mCodeReviewsOperations.SwitchToBranch(
                mMergeRequestsList.GetSelectedRepository(),
                mMergeRequestsList.GetSelectedReview());
        }

        /// <summary>
        /// Changing filters by hand can break the active preset. When the preset's filters no
        /// longer match the current ones, the view drops to MergeRequests and clears the sidebar
        /// selection. UpdateView then re-applies the filters to the list without a new query.
        /// </summary>
        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
            if (mActivePreset != MergeRequestsSidebarPreset.MergeRequests &&
                !mFillMergeRequestsView.CurrentFiltersMatch(mActivePreset))
            {
                mActivePreset = MergeRequestsSidebarPreset.MergeRequests;
                mPresetSelector.ClearPresetSelection();
            }

            mFillMergeRequestsView.UpdateView(
                mMergeRequestsList,
                mFiltersPanel,
                null);
        }

        /// <summary>
        /// Checks whether the query was still the one the old date filter produced. If the user has
        /// since edited the query, they are asked before it is replaced. Returning false tells the
        /// filters panel the change was refused.
        /// </summary>
        bool FiltersPanel.IFilterableView.ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter)
        {
            string currentQuery = mQueryArea.QueryValue;
            string oldQuery = QueryConstants.BuildQueryFromLastActivityFilter(
                "find reviews", oldFilter);

            if (currentQuery != oldQuery &&
                !FilterWarningDialog.UserWantsToResetQueryAfterChangingDateFilter())
                return false;

            string newQuery = QueryConstants.BuildQueryFromLastActivityFilter(
                "find reviews", newFilter);
            mQueryArea.LoadQuery(newQuery);
            // The new query becomes the stored default for this view. RevertToSavedFilters and
            // later sessions read it back, and ResetFiltersClick clears it.
            ViewQueryStorer.Get(mWkInfo).SetDefaultQuery(ViewType.MergeRequestsView, newQuery);
            // Refresh runs ClearActivePresetIfQueryChanged. Any date query other than exactly
            // "find reviews" therefore also drops the active preset.
            Refresh();
            return true;
        }

        internal IFilterableTable GetFilterableTable()
        {
            return mMergeRequestsList;
        }

        /// <summary>
        /// The details pane's visibility and size are saved under the same key the constructor
        /// read.
        /// </summary>
        void IDisposable.Dispose()
        {
            DetailsViewSettings.SaveDetailsViewSettings(
                PlasticGuiConfig.GetConfigFile(),
                "MergeRequestsView",
                new DetailsViewSettings.Data(
                    mDetailsViewSplitView.IsSubViewVisible(),
                    mDetailsViewSplitView.GetSubviewSizePercent()));

            AppTheme.RemoveChangeListener(this);

            // Each handler registered in the constructor, BuildComponents and CreateButtonsArea is
            // unset here through the same catcher.
            mEventExceptionsCatcher.UnsetClickEvent(mAdvancedButton, AdvancedButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDetailsToggleButton, DetailsToggleButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.RemoveHandler(
                mCurrentContent, Control.ContextRequestedEvent, MergeRequestsList_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mMergeRequestsList.TreeDataGrid, MergeRequestsList_KeyDown);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mMergeRequestsList.TreeDataGrid, MergeRequestsList_DoubleTapped);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mMergeRequestsList.TreeDataGrid.RowSelection, Selection_SelectionChanged);
            mEventExceptionsCatcher.UnsetClickEvent(mHelpButton, HelpButton_Click);
            mEventExceptionsCatcher.UnsetPropertyChangedEvent(
                this, MergeRequestsView_PropertyChanged);

            mMergeRequestsViewMenu.Dispose();
            mFiltersPanel.Dispose();
            mMergeRequestsList.Dispose();
            mDetailsView.Dispose();
        }

        /// <summary>
        /// Only the details view repaints for a theme change. The view registered itself as a
        /// listener in the constructor and unregisters in Dispose.
        /// </summary>
        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            mDetailsView.RefreshThemeColors();
        }

        /// <summary>
        /// Refreshes with the typed query. UpdateQuery runs before the preset check, so that check
        /// compares the query value taken from the panel at this point.
        /// </summary>
        void Refresh()
        {
            mQueryArea.UpdateQuery();
            ClearActivePresetIfQueryChanged();

            RefreshWithPreset(MergeRequestsSidebarPreset.MergeRequests);
        }

        /// <summary>
        /// A preset is only valid over the base query. Example: active preset NeedsMyReview with
        /// query "find reviews" keeps the preset. With any other text, such as an added condition,
        /// the preset resets to MergeRequests and the sidebar selection is cleared.
        /// </summary>
        void ClearActivePresetIfQueryChanged()
        {
            if (mActivePreset == MergeRequestsSidebarPreset.MergeRequests)
                return;

            if (mQueryArea.QueryValue == "find reviews")
                return;

            mActivePreset = MergeRequestsSidebarPreset.MergeRequests;
            mPresetSelector.ClearPresetSelection();
        }

        /// <summary>
        /// Passes null as the selection, so no row is selected after the fill. Preset counts are
        /// refreshed after every fill.
        /// </summary>
        void RefreshWithPreset(MergeRequestsSidebarPreset preset)
        {
            mFillMergeRequestsView.FillView(
                mMergeRequestsList,
                mWkInfo,
                null,
                mProgressControls,
                mGuiHelp,
                mGuiHelpEvents,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                preset);

            MergeRequestsSidebarPresetOperations.RefreshCounts(mWkInfo, mUpdatePresetCounts);
        }

        /// <summary>
        /// Acts only on a Bounds change whose old value was null or empty, which is the moment the
        /// view first gets a size. Later resizes return early.
        /// </summary>
        void MergeRequestsView_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != Visual.BoundsProperty)
                return;

            if (e.OldValue != null && !((Rect)e.OldValue).IsEmpty())
                return;

            // IsChecked always has a value here because CreateButtonsArea sets it from a bool. A
            // subview that is already visible is not shown again.
            if (mDetailsToggleButton.IsChecked.Value && !mDetailsViewSplitView.IsSubViewVisible())
                ShowDetailsView();
        }

        void Selection_SelectionChanged(object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            mLog.Debug("MergeRequestsView.Selection_SelectionChanged invoked");
            mDelayedActionRunner.Run();
        }

        /// <summary>
        /// Does nothing while the details toggle is off. HideDetailsView already cleared the pane
        /// in that state.
        /// </summary>
        void DelayedSelectionChanged()
        {
            if (!mDetailsToggleButton.IsChecked.Value)
                return;

            try
            {
                // Exceptions from loading details go to ExceptionsHandler and do not propagate out
                // of this callback.
                UpdateDetailsViewInfo();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Details are shown only for exactly one selected row. Zero rows or two or more rows clear
        /// the pane.
        /// </summary>
        void UpdateDetailsViewInfo()
        {
            if (mMergeRequestsList.GetSelectedRowsCount() != 1)
            {
                mDetailsView.Clear();
                return;
            }

            mDetailsView.UpdateSelectedObject(
                mMergeRequestsList.GetSelectedRepository(),
                mMergeRequestsList.GetSelectedReview());
        }

        void DetailsToggleButton_Click(object sender, EventArgs args)
        {
            if (mDetailsToggleButton.IsChecked.Value)
            {
                ShowDetailsView();
                return;
            }

            HideDetailsView();
        }

        /// <summary>
        /// DelayedSelectionChanged is called directly so the pane fills at once for the current
        /// selection, without waiting for the next selection event.
        /// </summary>
        void ShowDetailsView()
        {
            mDetailsViewSplitView.ShowSubview();
            DelayedSelectionChanged();
        }

        /// <summary>
        /// Clearing on hide means a later show always reloads from the current selection.
        /// </summary>
        void HideDetailsView()
        {
            mDetailsViewSplitView.HideSubview();
            mDetailsView.Clear();
        }

        void MergeRequestsList_DoubleTapped(object sender, RoutedEventArgs args)
        {
            // The Open method is reached through an interface cast because it is implemented
            // explicitly.
            ProcessDataGridEvent.DoubleTapped(
                mMergeRequestsList.TreeDataGrid, ((ICodeReviewMenuOperations)this).Open, args);
        }

        /// <summary>
        /// The order is: reset the filters, load the base query into the panel, forget the stored
        /// default query, then refresh. Refresh then reads "find reviews" from the panel.
        /// </summary>
        void ResetFiltersClick()
        {
            mFillMergeRequestsView.ResetFilters(mWkInfo);
            mQueryArea.LoadQuery("find reviews");
            ViewQueryStorer.Get(mWkInfo).Reset(ViewType.MergeRequestsView);
            Refresh();
        }

        /// <summary>
        /// The handler is registered on mCurrentContent, not on the grid, so right-clicks on
        /// whichever panel is currently shown reach it.
        /// </summary>
        void MergeRequestsList_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                mMergeRequestsList.TreeDataGrid,
                mMergeRequestsViewMenu,
                (Control)sender,
                e);
        }

        void MergeRequestsList_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            // Keys the menu does not handle stay unhandled and keep routing.
            keyEvent.Handled = mMergeRequestsViewMenu.ProcessKeyEvent(keyEvent);
        }

        /// <summary>
        /// This is async void, so the try/catch is the only place an exception from the dialog or
        /// from creation can be caught. The handler is also called from the empty-state panels'
        /// create actions, with EventArgs.Empty.
        /// </summary>
        async void CreateMergeRequestButton_Click(object sender, EventArgs e)
        {
            try
            {
                RepositorySpec repSpec = PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo);
                BranchInfo sourceBranch = mFillMergeRequestsView.GetWorkingBranch();
                // With no repository spec or no working branch known yet, the click does nothing.
                if (repSpec == null || sourceBranch == null)
                    return;

                MergeRequestCreationData data = await CreateMergeRequestDialog
                    .CreateMergeRequestAsync(
                    mWindow,
                    mWkInfo,
                    repSpec,
                    sourceBranch,
                    mWindow.WorkspacePanel.WorkspaceView,
                    mGuiHelpEvents,
                    mLaunchMergeRequestWindow);

                // A null result from the dialog ends the click without creating anything.
                if (data == null)
                    return;

                CreateMergeRequest.Run(
                    mWkInfo,
                    repSpec,
                    data,
                    mWindow.WorkspacePanel.WorkspaceView,
                    mProgressControls,
                    mLaunchMergeRequestWindow);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void AdvancedButton_Click(object sender, EventArgs e)
        {
            mQueryArea.ChangeVisibility();
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        void HelpButton_Click(object sender, EventArgs args)
        {
            // Help gets the unfiltered row count, the filter text and the query, as well as the
            // help panel to show in.
            ShowHelp.ForQueryView(
                mWkInfo,
                mGuiHelp,
                ViewType.MergeRequestsView,
                mMergeRequestsList.GetUnfilteredCount(),
                mFilterEntry.GetText(),
                mQueryArea.QueryValue,
                mHelpPanel,
                true);
        }

        /// <summary>
        /// Builds every child control and assigns most of the fields used elsewhere. The
        /// constructor relies on mProgressControls, mQueryArea and mDetailsView being set when this
        /// returns.
        /// </summary>
        void BuildComponents(
            IGetRepositorySpec getRepositorySpec,
            DetailsViewSettings.Data detailsViewSettings)
        {
            // The list reads the working branch and reports content or emptiness through the
            // filler's members. The filler then calls back into ShowContentPanel or
            // ShowEmptyStatePanel.
            mMergeRequestsList = new MergeRequestsList(
                getRepositorySpec,
                mFillMergeRequestsView.GetWorkingBranch,
                mFillMergeRequestsView.ShowContentOrEmptyState);

            mEventExceptionsCatcher.SetKeyDownEvent(
                mMergeRequestsList.TreeDataGrid, MergeRequestsList_KeyDown);
            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mMergeRequestsList.TreeDataGrid, MergeRequestsList_DoubleTapped);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mMergeRequestsList.TreeDataGrid.RowSelection,
                Selection_SelectionChanged);

            // The repository spec is looked up once here and shared by the filters panel and the
            // details view.
            RepositorySpec repSpec = PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo);
            // The toolbar is built before the progress controls below, because those controls list
            // mRefreshButton, mAdvancedButton, mHelpButton and mFiltersPanel, which
            // CreateButtonsArea assigns.
            Control buttonsPanel = CreateButtonsArea(
                repSpec,
                mMergeRequestsList,
                detailsViewSettings.IsOpened);

            mQueryArea = new QueryPanel(
                mWkInfo,
                this,
                ViewType.MergeRequestsView,
                "find reviews");

            // mCurrentContent is the single slot whose child ReplaceContent swaps. It starts with
            // the grid. The transparent background lets the whole area receive pointer events,
            // including the context request handler below.
            mCurrentContent = new Panel();
            mCurrentContent.Background = Brushes.Transparent;
            mCurrentContent.Children.Add(mMergeRequestsList.TreeDataGrid);

            mEventExceptionsCatcher.AddHandler(
                mCurrentContent, Control.ContextRequestedEvent, MergeRequestsList_ContextRequested);

            mHelpPanel = HelpPanel.BuildForPlastic(
                ViewType.MergeRequestsView,
                BuildHelpActions(),
                PlasticLocalization.GetString(PlasticLocalization.Name.ViewIntroduction));

            // Rows from top to bottom are: toolbar, query panel, separator, the split view that
            // takes the remaining height, and the help panel.
            var gridView = new Grid();
            gridView.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            gridView.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            gridView.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            gridView.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            gridView.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            Panel separator = Separators.CreateHorizontalSeparator();

            // The progress overlay wraps the content slot, and the split view then hosts that
            // overlay as its main content.
            OverlayProgressControl progressControl =
                new OverlayProgressControl(mCurrentContent);

            mDetailsViewSplitView = new PlasticSplitView(progressControl);

            Grid.SetRow(buttonsPanel, 0);
            Grid.SetRow(mQueryArea, 1);
            Grid.SetRow(separator, 2);
            Grid.SetRow(mDetailsViewSplitView, 3);
            Grid.SetRow(mHelpPanel, 4);

            gridView.Children.Add(buttonsPanel);
            gridView.Children.Add(mQueryArea);
            gridView.Children.Add(separator);
            gridView.Children.Add(mDetailsViewSplitView);
            gridView.Children.Add(mHelpPanel);

            Children.Add(gridView);

            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar,
                progressControl,
                new Control[]
                {
                    mRefreshButton,
                    mAdvancedButton,
                    mHelpButton,
                    mQueryArea,
                    mFiltersPanel
                });

            mDetailsView = new MergeRequestDetailsView(
                mWkInfo, repSpec, mWindow, mLaunchMergeRequestWindow);
            // The details view becomes the split view's subview, using the width percent from the
            // saved settings.
            mDetailsViewSplitView.SetSubview(
                mDetailsView,
                detailsViewSettings.WidthPercent,
                351,
                -1);
        }

        /// <summary>
        /// The default empty state can reset filters through ResetFiltersClick and start a new
        /// merge request.
        /// </summary>
        EmptyStatePanel BuildDefaultEmptyStatePanel()
        {
            var panel = new EmptyStatePanel(
                ResetFiltersClick,
                PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo));
            panel.SetPrimaryAction(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateMergeRequestButton),
                () => CreateMergeRequestButton_Click(this, EventArgs.Empty));
            return panel;
        }

        /// <summary>
        /// Static because it uses no instance state. The action row is hidden, so this panel offers
        /// no buttons.
        /// </summary>
        static EmptyStatePanel BuildNeedsMyReviewEmptyStatePanel()
        {
            var panel = new EmptyStatePanel(PlasticImages.GetImage(
                PlasticImages.Name.BoldCheck, ThemeBrushes.Name.ListRowIconIdentifierBranch));
            panel.SetImageHeight(PRESET_EMPTY_STATE_IMAGE_HEIGHT);
            panel.SetTitle(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestsSidebarNoReviewsToReview));
            panel.SetExplanationText(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestsSidebarNoReviewsToReviewInfo));
            panel.SetCompactStyle();
            panel.SetActionRowVisibility(false);
            return panel;
        }

        /// <summary>
        /// Same look as the NeedsMyReview panel, but it keeps a create-merge-request action, so it
        /// is an instance method.
        /// </summary>
        EmptyStatePanel BuildOpenedByMeEmptyStatePanel()
        {
            var panel = new EmptyStatePanel(PlasticImages.GetImage(
                PlasticImages.Name.BoldCheck, ThemeBrushes.Name.ListRowIconIdentifierBranch));
            panel.SetImageHeight(PRESET_EMPTY_STATE_IMAGE_HEIGHT);
            panel.SetTitle(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestsSidebarNoReviewsOpened));
            panel.SetExplanationText(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestsSidebarNoReviewsOpenedInfo));
            panel.SetCompactStyle();
            panel.SetPrimaryAction(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateMergeRequestButton),
                () => CreateMergeRequestButton_Click(this, EventArgs.Empty));
            return panel;
        }

        Control CreateButtonsArea(
            RepositorySpec repSpec,
            IFilterableTable filterableTable,
            bool isDetailsViewOpened)
        {
            DockPanel buttonsArea = new DockPanel();
            buttonsArea.LastChildFill = false;
            buttonsArea.Margin = new Thickness(5);

            // The refresh tooltip appends the display form of the refresh shortcut in parentheses.
            mRefreshButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ImageRefreshGitRepository),
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton) +
                " (" + GetPlasticShortcut.ForRefresh().ToDisplayString() + ")",
                18);

            mRefreshButton.Margin = new Thickness(0, 0, 5, 0);
            mEventExceptionsCatcher.SetClickEvent(mRefreshButton, RefreshButton_Click);

            mCreateMergeRequestButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ImageNewMergeRequest),
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateMergeRequestButton),
                16);
            mCreateMergeRequestButton.Margin = new Thickness(0, 0, 10, 0);
            mEventExceptionsCatcher.SetClickEvent(
                mCreateMergeRequestButton, CreateMergeRequestButton_Click);

            // The filters panel is created here and not in BuildComponents, because it sits in the
            // toolbar's left group.
            mFiltersPanel = new FiltersPanel(wkInfo: mWkInfo,
                repSpec, PlasticGui.WorkspaceWindow.Filters.FilterableViewType.MergeRequestsView, this);

            mAdvancedButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AdvancedButton));

            mAdvancedButton.Margin = ControlBuilder.Margin.DefaultRight;
            mEventExceptionsCatcher.SetClickEvent(mAdvancedButton, AdvancedButton_Click);

            mDetailsToggleButton = ControlBuilder.Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DetailsViewButton));
            // The toggle starts in the saved state. The pane itself is shown later by the Bounds
            // handler.
            mDetailsToggleButton.IsChecked = isDetailsViewOpened;
            mEventExceptionsCatcher.SetClickEvent(mDetailsToggleButton, DetailsToggleButton_Click);

            // The filter entry filters the list directly and reports to this view through
            // IGetFilter.
            mFilterEntry = new FilterEntry(filterableTable, this);

            mFilterEntry.Watermark =
                PlasticLocalization.GetString(PlasticLocalization.Name.FilterMergeRequestsWatermark);

            mHelpButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ImageHelpModeOn),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpButton),
                18);

            mEventExceptionsCatcher.SetClickEvent(mHelpButton, HelpButton_Click);

            // Refresh, Create and Filters form the left group. Advanced, Details, the filter entry
            // and Help form the right group, which is possible because LastChildFill is off.
            buttonsArea.AddChildren(null, new Control[]
            {
                mRefreshButton, mCreateMergeRequestButton, mFiltersPanel
            }, null, new Control[]
            {
                mAdvancedButton, mDetailsToggleButton, mFilterEntry, mHelpButton
            }, null, DockPanelChildrenOrder.XamlOrder);

            return buttonsArea;
        }

        /// <summary>
        /// The introduction panel's "show query" action opens the query panel.
        /// </summary>
        Dictionary<HelpAction, Action> BuildHelpActions()
        {
            return new Dictionary<HelpAction, Action>
            {
                { HelpAction.ShowQuery, () => mQueryArea.Show() },
            };
        }

        /// <summary>
        /// mActivePreset is reset before the loaded-data check. If nothing has loaded yet, only the
        /// state changes and the next fill uses the saved filters.
        /// </summary>
        void RevertToSavedFilters()
        {
            if (mActivePreset == MergeRequestsSidebarPreset.MergeRequests)
                return;

            mActivePreset = MergeRequestsSidebarPreset.MergeRequests;

            if (!mFillMergeRequestsView.HasLoadedData)
                return;

            string baselineQuery = ViewQueryStorer.Get(mWkInfo).GetDefaultQuery(ViewType.MergeRequestsView);
            // A new fetch is needed only when the stored default query differs from the panel's
            // query. For example, a stored "find reviews" and a current "find reviews" give false,
            // and only the filters are reloaded over the data already loaded.
            bool mustRefetch = baselineQuery != mQueryArea.QueryValue;

            // When no fetch is needed the callback is null. Otherwise it loads the stored query
            // and runs a full MergeRequests fill.
            mFillMergeRequestsView.ReloadFiltersFromDisk(
                mWkInfo,
                mProgressControls,
                mMergeRequestsList,
                mFiltersPanel,
                mustRefetch
                    ? () =>
                    {
                        mQueryArea.LoadQuery(baselineQuery);
                        RefreshWithPreset(MergeRequestsSidebarPreset.MergeRequests);
                    }
                    : null);
        }

        /// <summary>
        /// Choosing the same preset again does nothing. A choice made while a fill is running is
        /// ignored without changing mActivePreset.
        /// </summary>
        void ApplyPreset(MergeRequestsSidebarPreset preset)
        {
            if (mActivePreset == preset)
                return;

            if (mFillMergeRequestsView.IsUpdating)
                return;

            mActivePreset = preset;

            // With the base query already loaded, the preset is applied to the loaded rows without
            // running the query again.
            if (mQueryArea.QueryValue == "find reviews" &&
                mFillMergeRequestsView.HasLoadedData)
            {
                mFillMergeRequestsView.ApplyPresetToCachedData(
                    preset,
                    mMergeRequestsList,
                    mFiltersPanel);
                return;
            }

            // Otherwise the query is reset to the base one and a full fill runs with the preset.
            mQueryArea.LoadQuery("find reviews");
            RefreshWithPreset(preset);
        }

        /// <summary>
        /// Showing the panel that is already present does nothing, which avoids clearing and
        /// re-adding the same control.
        /// </summary>
        void ReplaceContent(Control panel)
        {
            if (mCurrentContent.Children.Contains(panel))
                return;

            mCurrentContent.Children.Clear();
            mCurrentContent.Children.Add(panel);
        }

        ProgressControlsForViews mProgressControls;
        Button mRefreshButton;
        Button mCreateMergeRequestButton;
        Button mAdvancedButton;
        ToggleButton mDetailsToggleButton;
        FiltersPanel mFiltersPanel;
        Button mHelpButton;
        FilterEntry mFilterEntry;
        HelpPanel mHelpPanel;

        QueryPanel mQueryArea;
        MergeRequestsList mMergeRequestsList;
        Panel mCurrentContent;
        /// <summary>
        /// This field and the two preset panels below stay null until the first empty result that
        /// needs them.
        /// </summary>
        EmptyStatePanel mEmptyStatePanel;

        PlasticSplitView mDetailsViewSplitView;
        MergeRequestDetailsView mDetailsView;

        EmptyStatePanel mNeedsMyReviewEmptyStatePanel;
        EmptyStatePanel mOpenedByMeEmptyStatePanel;
        /// <summary>
        /// MergeRequests means no sidebar preset is active. Any other value stays active only while
        /// the query is "find reviews" and the filters match it.
        /// </summary>
        MergeRequestsSidebarPreset mActivePreset;

        readonly FillMergeRequestsView mFillMergeRequestsView;
        readonly MergeRequestsViewMenu mMergeRequestsViewMenu;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly CodeReviewsOperations mCodeReviewsOperations;
        readonly ILaunchCodeReviewWindow mLaunchMergeRequestWindow;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly DelayedActionRunner mDelayedActionRunner;
        readonly GuiHelp mGuiHelp;
        /// <summary>
        /// Every handler is registered through this catcher, and Dispose unsets each one through
        /// it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly PlasticWindow mWindow;
        readonly WorkspaceInfo mWkInfo;
        readonly IPresetSelector mPresetSelector;
        readonly MergeRequestsSidebarPresetOperations.IUpdatePresetCounts mUpdatePresetCounts;

        static readonly ILog mLog = LogManager.GetLogger("MergeRequestsView");
    }
}
