/*
 * Shows the code reviews of the workspace's repository as a query-driven table with a button row,
 * a query panel, a content area and a help panel. Loading is handed to FillCodeReviewsView, which
 * reads the query and filter text back through this view and calls ShowContentPanel or
 * ShowEmptyStatePanel to choose between the table and an empty-state panel. Context-menu requests,
 * shortcuts and double taps go to CodeReviewsViewMenu, which calls back through
 * ICodeReviewMenuOperations, and Open and Delete act on the selected rows through
 * CodeReviewsOperations. Construction must follow a set order (fields, then BuildComponents, then
 * operations), and Dispose detaches every handler registered during construction.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.CM.Common;
using Codice.LogWrapper;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;
using AppUiFramework.Menu;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.CodeReview;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.CodeReviews;
using PlasticGui.WorkspaceWindow.Filters;
using Queries = PlasticGui.WorkspaceWindow.QueryViews;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.CodeReviews
{
    /// <summary>
    /// The many interfaces give each collaborator (main menu, filters panel, fill logic, context
    /// menu) a narrow handle on this one control; several are implemented explicitly, so they are
    /// only reachable through the interface.
    /// </summary>
    internal class CodeReviewsView :
        Grid,
        IRefreshableView,
        IFocusableView,
        IQueryRefreshableView,
        ICodeReviewMenuOperations,
        MainMenu.IMainMenuActions,
        Queries.IGetFilterText,
        Queries.IGetQueryText,
        FillCodeReviewsView.IShowContentView,
        FiltersPanel.IFilterableView,
        IDisposable
    {
        internal TreeDataGrid Table { get { return mCodeReviewsTable.Table; } }
        internal Button AdvancedButton { get { return mAdvancedButton; } }
        internal QueryPanel QueryArea { get { return mQueryArea; } }
        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }
        internal GuiHelp GuiHelp { get { return mGuiHelp; } }
        internal Panel CurrentContent { get { return mCurrentContent; } }
        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal FiltersPanel FiltersPanel { get { return mFiltersPanel; } }
        internal FilterEntry FilterEntry { get { return mFilterEntry; } }

        /// <summary>
        /// Order matters: mWkInfo and mNotifyStatusBar are read inside BuildComponents, and
        /// mFillCodeReviewsView must exist before it because the table is given its
        /// ShowContentOrEmptyState callback.
        /// </summary>
        internal CodeReviewsView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            NotifyStatusBar notifyStatusBar)
        {
            mWkInfo = wkInfo;
            mGuiHelpEvents = guiHelpEvents;
            mNotifyStatusBar = notifyStatusBar;

            mLaunchCodeReviewWindow = CodeReviewWindowLauncher.Create(window, guiHelpEvents, openedCodeReviewWindows);
            mGuiHelp = GuiHelp.ForPlastic();
            // This view is passed for all three of the fill helper's constructor arguments.
            mFillCodeReviewsView = new FillCodeReviewsView(this, this, this);

            BuildComponents(mFillCodeReviewsView);

            // Must follow BuildComponents, because mProgressControls is only assigned there and
            // would otherwise be passed as null.
            mCodeReviewsOperations = new CodeReviewsOperations(
                wkInfo,
                window.WorkspacePanel.WorkspaceView,
                mProgressControls);

            mCodeReviewsViewMenu = new CodeReviewsViewMenu(this);
            // History and the default query are loaded before the first Refresh, so the initial
            // fill runs the stored default query rather than an empty one.
            mQueryArea.ReloadQueryHistory();
            mQueryArea.LoadDefaultQuery();
            Refresh();
        }

        void MainMenu.IMainMenuActions.PerformAction(MainMenuAction action)
        {
            if (action == MainMenuAction.CodeReviews_Refresh)
                RefreshAction();
        }

        /// <summary>
        /// Nothing is offered while a fill is in progress, which keeps a second refresh from
        /// starting over a running one; otherwise only CodeReviews_Refresh is supported.
        /// </summary>
        bool MainMenu.IMainMenuActions.CanPerformAction(MainMenuAction action)
        {
            if (mFillCodeReviewsView.IsUpdating)
                return false;

            if (action == MainMenuAction.CodeReviews_Refresh)
                return true;

            return false;
        }

        string Queries.IGetFilterText.Get()
        {
            return mFilterEntry.GetText();
        }

        void Queries.IGetFilterText.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        string Queries.IGetQueryText.Get()
        {
            return mQueryArea.QueryValue;
        }

        void FillCodeReviewsView.IShowContentView.ShowContentPanel()
        {
            ReplaceContent(mCodeReviewsTable.Table);
        }

        /// <summary>
        /// Sets the text and the reset-button visibility before swapping the panel in, so it never
        /// appears with stale content.
        /// </summary>
        void FillCodeReviewsView.IShowContentView.ShowEmptyStatePanel(
            string explanationText,
            bool showResetFilterButton)
        {
            mEmptyStatePanel.SetExplanationText(explanationText);
            mEmptyStatePanel.SetResetFiltersButtonVisibility(showResetFilterButton);
            ReplaceContent(mEmptyStatePanel);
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
        /// Same steps as Refresh, except the fill is given a one-item list so that object is
        /// selected once the rows load.
        /// </summary>
        void IQueryRefreshableView.RefreshAndSelect(RepObjectInfo objectToSelect)
        {
            mQueryArea.UpdateQuery();
            mFillCodeReviewsView.FillView(
                mCodeReviewsTable,
                mWkInfo,
                new List<object> { objectToSelect },
                mProgressControls,
                mGuiHelp,
                mGuiHelpEvents,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea);
        }

        int ICodeReviewMenuOperations.GetSelectedCount()
        {
            return mCodeReviewsTable.GetSelectedRowsCount();
        }

        void ICodeReviewMenuOperations.Open()
        {
            mCodeReviewsOperations.Open(
                QueryViewTableSelection.GetSelectedRepository(mCodeReviewsTable, mFillCodeReviewsView),
                QueryViewTableSelection.GetSelectedInfo<ReviewInfo>(mCodeReviewsTable),
                mLaunchCodeReviewWindow);
        }

        void ICodeReviewMenuOperations.Delete()
        {
            mCodeReviewsOperations.Delete(
                QueryViewTableSelection.GetSelectedRepository(mCodeReviewsTable, mFillCodeReviewsView),
                QueryViewTableSelection.GetSelectedInfo<ReviewInfo>(mCodeReviewsTable));
        }

        /// <summary>
        /// Re-applies the filters panel to the table through UpdateView; unlike Refresh it doesn't
        /// call UpdateQuery or FillView.
        /// </summary>
        void FiltersPanel.IFilterableView.ApplyFilter()
        {
            mFillCodeReviewsView.UpdateView(mCodeReviewsTable, mFiltersPanel, null);
        }

        /// <summary>
        /// A date-filter change rewrites the query. If the current query differs from the one the
        /// old filter would have produced, the user has edited it, so they are asked first, and
        /// false is returned when they decline, leaving the query and stored default untouched.
        /// Otherwise the query built from the new filter is loaded, saved as this view's default
        /// for the workspace, and run.
        /// </summary>
        bool FiltersPanel.IFilterableView.ApplyDateFilter(Codice.Client.BaseCommands.LayoutFilters.DateFilter oldFilter, Codice.Client.BaseCommands.LayoutFilters.DateFilter newFilter)
        {
            string query = "find reviews";

            if (mQueryArea.QueryValue != QueryConstants.BuildQueryFromLastActivityFilter(query, oldFilter))
            {
                if (!FilterWarningDialog.UserWantsToResetQueryAfterChangingDateFilter())
                {
                    return false;
                }
            }

            string defaultQuery = QueryConstants.BuildQueryFromLastActivityFilter(query, newFilter);

            mQueryArea.LoadQuery(defaultQuery);

            ViewQueryStorer.Get(mWkInfo).SetDefaultQuery(ViewType.CodeReviewsView, defaultQuery);

            Refresh();
            return true;
        }

        internal IFilterableTable GetFilterableTable()
        {
            return mCodeReviewsTable;
        }

        /// <summary>
        /// Each handler is removed with the same method and mEventsTranslator it was registered
        /// with in BuildComponents or CreateButtonsArea, so the removal matches the registration.
        /// </summary>
        void IDisposable.Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(mAdvancedButton, AdvancedButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click, mEventsTranslator);
            EventExceptionsCatcher.RemoveHandler(mCurrentContent, Control.ContextRequestedEvent, CodeReviewsTable_ContextRequested, mEventsTranslator);
            EventExceptionsCatcher.UnsetKeyDownEvent(mCodeReviewsTable.Table, CodeReviewsTable_KeyDown, mEventsTranslator);
            EventExceptionsCatcher.UnsetDoubleTappedEvent(mCodeReviewsTable.Table, CodeReviewsTable_DoubleTapped, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mHelpButton, HelpButton_Click, mEventsTranslator);

            mCodeReviewsViewMenu.Dispose();
            mCodeReviewsTable.Dispose();
            mFiltersPanel.Dispose();
        }

        /// <summary>
        /// UpdateQuery runs before FillView so the query panel's current text is settled before the
        /// fill reads it; null means no row is selected afterwards.
        /// </summary>
        void Refresh()
        {
            mQueryArea.UpdateQuery();

            mFillCodeReviewsView.FillView(
                mCodeReviewsTable,
                mWkInfo,
                null,
                mProgressControls,
                mGuiHelp,
                mGuiHelpEvents,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea);
        }

        /// <summary>
        /// Reuses the Open menu operation, so a double tap and the menu act on the same selection.
        /// </summary>
        void CodeReviewsTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mCodeReviewsTable.Table,
                ((ICodeReviewMenuOperations)this).Open,
                args);
        }

        /// <summary>
        /// Called by the empty-state panel's reset button: clears filters, restores the plain "find
        /// reviews" query, drops the stored default query for this view and reloads.
        /// </summary>
        void ResetFiltersClick()
        {
            mFillCodeReviewsView.ResetFilters(mWkInfo);
            mQueryArea.LoadQuery("find reviews");
            ViewQueryStorer.Get(mWkInfo).Reset(ViewType.CodeReviewsView);
            Refresh();
        }

        void CodeReviewsTable_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                mCodeReviewsTable.Table,
                mCodeReviewsViewMenu,
                (Control)sender,
                e);
        }

        /// <summary>
        /// Marks the key handled only when the menu consumed it as a shortcut, so other keys keep
        /// their normal table handling.
        /// </summary>
        void CodeReviewsTable_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            keyEvent.Handled = mCodeReviewsViewMenu.ProcessKeyEvent(keyEvent);
        }

        void AdvancedButton_Click(object sender, System.EventArgs e)
        {
            mQueryArea.ChangeVisibility();
        }

        void RefreshButton_Click(object sender, System.EventArgs e)
        {
            Refresh();
        }

        void HelpButton_Click(object sender, System.EventArgs args)
        {
            ShowHelp.ForQueryView(
                mWkInfo,
                mGuiHelp,
                ViewType.CodeReviewsView,
                mCodeReviewsTable.GetUnfilteredCount(),
                mFilterEntry.GetText(),
                mQueryArea.QueryValue,
                mHelpPanel,
                true);
        }

        void RefreshAction()
        {
            Refresh();
        }

        /// <summary>
        /// Does nothing when the panel is already shown, so repeated fills that report the same
        /// state don't clear and re-add the same control.
        /// </summary>
        void ReplaceContent(Control panel)
        {
            if (mCurrentContent.Children.Contains(panel))
                return;

            mCurrentContent.Children.Clear();
            mCurrentContent.Children.Add(panel);
        }

        /// <summary>
        /// Builds every child control and assigns most of the m-fields. The buttons area must come
        /// before the progress controls at the end, because it creates the buttons and filters
        /// panel that list names; mQueryArea is likewise created before that list.
        /// </summary>
        void BuildComponents(
            QueryViewTableDefinition.IGetRepositorySpec getRepositorySpec)
        {
            // The table gets its columns, cell rendering, search, sorting and filtering from the
            // code-review definitions; the Id column is passed as a separate setting, and
            // ShowContentOrEmptyState is the callback the table uses to hand back to the fill
            // helper.
            mCodeReviewsTable = new PlasticTable<object>(
                QueryViewTableDefinition.BuildColumns(ViewType.CodeReviewsView),
                CodeReviewsTableDefinition.BuildCellRenderFunction(getRepositorySpec),
                QueryViewTableDefinition.BuildSearchValueFunction(
                    getRepositorySpec,
                    CodeReviewsTableDefinition.GetCodeReviewIdColumnId()),
                EqualityComparer<object>.Default,
                QueryViewTableDefinition.BuildColumnComparers(
                    ViewType.CodeReviewsView,
                    getRepositorySpec),
                QueryViewTableDefinition.BuildFilterFunction(getRepositorySpec),
                (int)CodeReviewsTableDefinition.ColumnIds.Id,
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewsTreeViewMessage),
                false,
                "CodeReviewsTable",
                new Thickness(0, 1, 0, 0),
                mFillCodeReviewsView.ShowContentOrEmptyState);

            EventExceptionsCatcher.SetKeyDownEvent(
                mCodeReviewsTable.Table, CodeReviewsTable_KeyDown, mEventsTranslator);

            EventExceptionsCatcher.SetDoubleTappedEvent(
                mCodeReviewsTable.Table, CodeReviewsTable_DoubleTapped, mEventsTranslator);

            // The same repository spec feeds the filters panel and the empty-state panel.
            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(mWkInfo);

            Control buttonsContainer = CreateButtonsArea(repSpec, mCodeReviewsTable);

            mQueryArea = new QueryPanel(mWkInfo, this, ViewType.CodeReviewsView, "find reviews");

            mCurrentContent = new Panel() { Background = Avalonia.Media.Brushes.Transparent };
            mCurrentContent.Children.Add(mCodeReviewsTable.Table);

            // The context-menu handler sits on the container rather than the table, so a request
            // raised by whichever child is currently shown reaches it.
            EventExceptionsCatcher.AddHandler(
                   mCurrentContent,
                   Control.ContextRequestedEvent,
                   CodeReviewsTable_ContextRequested,
                   mEventsTranslator);

            mEmptyStatePanel = new EmptyStatePanel(ResetFiltersClick, repSpec);

            mHelpPanel = HelpPanel.BuildForPlastic(ViewType.CodeReviewsView, BuildHelpActions(), PlasticLocalization.GetString(PlasticLocalization.Name.ClickHereForHelp));

            // Rows: buttons and query panel sized to content, the content area taking all
            // remaining height, and the help panel at the bottom.
            Grid layout = new Grid();
            layout.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            layout.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            layout.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            layout.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            // The overlay wraps the content container, so progress is drawn over the table or the
            // empty state, whichever is showing.
            var overlayProgressControl = new OverlayProgressControl(mCurrentContent);

            Grid.SetRow(buttonsContainer, 0);
            Grid.SetRow(mQueryArea, 1);
            Grid.SetRow(overlayProgressControl, 2);
            Grid.SetRow(mHelpPanel, 3);

            layout.Children.Add(buttonsContainer);
            layout.Children.Add(mQueryArea);
            layout.Children.Add(overlayProgressControl);
            layout.Children.Add(mHelpPanel);

            Children.Add(layout);

            // Receives the status bar, the overlay and the interactive controls of the view; every
            // listed control must already exist at this point.
            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar,
                overlayProgressControl,
                new Control[] {
                    mRefreshButton,
                    mAdvancedButton,
                    mHelpButton,
                    mQueryArea,
                    mFiltersPanel});
        }

        /// <summary>
        /// Besides building the row, this assigns mRefreshButton, mFiltersPanel, mAdvancedButton,
        /// mFilterEntry and mHelpButton. LastChildFill is off so the last control isn't stretched
        /// to fill the row.
        /// </summary>
        Control CreateButtonsArea(RepositorySpec repSpec, PlasticGui.IFilterableTable filterableTable)
        {
            DockPanel result = new DockPanel();

            result.LastChildFill = false;
            result.Margin = new Thickness(5);

            // The tooltip text is the localized label followed by the refresh shortcut in
            // parentheses.
            mRefreshButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Refresh),
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton) + " (" + GetPlasticShortcut.ForRefresh().ToDisplayString() + ")");

            mRefreshButton.Margin = new Thickness(0, 0, 10, 0);

            EventExceptionsCatcher.SetClickEvent(
                mRefreshButton,
                RefreshButton_Click,
                mEventsTranslator);

            mFiltersPanel = new FiltersPanel(
                Views.Filters.FilterableViewType.CodeReviewsView,
                this, mWkInfo, repSpec);

            mAdvancedButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AdvancedQueryButton));

            EventExceptionsCatcher.SetClickEvent(
                mAdvancedButton,
                AdvancedButton_Click,
                mEventsTranslator);

            // The filter entry filters the table passed in, which is mCodeReviewsTable.
            mFilterEntry = new FilterEntry(filterableTable, this);
            mFilterEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.SearchFilter);

            mHelpButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.QuestionIcon),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpButton));

            EventExceptionsCatcher.SetClickEvent(
                mHelpButton,
                HelpButton_Click,
                mEventsTranslator);

            // The refresh button and filters panel form one group, the advanced, filter and help
            // controls the other.
            result.AddChildren<Control>(
                null,
                new Control[] { mRefreshButton, mFiltersPanel },
                null,
                new Control[] { mAdvancedButton, mFilterEntry, mHelpButton },
                null,
                default(DockPanelChildrenOrder));

            return result;
        }

        /// <summary>
        /// Maps help actions to what the help panel runs; the FindRevisions action reveals the
        /// query panel.
        /// </summary>
        Dictionary<HelpAction, System.Action> BuildHelpActions()
        {
            Dictionary<HelpAction, System.Action> result = new Dictionary<HelpAction, System.Action>();

            result.Add(HelpAction.FindRevisions, () => { mQueryArea.Show(); });

            return result;
        }

        PlasticTable<object> mCodeReviewsTable;

        Panel mCurrentContent;
        EmptyStatePanel mEmptyStatePanel;
        Button mRefreshButton;
        Button mAdvancedButton;
        FiltersPanel mFiltersPanel;
        Button mHelpButton;
        FilterEntry mFilterEntry;
        HelpPanel mHelpPanel;
        QueryPanel mQueryArea;

        ProgressControlsForViews mProgressControls;

        /// <summary>
        /// The fill helper tracks loading state (IsUpdating) that CanPerformAction consults.
        /// </summary>
        readonly FillCodeReviewsView mFillCodeReviewsView;
        readonly CodeReviewsViewMenu mCodeReviewsViewMenu;
         /// <summary>
         /// One translator is shared by every Set and Unset call in this class, so handlers are
         /// removed through the same translator that registered them.
         /// </summary>
         readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly CodeReviewsOperations mCodeReviewsOperations;
        readonly CodeReviewWindowLauncher mLaunchCodeReviewWindow;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly GuiHelp mGuiHelp;
        readonly WorkspaceInfo mWkInfo;

        static readonly ILog mLog = LogManager.GetLogger("CodeReviewsView");
    }
}
