/*
 * Shows the attribute types returned by a "find attributetype" query in a grid with a filterable
 * table and an optional details pane. The constructor builds the controls, restores the details
 * pane's saved visibility and width, loads the default query and refreshes. A refresh hands the
 * table, query panel, filters and progress controls to FillAttributesView. That object then calls
 * back through IShowContentView to place either the table or an empty-state panel in the content
 * border. Selection changes go through a DelayedActionRunner before the details pane is updated,
 * and Dispose saves the pane's state and unhooks every registered handler.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Controls.Primitives;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Help;
using AppUiFramework.DataGrid;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.LogWrapper;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticGui;
using PlasticGui.Help.Actions;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Attributes;
using PlasticGui.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes
{
    /// <summary>
    /// Implements the callback interfaces through which the main menu, the filters panel, the query
    /// panel, the filter entry and FillAttributesView call back into this view.
    /// </summary>
    internal class AttributesView : Grid, IRefreshableView,
        IFocusableView, IQueryRefreshableView, IAttributeMenuOperations,
        MainMenu.IMainMenuActions, IGetFilterText, IGetQueryText, FillAttributesView.IShowContentView, FiltersPanel.IFilterableView,
        IDisposable
    {
        internal Avalonia.Controls.Button RefreshButton { get { return mRefreshButton; } }
        internal TreeDataGrid Table { get { return mAttributesTable.Table; } }
        internal Avalonia.Controls.Button AdvancedButton { get { return mAdvancedButton; } }
        internal QueryPanel QueryArea { get { return mQueryArea; } }
        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }

        internal ContextMenu Menu { get { return mAttributesViewMenu.Menu; } }

        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal Border ContentArea { get { return mContentArea; } }
        internal AttributesDetailsView DetailsView { get { return mDetailsView; } }
        internal ToggleButton DetailsToggleButton { get { return mDetailsToggleButton; } } 

        internal FiltersPanel FiltersPanel { get { return mFiltersPanel; } }

        internal FilterEntry FilterEntry { get { return mFilterEntry; } }

        internal AttributesView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            GuiHelpEvents guiHelpEvents,
            NotifyStatusBar notifyStatusBar)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mGuiHelpEvents = guiHelpEvents;
            mNotifyStatusBar = notifyStatusBar;

            mGuiHelp = GuiHelp.ForPlastic();
            // Created before BuildComponents, because the table built there uses it as its
            // IGetRepositorySpec and as its content-or-empty-state callback; this view is passed
            // for each of its three parameters.
            mFillAttributesView = new FillAttributesView(this, this, this);

            // Saved under c_DetailsViewConfigKey, the same key Dispose writes to, so the pane's
            // open state and width survive between sessions.
            DetailsViewSettings.Data detailsViewSettings = DetailsViewSettings.GetDetailsViewSettings(
                PlasticGuiConfig.GetConfigFile(), c_DetailsViewConfigKey);

            // Creates mQueryArea, mAttributesTable, mProgressControls and the other controls, so
            // every statement below that uses them must stay after this call.
            BuildComponents(detailsViewSettings, mFillAttributesView);

            mDelayedActionRunner = new DelayedActionRunner(DELAY_INITIAL, DELAY_INTERVAL, DelayedSelectionChanged);

            // Needs mProgressControls, which only exists once BuildComponents has finished.
            mAttributeOperations = new AttributeOperations(
                window.WorkspacePanel.WorkspaceView, mProgressControls);

            mAttributesViewMenu = new AttributesViewMenu(this);

            // Lets a details pane that was saved as open be shown once the view first gets a
            // non-empty size; see AttributesView_PropertyChanged.
            mEventExceptionsCatcher.SetPropertyChangedEvent(this, AttributesView_PropertyChanged);

            // The history is reloaded before the default query, so the Refresh call below runs the
            // stored default query for this view.
            mQueryArea.ReloadQueryHistory();
            mQueryArea.LoadDefaultQuery();

            Refresh();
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

        bool MainMenu.IMainMenuActions.CanPerformAction(MainMenuAction action)
        {
            // While a fill is running, every main menu action is disabled, including Refresh.
            if (mFillAttributesView.IsUpdating)
                return false;

            switch (action)
            {
                case MainMenuAction.Refresh:
                    return true;
            }

            return false;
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

        void FillAttributesView.IShowContentView.ShowContentPanel()
        {
            ReplaceContent(mAttributesTable.Table);
        }

        void FillAttributesView.IShowContentView.ShowEmptyStatePanel(
            string explanationText, bool showResetFilterButton)
        {
            // Created lazily on the first empty result and reused afterwards; only its text and
            // reset-button visibility change from one fill to the next.
            if (mEmptyStatePanel == null)
            {
                mEmptyStatePanel = new EmptyStatePanel(ResetFiltersClick, Plastic.API.GetRepositorySpec(mWkInfo));
            }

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
            mAttributesTable.Table.FocusAsync();
        }

        /// <summary>
        /// Same steps as Refresh, except that objectToSelect goes to FillView in a one-element list
        /// where Refresh passes null, and the details view is not refreshed.
        /// </summary>
        void IQueryRefreshableView.RefreshAndSelect(RepObjectInfo objectToSelect)
        {
            mQueryArea.UpdateQuery();

            mFillAttributesView.FillView(
                mAttributesTable, mWkInfo,
                new List<object>() { objectToSelect }, mProgressControls,
                mGuiHelp, mGuiHelpEvents, mHelpPanel, mFiltersPanel, mQueryArea);
        }

        /// <summary>
        /// Because this is async void, nothing can reach a caller, so exceptions from the dialog or
        /// from creating the attribute are handled here.
        /// </summary>
        async void IAttributeMenuOperations.CreateAttribute()
        {
            try
            {
                AttributeData data = await AttributeDataDialog.CreateAttributeInWkAsync(mWkInfo, mWindow);

                mAttributeOperations.CreateAttribute(data);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        async void IAttributeMenuOperations.EditAttribute()
        {
            try
            {
                // Repository and info both come from the selected row, and the dialog edits that
                // attribute type.
                AttributeData data = await AttributeDataDialog.EditAttributeAsync(
                    QueryViewTableSelection.GetSelectedRepository(mAttributesTable, mFillAttributesView),
                    QueryViewTableSelection.GetSelectedInfo<AttributeInfo>(mAttributesTable),
                    mWindow);

                mAttributeOperations.EditAttribute(data);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Re-filters the rows already loaded through UpdateView rather than running the query
        /// again.
        /// </summary>
        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
            mFillAttributesView.UpdateView(mAttributesTable, null);
        }

        bool FiltersPanel.IFilterableView.ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter)
        {
            // When the current query differs from the one the old date filter would have produced
            // (for example, the user edited it), the user is asked first; declining returns false
            // and leaves the query unchanged.
            if (mQueryArea.QueryValue != QueryConstants.BuildQueryFromDateFilter(
                    "find attributetype", oldFilter) &&
                !FilterWarningDialog.UserWantsToResetQueryAfterChangingDateFilter())
            {
                return false;
            }

            string newQuery = QueryConstants.BuildQueryFromDateFilter(
                "find attributetype", newFilter);

            // The new query is loaded and also stored as this view's default, so it is still in
            // place the next time the default query is loaded.
            mQueryArea.LoadQuery(newQuery);
            ViewQueryStorer.Get(mWkInfo).SetDefaultQuery(ViewType.AttributesView, newQuery);

            Refresh();
            return true;
        }

        void IAttributeMenuOperations.DeleteAttribute()
        {
            // Passes the repositories and attribute infos of every selected row, so one delete can
            // cover several attributes in the multi-select table.
            mAttributeOperations.DeleteAttribute(
                QueryViewTableSelection.GetSelectedRepositories(mAttributesTable, mFillAttributesView),
                QueryViewTableSelection.GetSelectedInfos<AttributeInfo>(mAttributesTable));
        }

        void IAttributeMenuOperations.ViewPermissions()
        {
            RepositorySpec repSpec = QueryViewTableSelection.GetSelectedRepository(
                mAttributesTable, mFillAttributesView);

            // The server passed to the dialog is taken from the selected row's repository spec.
            Security.PermissionsDialog.ShowPermissions(repSpec,
                QueryViewTableSelection.GetSelectedInfo<AttributeInfo>(mAttributesTable),
                repSpec.Server, mGuiHelpEvents, mWindow, new PlasticGuiMessage(mWindow));
        }

        int IAttributeMenuOperations.GetSelectedAttributesCount()
        {
            return mAttributesTable.GetSelectedRowsCount();
        }

        /// <summary>
        /// Handles only bounds changes where the old bounds were null or empty, which is the case
        /// when the view first gets a size. It then opens the split view's subview if the toggle is
        /// checked and the subview is still hidden.
        /// </summary>
        void AttributesView_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != Visual.BoundsProperty)
                return;

            if (e.OldValue != null && !((Rect)e.OldValue).IsEmpty())
                return;

            if (mDetailsToggleButton.IsChecked.Value && !mDetailsViewSplitView.IsSubViewVisible())
                ShowDetailsView();
        }

        void AttributesTable_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            // The handler is attached to mContentArea, so this fires both over the table and over
            // the empty-state panel when that is the border's child.
            ProcessDataGridEvent.ContextRequested(
                mAttributesTable.Table, mAttributesViewMenu, (Control)sender, e);
        }

        void AttributesTable_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            keyEvent.Handled = mAttributesViewMenu.ProcessKeyEvent(keyEvent);
        }

        void Selection_SelectionChanged(object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            mLog.Debug("AttributesView.Selection_SelectionChanged invoked");
            // The details update is not done here; it is left to the runner, which calls
            // DelayedSelectionChanged using DELAY_INITIAL and DELAY_INTERVAL.
            mDelayedActionRunner.Run();
        }

        void DelayedSelectionChanged()
        {
            // Nothing is loaded while the details pane is switched off.
            if (!mDetailsToggleButton.IsChecked.Value)
                return;

            try
            {
                // Runs from the delayed runner's callback, so exceptions are handled here and do
                // not leave this method.
                UpdateDetailsViewInfo();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        internal IFilterableTable GetFilterableTable()
        {
            return mAttributesTable;
        }

        void IDisposable.Dispose()
        {
            // Stores the visibility and size percent under the same key the constructor reads
            // from; the split view itself is not disposed below, so its state is still readable
            // here.
            DetailsViewSettings.SaveDetailsViewSettings(
                PlasticGuiConfig.GetConfigFile(), c_DetailsViewConfigKey,
                new DetailsViewSettings.Data(
                    mDetailsViewSplitView.IsSubViewVisible(),
                    mDetailsViewSplitView.GetSubviewSizePercent()));

            // Removes each handler registered through mEventExceptionsCatcher in the constructor,
            // BuildComponents and the button builders, so the controls stop calling into a
            // disposed view.
            mEventExceptionsCatcher.UnsetClickEvent(mAdvancedButton, AdvancedButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mHelpButton, HelpButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDetailsToggleButton, DetailsToggleButton_Click);
            mEventExceptionsCatcher.RemoveHandler(
                mContentArea, ContextRequestedEvent, AttributesTable_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mAttributesTable.Table, AttributesTable_KeyDown);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mAttributesTable.Table.RowSelection, Selection_SelectionChanged);
            mEventExceptionsCatcher.UnsetPropertyChangedEvent(this, AttributesView_PropertyChanged);

            mFilterEntry.Dispose();
            mAttributesViewMenu.Dispose();
            mQueryArea.Dispose();
            mHelpPanel.Dispose();
            mDetailsView.Dispose();
            mAttributesTable.Dispose();
            mFiltersPanel.Dispose();
        }

        void Refresh()
        {
            // The query panel is updated first, so FillView runs the query text currently shown in
            // the panel.
            mQueryArea.UpdateQuery();

            mFillAttributesView.FillView(
                mAttributesTable, mWkInfo,
                null, mProgressControls,
                mGuiHelp, mGuiHelpEvents, mHelpPanel, mFiltersPanel, mQueryArea);

            // Refreshed separately from the table fill, so the details pane is refreshed on every
            // Refresh as well as on selection changes.
            mDetailsView.Refresh();
        }

        void AdvancedButton_Click(object sender, EventArgs e)
        {
            mQueryArea.ChangeVisibility();
        }

        void HelpButton_Click(object sender, EventArgs args)
        {
            ShowHelp.ForQueryView(
                mWkInfo, mGuiHelp, ViewType.AttributesView,
                mAttributesTable.GetUnfilteredCount(),
                mFilterEntry.GetText(),
                mQueryArea.QueryValue,
                mHelpPanel, true);
        }

        void DetailsToggleButton_Click(object sender, EventArgs args)
        {
            // Avalonia's ToggleButton flips IsChecked before raising Click, so this reads the
            // state the user just chose.
            if (mDetailsToggleButton.IsChecked.Value)
            {
                ShowDetailsView();
                return;
            }

            HideDetailsView();
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            // Reports each manual refresh, with a UTC timestamp, to GuiHelp before reloading.
            mGuiHelp.NotifyPossibleFrustration(
                ViewType.AttributesView, "refresh", DateTime.UtcNow);

            Refresh();
        }

        void UpdateDetailsViewInfo()
        {
            // Details are shown only for exactly one selected row; selecting none, or three
            // attributes, clears the pane instead.
            if (mAttributesTable.GetSelectedRowsCount() != 1)
            {
                mDetailsView.Clear();
                return;
            }

            mDetailsView.UpdateSelectedObject(
                QueryViewTableSelection.GetSelectedRepository(mAttributesTable, mFillAttributesView),
                QueryViewTableSelection.GetSelectedInfo<AttributeInfo>(mAttributesTable));
        }

        void ShowDetailsView()
        {
            mDetailsViewSplitView.ShowSubview();

            // Fills the pane at once with the current selection, without waiting for a selection
            // change; the toggle is checked on every path that reaches here, so the guard in
            // DelayedSelectionChanged lets the update run.
            DelayedSelectionChanged();
        }

        void HideDetailsView()
        {
            mDetailsViewSplitView.HideSubview();
            // Clears the contents as well, so any later showing gets its content from a fresh
            // update.
            mDetailsView.Clear();
        }

        /// <summary>
        /// Reached from the empty-state panel's reset button. It clears the filters, restores the
        /// bare base query, drops the stored default query for this view and reloads.
        /// </summary>
        void ResetFiltersClick()
        {
            mFillAttributesView.ResetFilters(mWkInfo);

            mQueryArea.LoadQuery("find attributetype");
            ViewQueryStorer.Get(mWkInfo).Reset(ViewType.AttributesView);
            Refresh();
        }

        void ReplaceContent(Control content)
        {
            // Skips the assignment when the same control is already the child, so repeated fills
            // do not replace the border's content with itself.
            if (mContentArea.Child == content)
                return;

            mContentArea.Child = content;
        }

        /// <summary>
        /// The order here matters. The table is built first because the buttons area takes it as
        /// the filter entry's target, and the border, overlay and split view then nest around the
        /// table in that order. The progress controls come last because they take the refresh,
        /// advanced and help buttons, the filters panel and the query panel, all created earlier.
        /// </summary>
        void BuildComponents(
            DetailsViewSettings.Data detailsViewSettings,
            IGetRepositorySpec getRepositorySpec)
        {
            // Columns, rendering, search, comparers and row filtering all come from
            // QueryViewTableDefinition for the attributes view type, with FillAttributesView
            // supplying repository specs. Text search uses column 1, and the last argument lets
            // the table report when to show content or the empty state.
            mAttributesTable = new PlasticTable<object>(
                QueryViewTableDefinition.BuildColumns(ViewType.AttributesView),
                QueryViewTableDefinition.BuildCellRenderFunction(
                    getRepositorySpec,
                    PlasticImages.Name.TableElemStatusUnknown,
                    PlasticLocalization.GetString(PlasticLocalization.Name.AttributeLabel),
                    null, null),
                QueryViewTableDefinition.BuildSearchValueFunction(
                    getRepositorySpec, PlasticLocalization.GetString(PlasticLocalization.Name.AttributeLabel)),
                EqualityComparer<object>.Default,
                QueryViewTableDefinition.BuildColumnComparers(ViewType.AttributesView, getRepositorySpec),
                QueryViewTableDefinition.BuildFilterFunction(getRepositorySpec),
                columnIndexToSearch: 1,
                PlasticLocalization.GetString(PlasticLocalization.Name.AttributeLabel),
                isMultiSelect: true,
                tableName: c_TableName,
                new Thickness(),
                mFillAttributesView.ShowContentOrEmptyState);

            mEventExceptionsCatcher.SetKeyDownEvent(mAttributesTable.Table, AttributesTable_KeyDown);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mAttributesTable.Table.RowSelection, Selection_SelectionChanged);

            // One repository spec, taken from the workspace, is shared by the filters panel and
            // the details view.
            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(mWkInfo);

            Control buttonsArea = CreateButtonsArea(
                repSpec, mAttributesTable, detailsViewSettings.IsOpened);

            mQueryArea = new QueryPanel(mWkInfo, this, ViewType.AttributesView, "find attributetype");

            mContentArea = ControlBuilder.Borders.CreateBorder(mAttributesTable.Table, new Thickness());
            // In Avalonia, a null background leaves a border's empty area out of hit testing; a
            // transparent one lets context requests fire over the whole content area.
            mContentArea.Background = Brushes.Transparent;

            // The overlay wraps the border so the progress controls can cover the content area
            // while a fill is running.
            OverlayProgressControl contentArea = new OverlayProgressControl(mContentArea);
            
            mDetailsViewSplitView = new PlasticSplitView(contentArea);

            mDetailsView = AttributesDetailsView.Build(
                repSpec, mWindow.WorkspacePanel.WorkspaceView, mWindow);

            // The saved width percent and DefaultDetailsViewWidth are both passed to the split
            // view; how they combine is up to PlasticSplitView.
            mDetailsViewSplitView.SetSubview(
                mDetailsView, detailsViewSettings.WidthPercent, DefaultDetailsViewWidth);

            mEventExceptionsCatcher.AddHandler(
                mContentArea, ContextRequestedEvent, AttributesTable_ContextRequested);

            mHelpPanel = HelpPanel.BuildForPlastic(
                ViewType.AttributesView,
                BuildHelpActions(),
                PlasticLocalization.GetString(PlasticLocalization.Name.LearnAboutAttributes));

            Panel horizontalSeparator = ControlBuilder.Separators.CreateHorizontalSeparator();

            // Five rows, in order: buttons, query panel and separator size to their content, the
            // split view takes the remaining height, and the help panel sits at the bottom.
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            Grid.SetRow(buttonsArea, 0);
            Grid.SetRow(mQueryArea, 1);
            Grid.SetRow(horizontalSeparator, 2);
            Grid.SetRow(mDetailsViewSplitView, 3);
            Grid.SetRow(mHelpPanel, 4);

            Children.Add(buttonsArea);
            Children.Add(mQueryArea);
            Children.Add(horizontalSeparator);
            Children.Add(mDetailsViewSplitView);
            Children.Add(mHelpPanel);

            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar,
                contentArea,
                mRefreshButton, mAdvancedButton, mHelpButton, mFiltersPanel, mQueryArea);
        }

        Panel CreateButtonsArea(
            RepositorySpec repSpec,
            IFilterableTable filterableTable,
            bool isDetailsViewOpened)
        {
            DockPanel buttonsPanel = new DockPanel();
            // With LastChildFill off, the last child docks right instead of stretching. The
            // filters panel, which has no dock set, takes Avalonia's default left dock next to the
            // refresh button.
            buttonsPanel.LastChildFill = false;
            buttonsPanel.Margin = new Thickness(5);

            mRefreshButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ReloadWkTree),
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonReload) +
                " (" + PlasticAvalonia.Ui.GetPlasticShortcut.ForRefresh().ToDisplayString() + ")",
                18);

            // The keyboard shortcut for refresh is appended to the tooltip text above, so it
            // matches the main menu's Refresh action.
            mRefreshButton.Margin = new Thickness(0, 0, 10, 0);
            mEventExceptionsCatcher.SetClickEvent(mRefreshButton, RefreshButton_Click);

            mFiltersPanel = new FiltersPanel(
                mWkInfo, repSpec, PlasticGui.WorkspaceWindow.Filters.FilterableViewType.Attributes, this);

            Panel rightAlignedButtons = CreateRightAlignedButtonsPanel(filterableTable, isDetailsViewOpened);

            DockPanel.SetDock(mRefreshButton, Dock.Left);
            DockPanel.SetDock(rightAlignedButtons, Dock.Right);

            buttonsPanel.Children.Add(mRefreshButton);
            buttonsPanel.Children.Add(mFiltersPanel);
            buttonsPanel.Children.Add(rightAlignedButtons);

            return buttonsPanel;
        }

        Panel CreateRightAlignedButtonsPanel(IFilterableTable filterableTable, bool isDetailsViewOpened)
        {
            StackPanel advancedButtonsPanel = new StackPanel();
            advancedButtonsPanel.Orientation = Orientation.Horizontal;

            mAdvancedButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AdvancedButton));
            mEventExceptionsCatcher.SetClickEvent(mAdvancedButton, AdvancedButton_Click);
            mAdvancedButton.Margin = ControlBuilder.Margin.DefaultRight;

            mDetailsToggleButton = ControlBuilder.Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DetailsViewToggleButton));
            // Only sets the toggle from the saved settings; the subview itself is opened later by
            // AttributesView_PropertyChanged once the view has a size.
            mDetailsToggleButton.IsChecked = isDetailsViewOpened;
            mEventExceptionsCatcher.SetClickEvent(mDetailsToggleButton, DetailsToggleButton_Click);

            // The filter entry filters the table directly and takes this view as its second
            // argument.
            mFilterEntry = new FilterEntry(filterableTable, this);
            mFilterEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.FilterEntryAttributes);

            mHelpButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.WkHelpIcon),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpButton),
                18);
            mEventExceptionsCatcher.SetClickEvent(mHelpButton, HelpButton_Click);

            advancedButtonsPanel.Children.Add(mAdvancedButton);
            advancedButtonsPanel.Children.Add(mDetailsToggleButton);
            advancedButtonsPanel.Children.Add(mFilterEntry);
            advancedButtonsPanel.Children.Add(mHelpButton);

            return advancedButtonsPanel;
        }

        Dictionary<HelpAction, Action> BuildHelpActions()
        {
            // The help panel's advanced-query action opens the query panel.
            return new Dictionary<HelpAction, Action>() {
                { HelpAction.EditAdvancedQueries, () => mQueryArea.Show() } };
        }

        /// <summary>
        /// The table, buttons and panels below are assigned in BuildComponents and its helpers
        /// rather than in field initializers, so they cannot be readonly.
        /// </summary>
        PlasticTable<object> mAttributesTable;
        Avalonia.Controls.Button mRefreshButton;
        Avalonia.Controls.Button mAdvancedButton;
        ToggleButton mDetailsToggleButton;
        FilterEntry mFilterEntry;
        FiltersPanel mFiltersPanel;
        Avalonia.Controls.Button mHelpButton;

        QueryPanel mQueryArea;
        HelpPanel mHelpPanel;
        ProgressControlsForViews mProgressControls;

        PlasticSplitView mDetailsViewSplitView;
        AttributesDetailsView mDetailsView;

        /// <summary>
        /// Null until the first empty result; see ShowEmptyStatePanel.
        /// </summary>
        EmptyStatePanel mEmptyStatePanel;
        /// <summary>
        /// Holds either the table or the empty-state panel, and is switched by ReplaceContent.
        /// </summary>
        Border mContentArea;

        readonly FillAttributesView mFillAttributesView;
        readonly AttributesViewMenu mAttributesViewMenu;
        readonly AttributeOperations mAttributeOperations;
        readonly PlasticWindow mWindow;
        readonly WorkspaceInfo mWkInfo;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly NotifyStatusBar mNotifyStatusBar;

        /// <summary>
        /// Every control event is attached through this catcher, and Dispose detaches each one
        /// through it as well.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly DelayedActionRunner mDelayedActionRunner;
        readonly GuiHelp mGuiHelp;

        /// <summary>
        /// Config key for the details pane's saved visibility and width.
        /// </summary>
        const string c_DetailsViewConfigKey = "AttributesView";
        const string c_TableName = "AttributesTable";
        /// <summary>
        /// Both delays are passed to the DelayedActionRunner that handles selection changes.
        /// </summary>
        const int DELAY_INITIAL = 50;
        const int DELAY_INTERVAL = 150;
        /// <summary>
        /// Passed to SetSubview together with the saved width percent.
        /// </summary>
        const int DefaultDetailsViewWidth = 332;

        static readonly ILog mLog = LogManager.GetLogger("AttributesView");
    }
}
