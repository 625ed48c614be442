/*
 * Builds a side panel that lists the shelves found by a query, with apply and delete buttons,
 * query and filter panels, a text filter and an attributes panel that stays hidden until asked
 * for. FillShelvesView loads rows into ShelvesList and calls back through IShowContentView, which
 * swaps the content panel between the table and an empty-state panel. Selecting a row enables both
 * buttons and asks the diff container to show that shelve. Apply closes the diff and hands the
 * shelve to the merge view launcher. Delete asks for confirmation, deletes on a worker thread,
 * then closes the diff and refreshes.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.QueryViews;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves
{
    /// <summary>
    /// Side view of the pending changes listing the shelves of the workspace's repository. The
    /// selected shelve's changes show in the container's diff view; a shelve can be applied (the
    /// merge view brings its changes into the workspace) or deleted.
    /// </summary>
    internal class ShelvesView : DockPanel,
        IRefreshableView,
        IGetQueryText,
        IGetFilter,
        FillShelvesView.IShowContentView,
        FiltersPanel.IFilterableView,
        IDisposable
    {
        /// <summary>
        /// Implemented by the container that hosts this view next to its diff view. Apply calls
        /// CloseDiffView with false, which keeps the list selection. A successful delete calls it
        /// with true.
        /// </summary>
        internal interface IDiffViewContainer
        {
            void ShowDiffViewForParameters(DiffWindowParameters parameters);
            void CloseDiffView(bool bClearShelvesViewSelection);
            void ShowAttributesPanel();
        }

        internal ShelvesList ShelvesList { get { return mShelvesList; } }
        internal Button ApplyButton { get { return mApplyButton; } }
        internal Button DeleteButton { get { return mDeleteButton; } }
        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }

        /// <summary>
        /// The constructor is private, so this factory is the only way to build the view. The
        /// constructor also runs the first Refresh, so the returned view has already started
        /// loading.
        /// </summary>
        internal static ShelvesView BuildForPlastic(
            WorkspaceInfo wkInfo,
            Window window,
            IDiffViewContainer diffViewContainer,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IMergeViewLauncher mergeViewLauncher,
            IProgressOperationHandler operationHandler,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            NotifyStatusBar notifyStatusBar,
            InputElement pendingChangesView,
            PlasticSplitView splitView,
            PlasticAvalonia.Preferences.PreferencesWindow.IWindowHandler preferencesWindowHandler,
            Action onCloseAction,
            Action<ShelvesView> unregisterViewAction)
        {
            return new ShelvesView(
                wkInfo, window, diffViewContainer, workspaceWindow, mergeViewLauncher,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                notifyStatusBar, onCloseAction, unregisterViewAction);
        }

        ShelvesView(
            WorkspaceInfo wkInfo,
            Window window,
            IDiffViewContainer diffViewContainer,
            IWorkspaceWindow workspaceWindow,
            IMergeViewLauncher mergeViewLauncher,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            NotifyStatusBar notifyStatusBar,
            Action onCloseAction,
            Action<ShelvesView> unregisterViewAction)
        {
            mWkInfo = wkInfo;
            mDiffViewContainer = diffViewContainer;
            mWorkspaceWindow = workspaceWindow;
            mMergeViewLauncher = mergeViewLauncher;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mUnregisterViewAction = unregisterViewAction;

            // Must exist before BuildComponents, which creates the list with
            // mFillShelvesView.ShowContentOrEmptyState. Creating that delegate from a null field
            // would throw.
            mFillShelvesView = new FillShelvesView(this, this, this);

            BuildComponents(window, notifyStatusBar, onCloseAction);

            // Runs last, because FillView is given the list, progress controls, filters panel and
            // query panel, and all of them are built by BuildComponents.
            Refresh();
        }

        public void Refresh()
        {
            // The shelve selected before the reload is handed to the fill together with the panels
            // whose query and filters drive it.
            mFillShelvesView.FillView(
                mShelvesList, mWkInfo, mProgressControls,
                mFiltersPanel, mQueryPanel, mShelvesList.GetSelectedShelve());
        }

        internal void ClearSelection()
        {
            mShelvesList.ClearSelection();
        }

        /// <summary>
        /// Loads the panel as soon as it is shown, because Table_SelectionChanged only updates the
        /// panel while it is visible. With no selection, the panel is cleared.
        /// </summary>
        internal void ShowAttributesPanel()
        {
            mAttributesPanel.IsVisible = true;
            UpdateAttributesPanel(mShelvesList.GetSelectedShelve());
        }

        internal void CloseAttributesPanel()
        {
            mAttributesPanel.IsVisible = false;
        }

        public void Dispose()
        {
            // Handlers are detached first, then the view unregisters itself, and only then are the
            // owned controls disposed.
            mEventExceptionsCatcher.UnsetClickEvent(mApplyButton, ApplyButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteButton, DeleteButton_Click);
            mShelvesList.Table.RowSelection.SelectionChanged -= Table_SelectionChanged;

            if (mUnregisterViewAction != null)
                mUnregisterViewAction(this);

            mHeader.Dispose();
            mQueryPanel.Dispose();
            // The empty-state panel is created only the first time an empty result is shown, so it
            // can still be null here.
            mEmptyStatePanel?.Dispose();
            mAttributesPanel.Dispose();
            mShelvesList.Dispose();
        }

        string IGetQueryText.Get()
        {
            return mQueryPanel.QueryValue;
        }

        Filter IGetFilter.Get()
        {
            return mFilterEntry.GetFilter();
        }

        void IGetFilter.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        void FillShelvesView.IShowContentView.ShowContentPanel()
        {
            ReplaceContent(mShelvesList.Table);
        }

        void FillShelvesView.IShowContentView.ShowEmptyStatePanel(
            string explanationText, bool showResetFilterButton)
        {
            // Created lazily and then reused. Its reset button runs ResetFilters.
            if (mEmptyStatePanel == null)
                mEmptyStatePanel = new EmptyStatePanel(
                    ResetFilters, Plastic.API.GetRepositorySpec(mWkInfo));

            mEmptyStatePanel.SetExplanationText(explanationText);
            mEmptyStatePanel.SetResetFiltersButtonVisibility(showResetFilterButton);

            // ReplaceContent returns early when this panel is already shown, so repeated empty
            // results only change its text and button.
            ReplaceContent(mEmptyStatePanel);
        }

        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
            // A true flag re-runs the whole fill. Otherwise only UpdateView runs on the list
            // already loaded, with no call to FillView.
            if (bRefreshView)
            {
                Refresh();
                return;
            }

            mFillShelvesView.UpdateView(mShelvesList);
        }

        bool FiltersPanel.IFilterableView.ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter)
        {
            // A query edited away from the old date filter's is only replaced if the user agrees.
            if (mQueryPanel.QueryValue !=
                    QueryConstants.BuildQueryFromDateFilter(FIND_SHELVES, oldFilter) &&
                !FilterWarningDialog.UserWantsToResetQueryAfterChangingDateFilter())
                return false;

            // Reached when the query still equals the one built from the old date filter, or when
            // the user agreed to reset it. A false result leaves both the query and the filter
            // untouched.
            mQueryPanel.LoadQuery(QueryConstants.BuildQueryFromDateFilter(FIND_SHELVES, newFilter));
            Refresh();
            return true;
        }

        void ResetFilters()
        {
            // The stored filters are reset first, then the query and filter panels reload, so they
            // show the reset values. A single Refresh then runs with all of them.
            mFillShelvesView.ResetFilters(mWkInfo);
            mQueryPanel.LoadDefaultQuery();
            mFiltersPanel.LoadConfiguration();
            Refresh();
        }

        void Table_SelectionChanged(object sender, EventArgs e)
        {
            ChangesetInfo shelve = mShelvesList.GetSelectedShelve();

            // Both buttons follow the selection. Clearing the selection disables them but leaves
            // the diff view as it is.
            mApplyButton.IsEnabled = shelve != null;
            mDeleteButton.IsEnabled = shelve != null;

            if (shelve == null)
                return;

            // The repository of the selected row, or mRepSpec from the last fill when the row
            // carries none.
            RepositorySpec repSpec = GetRepSpec();

            // The diff parameters are built from the shelve's ChangesetId, so changing the
            // selection replaces the diff shown.
            mDiffViewContainer.ShowDiffViewForParameters(DiffWindowParametersBuilder.BuildForShelve(
                mWkInfo, repSpec, null,
                mPendingChangesUpdater, mIncomingChangesUpdater, mShelvedChangesUpdater,
                mWorkspaceWindow, shelve.ChangesetId));

            if (mAttributesPanel.IsVisible)
                UpdateAttributesPanel(shelve);
        }

        void ApplyButton_Click(object sender, EventArgs e)
        {
            ChangesetInfo shelve = mShelvesList.GetSelectedShelve();

            if (shelve == null)
                return;

            // Closed with false, so the shelve stays selected while the merge view brings its
            // changes in.
            mDiffViewContainer.CloseDiffView(false);

            mMergeViewLauncher.MergeFrom(GetRepSpec(), shelve, EnumMergeType.MergeShelve, true);
        }

        void DeleteButton_Click(object sender, EventArgs e)
        {
            ChangesetInfo shelve = mShelvesList.GetSelectedShelve();

            if (shelve == null)
                return;

            // If the user declines, the method returns before any progress or deletion.
            if (!GuiMessage.ShowQuestion(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteShelveTitle),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.DeleteShelveQuestion, shelve.ChangesetId),
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton)))
                return;

            // Read before the worker starts, so the delete uses the repository of the shelve the
            // user confirmed.
            RepositorySpec repSpec = GetRepSpec();

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeletingShelve));

            // DeleteShelve runs as the waiter's thread operation. The after-operation delegate
            // hides the progress and handles the outcome.
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    Plastic.API.DeleteShelve(repSpec, shelve);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    // On failure the error is shown and the list and diff view are left as they
                    // were.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Closing with true also clears the list selection. Refresh then reloads the
                    // list without the deleted shelve.
                    mDiffViewContainer.CloseDiffView(true);
                    Refresh();
                });
        }

        RepositorySpec GetRepSpec()
        {
            // The list itself is the fallback IGetRepositorySpec. With no row selected, the result
            // is null.
            return QueryViewTableSelection.GetSelectedRepository(
                mShelvesList.PlasticTable, mShelvesList);
        }

        void UpdateAttributesPanel(ChangesetInfo shelve)
        {
            if (shelve == null)
            {
                mAttributesPanel.Clear();
                return;
            }

            // The repository is set before the id, so the attributes are looked up in the shelve's
            // own repository.
            mAttributesPanel.UpdateRepositorySpec(GetRepSpec());
            mAttributesPanel.UpdateInfo(shelve.Id);
        }

        void ReplaceContent(Control content)
        {
            // Keeps the control in place when it is already the shown content, instead of removing
            // it and adding it back.
            if (mContentPanel.Children.Contains(content))
                return;

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(content);
        }

        void BuildComponents(Window window, NotifyStatusBar notifyStatusBar, Action onCloseAction)
        {
            mHeader = DetailsViewHeader.CreateForSideView(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelvesViewTitle),
                onCloseAction, null, null, false);

            mShelvesList = new ShelvesList(mFillShelvesView.ShowContentOrEmptyState);
            // Selection drives the buttons, the diff view and the attributes panel through
            // Table_SelectionChanged.
            mShelvesList.Table.RowSelection.SelectionChanged += Table_SelectionChanged;

            mQueryPanel = new QueryPanel(mWkInfo, this, ViewType.ShelvesView, FIND_SHELVES);
            // The default query is loaded now, so the constructor's first Refresh already has a
            // query to run.
            mQueryPanel.LoadDefaultQuery();

            mFiltersPanel = new FiltersPanel(
                mWkInfo, Plastic.API.GetRepositorySpec(mWkInfo),
                PlasticGui.WorkspaceWindow.Filters.FilterableViewType.Shelves, this);

            // The text box narrows the table's rows. It reaches this view as IGetFilter, which
            // FillShelvesView is given.
            mFilterEntry = new FilterEntry(mShelvesList.PlasticTable, this);
            mFilterEntry.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;
            mFilterEntry.EnableDynamicWidth();

            Control buttonsArea = CreateButtonsArea();

            mAttributesPanel = new RepObjectAttributesPanel(
                Plastic.API.GetRepositorySpec(mWkInfo), mWorkspaceWindow, window);
            mAttributesPanel.IsVisible = false;

            mContentPanel = new Panel();
            mContentPanel.Children.Add(mShelvesList.Table);

            // The overlay wraps the content panel, so progress shows over whichever of the table
            // or the empty-state panel is present.
            OverlayProgressControl overlay = new OverlayProgressControl(mContentPanel);

            this.AddChildren(
                new Control[] { mHeader, buttonsArea, mQueryPanel, mFiltersPanel, mFilterEntry },
                null,
                overlay,
                null,
                new Control[] { mAttributesPanel });

            // Built last, because it takes the overlay, the buttons area and the filter entry, and
            // all of these must exist first.
            mProgressControls = new ProgressControlsForViews(
                notifyStatusBar, overlay, buttonsArea, mFilterEntry);
        }

        Control CreateButtonsArea()
        {
            StackPanel result = new StackPanel();
            result.Orientation = Avalonia.Layout.Orientation.Horizontal;
            result.Spacing = 5;
            result.Margin = new Thickness(5, 5, 5, 0);

            mApplyButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyShelveButton));
            // Both buttons start disabled until a row is selected. Their handlers are set through
            // mEventExceptionsCatcher so that Dispose can unset them.
            mApplyButton.IsEnabled = false;
            mEventExceptionsCatcher.SetClickEvent(mApplyButton, ApplyButton_Click);

            mDeleteButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.BtnDeleteShelve));
            mDeleteButton.IsEnabled = false;
            mEventExceptionsCatcher.SetClickEvent(mDeleteButton, DeleteButton_Click);

            result.Children.Add(mApplyButton);
            result.Children.Add(mDeleteButton);
            return result;
        }

        DetailsViewHeader mHeader;
        ShelvesList mShelvesList;
        QueryPanel mQueryPanel;
        FiltersPanel mFiltersPanel;
        FilterEntry mFilterEntry;
        Button mApplyButton;
        Button mDeleteButton;
        Panel mContentPanel;
        EmptyStatePanel mEmptyStatePanel;
        RepObjectAttributesPanel mAttributesPanel;
        ProgressControlsForViews mProgressControls;

        readonly WorkspaceInfo mWkInfo;
        readonly IDiffViewContainer mDiffViewContainer;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly Action<ShelvesView> mUnregisterViewAction;
        readonly FillShelvesView mFillShelvesView;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// The query text that the query panel's queries and the date-filter queries are built
        /// from.
        /// </summary>
        const string FIND_SHELVES = "find shelves";
    }
}
