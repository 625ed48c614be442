/*
 * Builds every control of the changesets view and hands the ones the view keeps back through out
 * parameters. Table events are wired through mEventExceptionsCatcher. The table is placed inside
 * the embedded diff viewer, which is wrapped in a border, an overlay progress control and a split
 * view with the details pane. The help panel and the buttons-and-query area are then combined into
 * a DockPanel that becomes MainView. Creation order matters, because later controls take earlier
 * ones as arguments.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Help;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets
{
    internal partial class ChangesetsView
    {
        /// <summary>
        /// The table sits in the embedded diff viewer (diffs of the selected changeset below it),
        /// under the buttons and query areas, with the details pane at its side and the help panel
        /// at the bottom. A view opened with a close listener is a side panel with a header.
        /// </summary>
        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            NotifyStatusBar notifyStatusBar,
            PlasticWindow window,
            string branchName,
            DetailsViewSettings.Data detailsViewSettings,
            FillChangesetsView fillChangesetsView,
            out EmbeddedDiffViewer embeddedDiffViewer,
            out PlasticTable<object> changesetsTable,
            out Button refreshButton,
            out FiltersPanel filtersPanel,
            out ToggleButton showHiddenChangesetsButton,
            out Image showHiddenChangesetsImage,
            out Button advancedButton,
            out ToggleButton detailsToggleButton,
            out FilterEntry filterEntry,
            out Button helpButton,
            out QueryPanel queryArea,
            out PlasticSplitView detailsViewSplitView,
            out Border contentArea,
            out DetailsView detailsView,
            out DetailsViewHeader dynamicViewHeader,
            out IProgressControls progressControls,
            out HelpPanel helpPanel)
        {
            // The same localized title goes to the cell renderer, the search function and the
            // table itself, so all three refer to one column.
            string nameColumn = PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn);

            // Rendering, search, sorting and filtering all read from fillChangesetsView.
            // ShowContentOrEmptyState is passed to the table as a callback.
            changesetsTable = new PlasticTable<object>(
                QueryViewTableDefinition.BuildColumns(ViewType.ChangesetsView),
                QueryViewTableDefinition.BuildCellRenderFunction(
                    fillChangesetsView, PlasticImages.Name.Csets16, nameColumn),
                QueryViewTableDefinition.BuildSearchValueFunction(fillChangesetsView, nameColumn),
                EqualityComparer<object>.Default,
                QueryViewTableDefinition.BuildColumnComparers(
                    ViewType.ChangesetsView, fillChangesetsView),
                QueryViewTableDefinition.BuildFilterFunction(fillChangesetsView),
                0,
                nameColumn,
                true,
                "ChangesetsTable",
                new Thickness(0),
                fillChangesetsView.ShowContentOrEmptyState);

            // Handlers are attached through mEventExceptionsCatcher, not directly on the table.
            mEventExceptionsCatcher.SetKeyDownEvent(changesetsTable.Table, ChangesetsTable_KeyDown);
            mEventExceptionsCatcher.SetDoubleTappedEvent(changesetsTable.Table, ChangesetsTable_DoubleTapped);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                changesetsTable.Table.RowSelection, Selection_SelectionChanged);
            mEventExceptionsCatcher.AddHandler(
                changesetsTable.Table, ContextRequestedEvent, ChangesetsTable_ContextRequested);

            // The buttons must exist before ProgressControlsForViews, which takes the refresh,
            // hidden, advanced and help buttons and the filters panel.
            Control buttonsArea = CreateButtonsArea(
                changesetsTable, wkInfo, repSpec, detailsViewSettings.IsOpened,
                out refreshButton,
                out filtersPanel,
                out showHiddenChangesetsButton,
                out showHiddenChangesetsImage,
                out advancedButton,
                out detailsToggleButton,
                out filterEntry,
                out helpButton);

            // The query panel starts with the changesets query.
            queryArea = new QueryPanel(
                wkInfo, this, ViewType.ChangesetsView, QueryConstants.GetChangesetsQuery());

            // The diff viewer wraps the table. Its height share comes from the GUI configuration,
            // with DIFF_VIEWER_MIN_HEIGHT as the floor.
            embeddedDiffViewer = new EmbeddedDiffViewer(
                repSpec,
                wkInfo,
                window,
                changesetsTable.Table,
                PlasticGuiConfig.Get().Configuration.EmbeddedChangesetsViewDiffsHeightPercent,
                DIFF_VIEWER_MIN_HEIGHT);

            contentArea = ControlBuilder.Borders.CreateBorder(embeddedDiffViewer, new Thickness(0));
            // In Avalonia a transparent background, unlike none, makes the whole border
            // hit-testable.
            contentArea.Background = Brushes.Transparent;

            OverlayProgressControl overlayProgressControl = new OverlayProgressControl(contentArea);
            // The split view's main side is the overlay, so progress covers the content but not
            // the details pane.
            detailsViewSplitView = new PlasticSplitView(overlayProgressControl);

            // Takes the status bar, the overlay and the controls built above, so it has to come
            // after all of them.
            progressControls = new ProgressControlsForViews(
                notifyStatusBar, overlayProgressControl,
                refreshButton, showHiddenChangesetsButton,
                advancedButton, helpButton, filtersPanel, queryArea);

            // The details view uses the diff viewer's inner DiffViewer and several parts of the
            // workspace view.
            detailsView = DetailsView.BuildForChangesetsView(
                repSpec,
                wkInfo,
                embeddedDiffViewer.DiffViewer,
                this,
                notifyStatusBar,
                window.WorkspacePanel.WorkspaceView,
                window.WorkspacePanel.WorkspaceView,
                window.WorkspacePanel.WorkspaceView.PendingChangesUpdater,
                window.WorkspacePanel.WorkspaceView.IncomingChangesUpdater,
                window.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                window.WorkspacePanel.WorkspaceView,
                embeddedDiffViewer,
                window);

            // The details view is built with the diff viewer, so this link back is set once both
            // exist.
            embeddedDiffViewer.SetDetailsView(detailsView);

            // The pane width comes from the saved per-view settings, bounded by
            // DetailsView.MIN_WIDTH.
            detailsViewSplitView.SetSubview(
                detailsView, detailsViewSettings.WidthPercent, DetailsView.MIN_WIDTH, -1);

            // The main view shows the help panel at its bottom; a side panel keeps it only for the
            // help actions it registers.
            helpPanel = HelpPanel.BuildForPlastic(
                ViewType.ChangesetsView,
                BuildHelpActions(),
                PlasticLocalization.GetString(PlasticLocalization.Name.AdvancedSearchTip));
            DockPanel.SetDock(helpPanel, Dock.Bottom);

            // A view opened with a close listener is laid out as a side panel.
            bool bIsSidePanel = mCloseSideViewListener != null;

            Panel changesetsView = CreateChangesetsView(
                bIsSidePanel, branchName, buttonsArea, queryArea, detailsViewSplitView,
                out dynamicViewHeader);

            DockPanel mainView = new DockPanel();

            // The help panel is added before the changesets view because a DockPanel fills its
            // remaining space with the last child by default. That leaves the view to fill what
            // the bottom-docked help panel doesn't use.
            if (!bIsSidePanel)
                mainView.Children.Add(helpPanel);

            mainView.Children.Add(changesetsView);

            MainView = mainView;
        }
    }
}
