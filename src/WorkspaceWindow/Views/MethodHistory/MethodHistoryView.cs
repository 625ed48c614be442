/*
 * Shows the history of one method as a side view, with a revision list on the left, a details
 * panel on the right and a header that can close the view. The constructor hands a view
 * description to MethodHistoryController, builds the panels, asks the controller to refresh and
 * starts a polling timer. Each tick pulls the revisions the controller has prepared, stores them
 * by revision id in a shared dictionary and rebuilds the list from it. Once the controller reports
 * completion, the tick updates the load-more button and stops the timer. Refresh and load-more
 * requests restart the same timer, and disposing stops it before tearing down the panels and the
 * controller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using AppUiFramework;
using AppUiFramework.Theme;
using AppUiFramework.Controls;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.MethodHistory;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.Details;
using PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.List;
using static PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.Details.MethodHistoryHeaderPanel;
using static PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.List.ToolbarPanel;
using MethodHistoryRevisionList = PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.List.MethodHistoryRevisionList;

namespace PlasticAvalonia.WorkspaceWindow.Views.MethodHistory
{
    /// <summary>
    /// The list and details panels receive this instance, so they can call back through
    /// ILaunchDiffs and IRevisionLoader to open diff windows, request more revisions or rebuild the
    /// list.
    /// </summary>
    internal class MethodHistoryView : DockPanel,
        ILaunchDiffs,
        IRevisionLoader,
        IRefreshableView,
        IDisposable
    {
        internal DetailsViewHeader Header
        {
            get { return mHeader; }
        }

        internal MethodHistoryView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window window,
            RevisionInfo revInfo,
            string cmPath,
            string localPath,
            int lineNumber,
            int columnNumber,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow)
        {
            mWkInfo = wkInfo;
            mOverlappedView = overlappedView;
            mRepSpec = repSpec;
            // Only the id of the starting revision is kept, and it is passed as the selected item
            // on every list rebuild.
            mSelectedRevisionId = revInfo.Id;
            mRegisterDiffWindows = registerDiffWindows;
            mRefreshView = refreshView;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;

            Codice.Client.Common.EventTracking.TrackFeatureUseEvent.For(
                repSpec, "method history");

            // The view info gets just the file name of cmPath, along with a revision spec resolved
            // from revInfo, the line and column numbers, and whether the revision is checked out.
            MethodHistoryController.ViewInfo viewInfo = new(
                mWkInfo, 
                Path.GetFileName(cmPath),
                localPath, repSpec,
                Codice.Client.Common.RevisionSpecResolver.GetRevSpecBasedOnId(
                    repSpec, revInfo), lineNumber, columnNumber,
                revInfo.CheckedOut);

            // Initialize must run before BuildComponents, which reads controller.DeclarationName
            // for the header title and the method name, and before Refresh starts loading.
            mController.Initialize(viewInfo);

            BuildComponents(
                wkInfo, 
                repSpec,
                window,
                cmPath,
                revInfo.ItemId,
                notifyStatusBar, 
                mController.DeclarationName,
                viewInfo.Path,
                mController,
                out mHeader, 
                out mDetailsPanel, 
                out mListPanel,
                out mProgressControls);

            mController.Refresh();

            // After Refresh has started the controller's work, this timer polls it every
            // TIMER_INTERVAL until it completes or fails.
            mPlasticTimer = Codice.Client.Common.Threading.ThreadWaiter.GetTimer(
                TIMER_INTERVAL, TimerTickDelegate);
            mPlasticTimer.Start();
        }

        void TimerTickDelegate()
        {
            // A controller failure ends polling for good, and nothing below runs on this tick.
            if (CheckException())
                return;

            List<MethodHistoryRevision> preparedRevisions = 
                mController.GetPreparedRevisions();

            // Null means nothing new is ready yet. The timer keeps running, so the completion
            // check is retried on a later tick.
            if (preparedRevisions == null)
                return;

            foreach (MethodHistoryRevision preparedRev in preparedRevisions)
            {
                // The status text is computed by comparing each revision with the parent the
                // controller returns for it.
                preparedRev.StatusString = GetMethodStatus.GetStatusString(
                    preparedRev, mController.GetParent(preparedRev));

                // Entries are keyed by revision id, so a revision that is prepared again replaces
                // its earlier entry instead of being added twice.
                mItemsList[preparedRev.Revision.Id] = preparedRev;
            }

            // The list is rebuilt on every tick that delivers revisions, even before loading
            // completes, so results appear as they arrive.
            UpdateListView();

            if (!mController.HasCompleted())
                return;

            // Load more stays enabled only while the controller is not finished. The caption shows
            // how many revisions are stored out of the total, for example 20 of 57.
            mListPanel.ToolbarPanel.LoadMoreButton.IsEnabled = !mController.HasFinished();

            mListPanel.ToolbarPanel.LoadMoreButton.Content = string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadMoreRevisions),
                    mItemsList.Count, mController.TotalRevs);

            // Because the timer stops here, any later load must restart it, as Refresh and
            // LoadRevisions do.
            mPlasticTimer.Stop();
        }

        void UpdateListView()
        {
            // Each call builds a new list object from every stored revision and the current state
            // of both toolbar checkboxes. A change to those checkboxes therefore shows only when
            // this runs again, for example through UpdateRevisionsList.
            MethodHistoryRevisionList treeItemsList =
                new MethodHistoryRevisionList(
                    mWkInfo == null ? null : mWkInfo.ClientPath,
                    mRepSpec,
                    mItemsList.Values.ToList(),
                    mListPanel.ToolbarPanel.IsContainsMethodChecked,
                    mListPanel.ToolbarPanel.IsMethodDiffChecked);

            mListPanel.UpdateData(treeItemsList, mSelectedRevisionId);
        }

        bool CheckException()
        {
            if (mController.Exception == null)
                return false;

            // The timer is stopped before the controller is disposed, so no further tick queries
            // the disposed controller.
            mPlasticTimer.Stop();
            mController.Dispose();

            ExceptionsHandler.HandleException(mController.Exception);

            return true;
        }

        void System.IDisposable.Dispose()
        {
            // Stopping the timer first keeps later ticks from touching the list panel and
            // controller that are disposed below.
            mPlasticTimer.Stop();

            mWorkspaceWindow?.UnregisterView(ViewType.MethodHistoryView, this, this, null);

            // Closing this side view brings back the main view it was overlapping.
            mOverlappedView.ShowMainView();

            mHeader.Dispose();
            mListPanel.Dispose();
            mDetailsPanel.Dispose();
            mController.Dispose();
        }

        void IRefreshableView.Refresh()
        {
            // Clearing first drops the revisions of the previous load. The timer was stopped when
            // that load completed, so it is restarted to poll the new one.
            mItemsList.Clear();
            mController.Refresh();
            mPlasticTimer.Start();
        }

        void ILaunchDiffs.LaunchBranchDiffs(BranchInfo branchInfo)
        {
            DiffWindow.LaunchBranchDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                branchInfo);
        }

        void ILaunchDiffs.LaunchChangesetDiffs(long changesetId)
        {
            DiffWindow.LaunchChangesetDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                changesetId);
        }

        void ILaunchDiffs.LaunchDifferences()
        {
            mListPanel.MethodHistoryList.ShowDetails();
        }

        void IRevisionLoader.LoadRevisions()
        {
            // Requests are ignored while a load is still running, so repeated clicks cannot start
            // a second preparation on top of the first.
            if (!mController.HasCompleted())
                return;

            mController.PrepareRevisions();
            mPlasticTimer.Start();
        }

        void IRevisionLoader.UpdateRevisionsList()
        {
            UpdateListView();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Escape closes the view through the same Dispose path as the header's close action.
            if (e.Key == Key.Escape)
            {
                CloseSubview();
                e.Handled = true;
            }
        }

        void CloseSubview()
        {
            ((System.IDisposable)this).Dispose();
        }

        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            NotifyStatusBar notifyStatusBar,
            string methodName,
            string localPath,
            MethodHistoryController controller,
            out DetailsViewHeader detailsViewHeader,
            out MethodHistoryDetailsPanel detailsPanel,
            out MethodHistoryListPanel listPanel,
            out IProgressControls progressControls)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ControlBackground);

            // The header's close callback is CloseSubview, which disposes this whole view.
            detailsViewHeader = DetailsViewHeader.CreateForSideView(
                PlasticLocalization.GetString(PlasticLocalization.Name.MethodHistoryWindowTitle,
                    controller.DeclarationName, localPath),
                    CloseSubview,
                    null,
                    null,
                    false);

            this.AddChildren(
                detailsViewHeader,
                null,
                BuildContentPanel(
                    wkInfo,
                    repSpec,
                    parentWindow,
                    cmPath,
                    itemId,
                    methodName,
                    localPath,
                    controller,
                    out detailsPanel,
                    out listPanel),
                null, null);

            // The progress controls are wired to the list overlay, both toolbar buttons and the
            // full-differences button group, so they can only be created after the content panel
            // has built those controls.
            progressControls = new PlasticAvalonia.Ui.ProgressControlsForViews(
                notifyStatusBar,
                listPanel.MethodHistoryList.OverlayProgressControl,
                listPanel.ToolbarPanel.LoadMoreButton,
                listPanel.ToolbarPanel.OptionsButton,
                detailsPanel.HeaderPanel.FullDifferencesButtonGroup);
        }

        Control BuildContentPanel(
            WorkspaceInfo wkInfo, 
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            string methodName,
            string localPath,
            MethodHistoryController controller,
            out MethodHistoryDetailsPanel detailsPanel,
            out MethodHistoryListPanel listPanel)
        {
            Grid contentPanel = new Grid();

            // The star widths split the space left after the auto-sized splitter column in a 24:76
            // ratio. With 1000 units left, the list gets 240 and the details get 760, and the
            // details column never shrinks below 250.
            ColumnDefinition listPanelColumn = new ColumnDefinition(new GridLength(
                0.24, GridUnitType.Star));

            ColumnDefinition detailsPanelColumn = new ColumnDefinition(new GridLength(
                0.76, GridUnitType.Star));
            detailsPanelColumn.MinWidth = 250;

            contentPanel.ColumnDefinitions.Add(listPanelColumn);
            contentPanel.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            contentPanel.ColumnDefinitions.Add(detailsPanelColumn);

            // The details panel is created first because the list panel's constructor takes it.
            detailsPanel = new MethodHistoryDetailsPanel(
                wkInfo,
                repSpec,
                parentWindow,
                cmPath,
                itemId,
                this,
                methodName,
                localPath,
                controller);

            listPanel = new MethodHistoryListPanel(
                repSpec,
                detailsPanel,
                this);

            Grid.SetColumn(listPanel, 0);

            Avalonia.Controls.GridSplitter verticalSplitter = 
                ControlBuilder.Splitters.CreateVerticalSplitter();
            Grid.SetColumn(verticalSplitter, 1);

            Grid.SetColumn(detailsPanel, 2);

            contentPanel.Children.Add(listPanel);
            contentPanel.Children.Add(verticalSplitter);
            contentPanel.Children.Add(detailsPanel);

            return contentPanel;
        }

        readonly MethodHistoryController mController = new MethodHistoryController();
        /// <summary>
        /// This dictionary holds every revision received since the last refresh. Ticks fill it, and
        /// the list is rebuilt from its values.
        /// </summary>
        readonly Dictionary<long, MethodHistoryRevision> mItemsList = new Dictionary<long, MethodHistoryRevision>();

        readonly DetailsViewHeader mHeader;
        readonly MethodHistoryListPanel mListPanel;
        readonly MethodHistoryDetailsPanel mDetailsPanel;

        readonly IProgressControls mProgressControls;

        readonly WorkspaceInfo mWkInfo;
        readonly OverlappedView mOverlappedView;

        readonly RepositorySpec mRepSpec;
        readonly long mSelectedRevisionId;
        readonly IPlasticTimer mPlasticTimer;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IRefreshView mRefreshView;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;

        const int TIMER_INTERVAL = 200;
    }
}
