/*
 * Shows a workspace's code reviews as a queryable, filterable table inside an Avalonia grid. The
 * constructor builds a toolbar row, a query panel, a content area and a help panel.
 * FillMergeRequestsView runs the query and calls back into this view through its interfaces: it
 * reads the query text and filter, fills the table, and swaps between the table and an empty-state
 * panel. Menu, key, double-tap and context-menu input reaches ICodeReviewMenuOperations, which
 * hands the selected repository and review to CodeReviewsOperations. Date filter changes and
 * filter resets rewrite the query that ViewQueryStorer keeps as the view's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.LogWrapper;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;

using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.Update;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.MergeRequests;
using PlasticGui.WorkspaceWindow.Update.SwitchController;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.Ui;
using static PlasticAvalonia.WorkspaceWindow.Views.Filters.FiltersPanel;
using static PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests.FillMergeRequestsView;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests
{
    internal class CodeReviewsView : Grid,
        IRefreshableView,
        IFocusableView,
        IQueryRefreshableView,
        ICodeReviewMenuOperations,
        MainMenu.IMainMenuActions,
        IGetFilter,
        IGetQueryText,
        IShowContentView,
        IMergeRequestsList,
        IFilterableView,
        IDisposable
    {
        /// <summary>
        /// These properties expose the controls built in BuildComponents; they stay null until the
        /// constructor has run it.
        /// </summary>
        internal TreeDataGrid Table { get { return mCodeReviewsTable.Table; } }
        internal Button AdvancedButton { get { return mAdvancedButton; } }
        internal QueryPanel QueryArea { get { return mQueryArea; } }
        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }
        internal GuiHelp GuiHelp { get { return mGuiHelp; } }
        internal Panel CurrentContent { get { return mCurrentContent; } }
        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal FiltersPanel FiltersPanel { get { return mFiltersPanel; } }
        internal FilterEntry FilterEntry { get { return mFilterEntry; } }

        internal CodeReviewsView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            GuiHelpEvents guiHelpEvents,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            NotifyStatusBar notifyStatusBar)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mGuiHelpEvents = guiHelpEvents;
            mNotifyStatusBar = notifyStatusBar;
            mLaunchMergeRequestWindow = mergeRequestWindowLauncher;
            mGuiHelp = GuiHelp.ForPlastic();

            // The same instance is passed three times, so the filler calls back into this view
            // through interfaces it implements. It must exist before BuildComponents, which uses
            // it as the repository-spec source and as the table's content-or-empty-state callback.
            mFillMergeRequestsView = new FillMergeRequestsView(
                this, this, this);

            BuildComponents(mFillMergeRequestsView);

            // This has to come after BuildComponents, because mProgressControls is only assigned
            // at the end of that method.
            mCodeReviewsOperations = new CodeReviewsOperations(
                wkInfo,
                window.WorkspacePanel.WorkspaceView, window.WorkspacePanel.WorkspaceView.Sidebar, mProgressControls,
                new UpdateReport(window), new ApplyShelveReport(window),
                new ContinueWithPendingChangesQuestionerBuilder(
                    window, window.WorkspacePanel.WorkspaceView.Sidebar),
                new ShelvePendingChangesQuestionerBuilder(window),
                new ApplyShelveWithConflictsQuestionerBuilder(window),
                window.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                window.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                window.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                new EnableSwitchAndShelveFeature(wkInfo, window.DialogHost));

            mMergeRequestsViewMenu = new MergeRequestsViewMenu(this);

            // History is reloaded and the default query loaded before the first Refresh, which
            // runs whatever query text the panel then holds.
            mQueryArea.ReloadQueryHistory();
            mQueryArea.LoadDefaultQuery();

            Refresh();
        }

        /// <summary>
        /// Refresh is the only main-menu action this view handles; any other action is ignored.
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
            Refresh();
        }

        bool MainMenu.IMainMenuActions.CanPerformAction(MainMenuAction action)
        {
            // While a fill is in progress every action is disabled, so the menu cannot start a
            // second refresh on top of a running one.
            if (mFillMergeRequestsView.IsUpdating)
                return false;

            switch (action)
            {
                case MainMenuAction.Refresh:
                    return true;
                default:
                    return false;
            }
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

        /// <summary>
        /// Shows the table, or leaves it in place if it is already the visible content.
        /// </summary>
        void IShowContentView.ShowContentPanel()
        {
            ReplaceContent(mCodeReviewsTable.Table);
        }

        void IShowContentView.ShowEmptyStatePanel(bool areFiltersApplied)
        {
            // With filters applied an empty result reads as "no results found" and offers the
            // reset button. Without filters it reads as "no merge requests yet" and hides that
            // button.
            mEmptyStatePanel.SetExplanationText(areFiltersApplied ?
                PlasticLocalization.GetString(PlasticLocalization.Name.NoResultsFound) :
                PlasticLocalization.GetString(PlasticLocalization.Name.NoMergeRequestsYet));

            mEmptyStatePanel.SetResetFiltersButtonVisibility(areFiltersApplied);

            ReplaceContent(mEmptyStatePanel);
        }

        void IMergeRequestsList.Fill(
            IList<object> reviews,
            List<object> reviewsToSelect,
            Filter filter)
        {
            // The filter string goes along with the rows, so the table can apply the current text
            // filter while restoring the selection.
            mCodeReviewsTable.FillEntriesAndSelectRows(
                reviews, reviewsToSelect, filter.FilterString);
        }

        void IRefreshableView.Refresh()
        {
            Refresh();
        }

        void IFocusableView.Focus()
        {
            mCodeReviewsTable.Table.FocusAsync();
        }

        /// <summary>
        /// Works like Refresh, but passes a one-element list so the given object is selected once
        /// the rows are filled.
        /// </summary>
        void IQueryRefreshableView.RefreshAndSelect(RepObjectInfo objectToSelect)
        {
            mQueryArea.UpdateQuery();

            mFillMergeRequestsView.FillView(
                this,
                mWkInfo,
                new List<object> {objectToSelect},
                mProgressControls,
                mGuiHelp,
                mGuiHelpEvents,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                MergeRequestsSidebarPreset.None);
        }

        int ICodeReviewMenuOperations.GetSelectedCount()
        {
            return mCodeReviewsTable.GetSelectedRowsCount();
        }

        ReviewInfo ICodeReviewMenuOperations.GetSelectedReview()
        {
            // Returns the selected row as a ReviewInfo through the shared query-view selection
            // helper. The Open, Delete and SwitchToBranch handlers below use the same helper.
            return QueryViewTableSelection.GetSelectedInfo<ReviewInfo>(mCodeReviewsTable);
        }

        void ICodeReviewMenuOperations.Open()
        {
            // Each operation pairs the selected review with the repository the filler reports for
            // that row, not with the workspace's own repository.
            mCodeReviewsOperations.Open(
                QueryViewTableSelection.GetSelectedRepository(mCodeReviewsTable, mFillMergeRequestsView),
                QueryViewTableSelection.GetSelectedInfo<ReviewInfo>(mCodeReviewsTable),
                mLaunchMergeRequestWindow);
        }

        void ICodeReviewMenuOperations.Delete()
        {
            mCodeReviewsOperations.Delete(
                QueryViewTableSelection.GetSelectedRepository(mCodeReviewsTable, mFillMergeRequestsView),
                QueryViewTableSelection.GetSelectedInfo<ReviewInfo>(mCodeReviewsTable));
        }

        void ICodeReviewMenuOperations.SwitchToBranch()
        {
            mCodeReviewsOperations.SwitchToBranch(
                QueryViewTableSelection.GetSelectedRepository(mCodeReviewsTable, mFillMergeRequestsView),
                QueryViewTableSelection.GetSelectedInfo<ReviewInfo>(mCodeReviewsTable));
        }

        /// <summary>
        /// Unlike Refresh, this does not update the query or call FillView. It asks the filler to
        /// update the view from the filters panel state.
        /// </summary>
        void IFilterableView.ApplyFilter(bool bRefreshView)
        {
            mFillMergeRequestsView.UpdateView(
                this,
                mFiltersPanel,
                null);
        }

        bool IFilterableView.ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter)
        {
            // The user is only asked when the query differs from the one the old date filter would
            // have produced, meaning it was edited by hand. For example, if the query is the "find
            // reviews" text built for the old filter, no dialog appears. Any extra hand-written
            // condition brings up the warning, and declining returns false with the query left
            // unchanged.
            if (mQueryArea.QueryValue !=
                QueryConstants.BuildQueryFromLastActivityFilter(
                    "find reviews", oldFilter) &&
                !FilterWarningDialog.UserWantsToResetQueryAfterChangingDateFilter())
                return false;

            string query = QueryConstants.BuildQueryFromLastActivityFilter(
                "find reviews", newFilter);
            mQueryArea.LoadQuery(query);

            // The new query becomes the stored default for the reviews view, so it outlives this
            // view instance.
            ViewQueryStorer.Get(mWkInfo).SetDefaultQuery(ViewType.ReviewsView, query);

            Refresh();
            return true;
        }

        internal IFilterableTable GetFilterableTable()
        {
            return mCodeReviewsTable;
        }

        /// <summary>
        /// Detaches each of the six handlers registered in BuildComponents and CreateButtonsArea
        /// through the same catcher, then disposes the menu, table and filters panel.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mAdvancedButton, AdvancedButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.RemoveHandler(
                mCurrentContent, ContextRequestedEvent, CodeReviewsTable_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mCodeReviewsTable.Table, CodeReviewsTable_KeyDown);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mCodeReviewsTable.Table, CodeReviewsTable_DoubleTapped);
            mEventExceptionsCatcher.UnsetClickEvent(mHelpButton, HelpButton_Click);

            mMergeRequestsViewMenu.Dispose();
            mCodeReviewsTable.Dispose();
            mFiltersPanel.Dispose();
        }

        void Refresh()
        {
            // The query panel is updated before the fill, presumably so the filler reads the
            // current query text through IGetQueryText.
            mQueryArea.UpdateQuery();

            mFillMergeRequestsView.FillView(
                this,
                mWkInfo,
                null,
                mProgressControls,
                mGuiHelp,
                mGuiHelpEvents,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                MergeRequestsSidebarPreset.None);
        }

        /// <summary>
        /// Double-tap on the table opens the review through the same path as the menu's Open
        /// action.
        /// </summary>
        void CodeReviewsTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mCodeReviewsTable.Table,
                ((ICodeReviewMenuOperations)this).Open,
                args);
        }

        /// <summary>
        /// Clears the filler's filters, restores the plain "find reviews" query, resets the stored
        /// default for the view, and re-runs the query. The empty-state panel's reset button calls
        /// this.
        /// </summary>
        void ResetFiltersClick()
        {
            mFillMergeRequestsView.ResetFilters(mWkInfo);

            mQueryArea.LoadQuery("find reviews");

            ViewQueryStorer.Get(mWkInfo).Reset(ViewType.ReviewsView);

            Refresh();
        }

        /// <summary>
        /// The handler is attached to the content container rather than to the table, so it stays
        /// attached while the table and the empty-state panel are swapped in and out.
        /// </summary>
        void CodeReviewsTable_ContextRequested(object sender, Avalonia.Controls.ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                mCodeReviewsTable.Table,
                mMergeRequestsViewMenu,
                (Control)sender,
                e);
        }

        void CodeReviewsTable_KeyDown(object sender, Avalonia.Input.KeyEventArgs keyEvent)
        {
            // Keys the menu does not consume are left unhandled, so they keep routing to other
            // handlers.
            keyEvent.Handled =
                mMergeRequestsViewMenu.ProcessKeyEvent(keyEvent);
        }

        void AdvancedButton_Click(object sender, EventArgs e)
        {
            // Toggles the advanced query panel between shown and hidden.
            mQueryArea.ChangeVisibility();
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        void HelpButton_Click(object sender, EventArgs args)
        {
            // The help panel receives the table's unfiltered row count, the filter text and the
            // query text, so its hints can reflect the view's current state.
            ShowHelp.ForQueryView(
                mWkInfo,
                mGuiHelp,
                PlasticGui.ViewType.ReviewsView,
                mCodeReviewsTable.GetUnfilteredCount(),
                mFilterEntry.GetText(),
                mQueryArea.QueryValue,
                mHelpPanel,
                true);
        }

        void ReplaceContent(Control panel)
        {
            // The container holds one child at a time. This early return keeps a panel that is
            // already shown from being removed and re-added.
            if (mCurrentContent.Children.Contains(panel))
                return;

            mCurrentContent.Children.Clear();
            mCurrentContent.Children.Add(panel);
        }

        void BuildComponents(IGetRepositorySpec getRepositorySpec)
        {
            // The table's render, search, comparer and filter functions all resolve repositories
            // through getRepositorySpec, which the constructor sets to the filler.
            mCodeReviewsTable = new PlasticTable<object>(
                QueryViewTableDefinition.BuildColumns(PlasticGui.ViewType.ReviewsView),
                CodeReviewsTableDefinition.BuildCellRenderFunction(getRepositorySpec),
                QueryViewTableDefinition.BuildSearchValueFunction(
                    getRepositorySpec, PlasticLocalization.GetString(PlasticLocalization.Name.Branch)),
                EqualityComparer<object>.Default,
                QueryViewTableDefinition.BuildColumnComparers(PlasticGui.ViewType.ReviewsView, getRepositorySpec),
                QueryViewTableDefinition.BuildFilterFunction(getRepositorySpec),
                1,
                PlasticLocalization.GetString(PlasticLocalization.Name.NoReviewsMessage),
                false,
                "CodeReviewsTable",
                new Thickness(0, 1, 0, 0),
                mFillMergeRequestsView.ShowContentOrEmptyState);

            mEventExceptionsCatcher.SetKeyDownEvent(mCodeReviewsTable.Table, CodeReviewsTable_KeyDown);
            mEventExceptionsCatcher.SetDoubleTappedEvent(mCodeReviewsTable.Table, CodeReviewsTable_DoubleTapped);

            RepositorySpec repSpec = PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo);

            // CreateButtonsArea assigns the refresh, advanced and help buttons, the filters panel
            // and the filter entry. It must run before mProgressControls is built at the end of
            // this method, which lists those controls.
            Control buttonsArea = CreateButtonsArea(repSpec, mCodeReviewsTable);

            mQueryArea = new QueryPanel(mWkInfo, this, ViewType.ReviewsView, "find reviews");

            // The transparent background lets the container itself be hit-tested, so context
            // requests on its empty parts also reach the handler.
            mCurrentContent = new Panel();
            mCurrentContent.Background = Brushes.Transparent;
            mCurrentContent.Children.Add(mCodeReviewsTable.Table);
            mEventExceptionsCatcher.AddHandler(
                mCurrentContent, ContextRequestedEvent, CodeReviewsTable_ContextRequested);

            mEmptyStatePanel = new EmptyStatePanel(ResetFiltersClick, repSpec);

            mHelpPanel = HelpPanel.BuildForPlastic(
                ViewType.ReviewsView, BuildHelpActions(),
                PlasticLocalization.GetString(PlasticLocalization.Name.ClickHereForHelp));

            // Rows from top to bottom hold the toolbar, the query panel, the star-sized content
            // area and the help panel. Only the content row stretches.
            Grid contentArea = new Grid();
            contentArea.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            contentArea.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            contentArea.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            contentArea.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            // The overlay wraps the content container, so progress is drawn over the table or
            // empty-state panel rather than over the toolbar.
            OverlayProgressControl overlayProgressControl = new OverlayProgressControl(mCurrentContent);

            Grid.SetRow(buttonsArea, 0);
            Grid.SetRow(mQueryArea, 1);
            Grid.SetRow(overlayProgressControl, 2);
            Grid.SetRow(mHelpPanel, 3);

            contentArea.Children.Add(buttonsArea);
            contentArea.Children.Add(mQueryArea);
            contentArea.Children.Add(overlayProgressControl);
            contentArea.Children.Add(mHelpPanel);

            base.Children.Add(contentArea);

            // The progress controls report to the status bar and the overlay. The listed controls
            // are the toolbar and query inputs that the progress logic handles during a fill.
            mProgressControls = new ProgressControlsForViews(mNotifyStatusBar, overlayProgressControl,
                new Control[]
                {
                    mRefreshButton,
                    mAdvancedButton,
                    mHelpButton,
                    mQueryArea,
                    mFiltersPanel,
                });
        }

        Control CreateButtonsArea(RepositorySpec repSpec, IFilterableTable filterableTable)
        {
            DockPanel buttonsArea = new DockPanel();
            // With LastChildFill off, no toolbar group is stretched over the remaining width.
            buttonsArea.LastChildFill = false;
            buttonsArea.Margin = new Thickness(5);

            // The tooltip text is the localized "Refresh" label followed by the shortcut's display
            // string in parentheses.
            mRefreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Refresh),
                PlasticLocalization.GetString(PlasticLocalization.Name.Refresh) + " (" + GetPlasticShortcut.ForRefresh().ToDisplayString() + ")",
                18);
            // The right margin separates the refresh button from the filters panel next to it.
            mRefreshButton.Margin = new Thickness(0, 0, 10, 0);

            mEventExceptionsCatcher.SetClickEvent(mRefreshButton, RefreshButton_Click);

            mFiltersPanel = new FiltersPanel(
                mWkInfo, repSpec, PlasticGui.WorkspaceWindow.Filters.FilterableViewType.CodeReviews, this);

            mAdvancedButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AdvancedFind));
            mEventExceptionsCatcher.SetClickEvent(mAdvancedButton, AdvancedButton_Click);

            // The filter entry filters the table passed in through IFilterableTable, which here is
            // the code reviews table itself.
            mFilterEntry = new FilterEntry(filterableTable, this);
            mFilterEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.SmartFilteringWatermarkText);

            mHelpButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Help),
                PlasticLocalization.GetString(PlasticLocalization.Name.Help),
                18);
            mEventExceptionsCatcher.SetClickEvent(mHelpButton, HelpButton_Click);

            // The refresh button and filters panel form one group, and the advanced, filter and
            // help controls form another. The null slots are passed as they stand.
            buttonsArea.AddChildren(
                null,
                new Control[] {mRefreshButton, mFiltersPanel},
                null,
                new Control[] {mAdvancedButton, mFilterEntry, mHelpButton});

            return buttonsArea;
        }

        /// <summary>
        /// Maps the help panel's find-query action to showing the query panel. No other help action
        /// gets a handler here.
        /// </summary>
        Dictionary<HelpAction, Action> BuildHelpActions()
        {
            return new Dictionary<HelpAction, Action>()
            {
                {HelpAction.FindQuery, ()=> mQueryArea.Show() },
            };
        }

        static readonly ILog mLog = LogManager.GetLogger("CodeReviewsView");

        /// <summary>
        /// The fields from here to mEmptyStatePanel are assigned during BuildComponents and
        /// CreateButtonsArea, not at declaration.
        /// </summary>
        PlasticTable<object> mCodeReviewsTable;
        ProgressControlsForViews mProgressControls;
        Button mRefreshButton;
        Button mAdvancedButton;
        FiltersPanel mFiltersPanel;
        Button mHelpButton;
        FilterEntry mFilterEntry;
        HelpPanel mHelpPanel;
        QueryPanel mQueryArea;
        /// <summary>
        /// Holds either the table or the empty-state panel, switched by ReplaceContent.
        /// </summary>
        Panel mCurrentContent;
        EmptyStatePanel mEmptyStatePanel;

        readonly FillMergeRequestsView mFillMergeRequestsView;
        readonly MergeRequestsViewMenu mMergeRequestsViewMenu;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly CodeReviewsOperations mCodeReviewsOperations;
        readonly MergeRequestWindowLauncher mLaunchMergeRequestWindow;
        /// <summary>
        /// Created at declaration so it already exists when the constructor wires events in
        /// BuildComponents.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly GuiHelp mGuiHelp;
        readonly PlasticWindow mWindow;
        readonly WorkspaceInfo mWkInfo;
    }
}
