/*
 * Loads an item's history off the UI thread, fills the left-hand list with it, and drives the
 * right-hand details from whichever row is selected. The constructor builds the header, the
 * details panels and the grid, then runs the first Refresh. Refresh replaces the list and selects
 * again the revision remembered in mSelectedRevisionId. Row selection changes and the header
 * panel's mode switch both end in ShowSelectedEntry, which chooses what the header and content
 * panels show. The close button and Escape both go through Dispose, which unregisters the view and
 * returns the window to its main view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Controls.Templates;
using Avalonia.Input;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.HistoryView;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.History.Details;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;

namespace PlasticAvalonia.WorkspaceWindow.Views.History
{
    /// <summary>
    /// Side view with the history of one item: the changesets that brought a new revision of it
    /// (or removed it) on the left, and the selected one's details on the right, with its diff
    /// against the revision before or its annotation.
    /// </summary>
    internal class HistoryView : DockPanel,
        IRefreshableView,
        IDisposable,
        HistoryHeaderPanel.IModeChangeListener,
        PropertiesHeaderTitlePanel.ILaunchDiffs
    {
        internal DetailsViewHeader Header { get { return mHeader; } }

        internal HistoryView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window window,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IWorkspaceWindow workspaceWindow,
            RevisionInfo revInfo,
            string name,
            string cmPath,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mCmPath = cmPath;
            // The revision the view was opened for is the one the first Refresh selects; it
            // changes later to whichever revision the user picks.
            mSelectedRevisionId = revInfo.Id;
            mOverlappedView = overlappedView;
            mRegisterDiffWindows = registerDiffWindows;
            mRefreshView = refreshView;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;

            Codice.Client.Common.EventTracking.TrackFeatureUseEvent.For(repSpec, "history");

            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ControlBackground);

            // The title carries the item's name, and the header's close action is CloseSubview, so
            // closing it disposes the whole view.
            mHeader = DetailsViewHeader.CreateForSideView(
                PlasticLocalization.GetString(PlasticLocalization.Name.HistoryViewTitle, name),
                CloseSubview, null, null, true);

            // The view itself is passed twice, since it implements both the mode-change listener
            // and the diff-launching interface. The panel starts hidden and is filled once an
            // entry is selected.
            mHeaderPanel = new HistoryHeaderPanel(repSpec, this, this);
            mHeaderPanel.Hide();

            mContentPanel = new HistoryContentPanel(
                wkInfo, repSpec, window, cmPath, revInfo.ItemId, notifyStatusBar,
                overlappedView, pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceWindow, refreshView, registerDiffWindows);

            // Docked at the top; the content added after it fills the rest, since a DockPanel's
            // last child takes the remaining space by default.
            DockPanel.SetDock(mHeader, Dock.Top);
            Children.Add(mHeader);
            // BuildContentPanel must run before the Refresh below, because it creates mSource,
            // which the end of the load writes to.
            Children.Add(BuildContentPanel());

            ((IRefreshableView)this).Refresh();
        }

        void IRefreshableView.Refresh()
        {
            // The first delegate fills this and the second reads it once the first has finished.
            List<ChangesetInfo> entries = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    entries = LoadItemHistory.ForPath(mRepSpec, mCmPath);
                },
                delegate
                {
                    // On failure the list and selection are left as they were before this refresh.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(waiter.Exception);
                        return;
                    }

                    // Kept beside the grid source because ShowSelectedEntry looks up the entry
                    // that follows the selected one by its index in this list.
                    mEntries = entries;
                    mSource.Items = entries;
                    // FindIndex gives -1 when the remembered revision is no longer in the history;
                    // SelectEntry turns that into the first row.
                    SelectEntry(entries.FindIndex(
                        e => e is HistoryRevision && ((HistoryRevision)e).Revision.Id == mSelectedRevisionId));
                });
        }

        /// <summary>
        /// Unregistering and showing the main view come first, so the window goes back to its
        /// main view before the panels are disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            // The window reference may be null, and then there is nothing to unregister from.
            mWorkspaceWindow?.UnregisterView(ViewType.HistoryView, this, this, null);

            mOverlappedView.ShowMainView();

            // Detached before the panels are disposed, so a selection change during teardown can't
            // call ShowSelectedEntry on them.
            mSource.RowSelection.SelectionChanged -= RowSelection_SelectionChanged;
            mHeader.Dispose();
            mHeaderPanel.Dispose();
            mContentPanel.Dispose();
        }

        void HistoryHeaderPanel.IModeChangeListener.OnModeChanged()
        {
            // Switching between diff and annotate redraws the entry already selected, with no new
            // load.
            ShowSelectedEntry();
        }

        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchBranchDiffs(BranchInfo branchInfo)
        {
            // The diff window is opened with the same workspace, repository and updaters this view
            // was built with.
            DiffWindow.LaunchBranchDiffs(
                mWkInfo, mRepSpec, mRegisterDiffWindows, mRefreshView,
                mPendingChangesUpdater, mIncomingChangesUpdater, mShelvedChangesUpdater,
                mWorkspaceWindow, branchInfo);
        }

        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchChangesetDiffs(long changesetId)
        {
            DiffWindow.LaunchChangesetDiffs(
                mWkInfo, mRepSpec, mRegisterDiffWindows, mRefreshView,
                mPendingChangesUpdater, mIncomingChangesUpdater, mShelvedChangesUpdater,
                mWorkspaceWindow, changesetId);
        }

        /// <summary>
        /// Escape closes the side view as its close button does, the focus moved to that button
        /// first: a focused row of the list can't leave the window's tree with the view.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key == Key.Escape)
            {
                mHeader.CloseButton.Focus();
                CloseSubview();
                // Marked handled so the Escape press doesn't go on to controls further out.
                e.Handled = true;
            }
        }

        void RowSelection_SelectionChanged(
            object sender, TreeSelectionModelSelectionChangedEventArgs<ChangesetInfo> e)
        {
            ShowSelectedEntry();
        }

        void SelectEntry(int index)
        {
            // With no entries, no row can be selected and no selection change would fire, so the
            // details are reset directly: a null selection hides the header and shows the empty
            // state.
            if (mEntries.Count == 0)
            {
                ShowSelectedEntry();
                return;
            }

            // Example: index -1 (revision not found) becomes 0, so the top row is selected.
            mSource.RowSelection.SelectedIndex = Math.Max(0, index);
        }

        /// <summary>
        /// A file revision shows its diff with the revision before it (the one below in the
        /// list), or its annotation; a directory revision shows nothing to compare.
        /// </summary>
        void ShowSelectedEntry()
        {
            // Null when no row is selected; that case falls into the branch for entries that are
            // not revisions.
            ChangesetInfo selected = mSource.RowSelection.SelectedItem;

            // A removed entry has its own header info and content state; mSelectedRevisionId stays
            // on the last revision shown.
            if (selected is RemovedRealizationInfo)
            {
                mHeaderPanel.SetRemovedRealizationInfo((RemovedRealizationInfo)selected);
                mContentPanel.ShowRemoveRealizationInfo();
                return;
            }

            HistoryRevision revision = selected as HistoryRevision;

            if (revision == null)
            {
                mHeaderPanel.Hide();
                mContentPanel.ShowEmptyState();
                return;
            }

            // Remembered so the next Refresh selects this revision again.
            mSelectedRevisionId = revision.Revision.Id;
            mHeaderPanel.SetHistoryRevision(revision);

            // Only item revisions have content to diff or annotate; any other type gets the empty
            // state once the header is filled.
            if (revision.Type != EnumRevisionType.ItemRevision)
            {
                mContentPanel.ShowEmptyState();
                return;
            }

            if (mHeaderPanel.SelectedSegment == HistoryHeaderPanel.ANNOTATE_SEGMENT)
            {
                mContentPanel.ShowAnnotate(revision);
                return;
            }

            // The revision before is the next entry down, but TakeWhile stops at the first
            // non-revision entry. Example: with [r3, r2, removed, r1], r3 pairs with r2, while r2
            // gets null because the removed entry comes right after it; the last entry also gets
            // null.
            HistoryRevision previous = mEntries
                .Skip(mEntries.IndexOf(selected) + 1)
                .TakeWhile(e => e is HistoryRevision)
                .Cast<HistoryRevision>()
                .FirstOrDefault();

            mContentPanel.ShowDifferences(previous, revision);
        }

        void CloseSubview()
        {
            ((IDisposable)this).Dispose();
        }

        Control BuildContentPanel()
        {
            // Starts with an empty list; Refresh replaces Items once the history has loaded.
            mSource = new FlatTreeDataGridSource<ChangesetInfo>(new List<ChangesetInfo>());
            // Removed entries show their changeset number followed by the localized deleted-item
            // label in parentheses; all others show just the number.
            mSource.Columns.Add(BuildColumn(PlasticLocalization.Name.ChangesetColumn,
                e => e is RemovedRealizationInfo ?
                    string.Format("{0} ({1})", e.ChangesetId, PlasticLocalization.GetString(
                        PlasticLocalization.Name.DiffDeletedItem)) :
                    e.ChangesetId.ToString()));
            mSource.Columns.Add(BuildColumn(PlasticLocalization.Name.BranchColumn,
                e => e.BranchName));
            mSource.Columns.Add(BuildColumn(PlasticLocalization.Name.DateColumn,
                RepObjectPropertiesView.GetCreationDateString));
            // The owner is resolved using the repository's server.
            mSource.Columns.Add(BuildColumn(PlasticLocalization.Name.OwnerColumn,
                e => RepObjectPropertiesView.GetOwner(mRepSpec.Server, e)));
            mSource.Columns.Add(BuildColumn(PlasticLocalization.Name.CommentColumn,
                RepObjectPropertiesView.GetComment));
            // Single selection makes SelectedItem the only entry the details describe.
            mSource.RowSelection.SingleSelect = true;
            mSource.RowSelection.SelectionChanged += RowSelection_SelectionChanged;

            TreeDataGrid table = TreeDataGrids.CreateTreeDataGrid(new Thickness(0));
            table.Source = mSource;

            DockPanel detailsPanel = new DockPanel();
            DockPanel.SetDock(mHeaderPanel, Dock.Top);
            detailsPanel.Children.Add(mHeaderPanel);
            detailsPanel.Children.Add(mContentPanel);

            Grid result = new Grid();
            // The table takes 40% and the details 60% of the width left after the splitter.
            // Example: 1004 pixels with a 4-pixel splitter gives 400 and 600. The table stays in
            // column 0, which is the default.
            result.ColumnDefinitions = new ColumnDefinitions("0.4*,Auto,0.6*");

            GridSplitter splitter = Splitters.CreateVerticalSplitter();
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(detailsPanel, 2);

            result.Children.Add(table);
            result.Children.Add(splitter);
            result.Children.Add(detailsPanel);
            return result;
        }

        /// <summary>
        /// Each cell is a plain text block built from getText, with empty text when the row has no
        /// entry, in a column sized to its content.
        /// </summary>
        static TemplateColumn<ChangesetInfo> BuildColumn(
            PlasticLocalization.Name header, Func<ChangesetInfo, string> getText)
        {
            return new TemplateColumn<ChangesetInfo>(
                PlasticLocalization.GetString(header),
                new FuncDataTemplate<ChangesetInfo>((entry, scope) =>
                    TextBlocks.CreateTextBlock(entry == null ? string.Empty : getText(entry))),
                null,
                GridLength.Auto);
        }

        /// <summary>
        /// Assigned in BuildContentPanel rather than the constructor, so it can't be readonly.
        /// </summary>
        FlatTreeDataGridSource<ChangesetInfo> mSource;
        /// <summary>
        /// Starts empty so SelectEntry and ShowSelectedEntry can run before the first load
        /// finishes.
        /// </summary>
        List<ChangesetInfo> mEntries = new List<ChangesetInfo>();
        long mSelectedRevisionId;

        readonly DetailsViewHeader mHeader;
        readonly HistoryHeaderPanel mHeaderPanel;
        readonly HistoryContentPanel mContentPanel;

        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly string mCmPath;
        readonly OverlappedView mOverlappedView;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IRefreshView mRefreshView;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
    }
}
