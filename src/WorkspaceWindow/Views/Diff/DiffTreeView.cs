/*
 * Lists file differences in a list box, in one of two modes set by the constructor. The first mode
 * shows FileDifference items given through SetDifferences and tells its ISelectionListener on
 * every selection change. The second shows ClientDiffInfo items through FilterableDiffs, which
 * sets ItemsSource on each fill or filter, and routes changes through DiffsSelectionChanged. There
 * a before-listener may cancel a change, and the delayed listener hears only the last change of a
 * burst. Paths of the selections that are kept are recorded as viewed until the next Fill.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Threading;

using AppUiFramework.ControlBuilder;
using Codice.Client.BaseCommands.Differences;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// The files that differ, in path order, each with what happened to it; selecting one tells
    /// the listener. A diff panel's list holds the differences with their mounts, can be filtered
    /// by path, and tells its listeners before a selection changes and once it has settled.
    /// </summary>
    internal class DiffTreeView : ListBox
    {
        internal interface ISelectionListener
        {
            void OnSelectedDifferenceChanged(FileDifference difference);
        }

        /// <summary>
        /// Null when nothing is selected or the items are ClientDiffInfo, since the cast uses as.
        /// </summary>
        internal FileDifference SelectedDifference { get { return SelectedItem as FileDifference; } }
        internal FilterableDiffs DiffTree { get { return mDiffTree; } }

        // The theme's list box template: a derived control gets none of its own.
        protected override System.Type StyleKeyOverride { get { return typeof(ListBox); } }

        internal DiffTreeView(ISelectionListener listener)
        {
            mListener = listener;
            SelectionMode = SelectionMode.Single;
            ItemTemplate = new FuncDataTemplate<FileDifference>(
                (difference, scope) => BuildRow(difference), true);
            // Also fires with null when the selection is cleared; the selection-event flags don't
            // gate this handler.
            SelectionChanged += (sender, e) => mListener.OnSelectedDifferenceChanged(SelectedDifference);
        }

        internal DiffTreeView(
            WorkspaceInfo wkInfo,
            OverlappedView overlappedView,
            Window parent,
            NotifyStatusBar notifyStatusBar,
            IDelayedSelectionDidChangeListener delayedSelectionListener,
            IBeforeSelectionChangeListener beforeSelectionChangeListener,
            IProgressControls progressControls,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            object viewOptions,
            bool bIsMultipleSelection)
        {
            mDelayedSelectionListener = delayedSelectionListener;
            mBeforeSelectionChangeListener = beforeSelectionChangeListener;
            mDiffTree = new FilterableDiffs(this);
            SelectionMode = bIsMultipleSelection ? SelectionMode.Multiple : SelectionMode.Single;
            // A null row item builds an empty row rather than throwing.
            ItemTemplate = new FuncDataTemplate<ClientDiffInfo>(
                (diff, scope) => BuildRow(diff == null ? null : diff.DiffWithMount.Difference), true);
            SelectionChanged += DiffsSelectionChanged;
        }

        /// <summary>
        /// The list of a diff panel, for the given differences; the selection is cleared.
        /// </summary>
        internal void Fill(List<ClientDiff> diffs)
        {
            // Viewed marks belong to the previous differences, so a new fill starts with none.
            mViewed.Clear();
            mDiffTree.Fill(diffs.Select(d => new ClientDiffInfo(d.Mount, d.Diff)).ToList());
        }

        internal List<ClientDiffInfo> GetSelectedDiffs()
        {
            // SelectedItems is checked for null, and items of other types are skipped.
            return SelectedItems == null ?
                new List<ClientDiffInfo>() : SelectedItems.OfType<ClientDiffInfo>().ToList();
        }

        /// <summary>
        /// The differences the list shows, the filter applied.
        /// </summary>
        internal List<ClientDiff> GetDiffs()
        {
            // Items holds what the filter lets through, so filtered-out differences are not
            // returned.
            return Items.OfType<ClientDiffInfo>().Select(
                d => new ClientDiff(d.DiffWithMount.Mount, d.DiffWithMount.Difference)).ToList();
        }

        internal void DisableSelectionEvent()
        {
            mbSelectionEventDisabled = true;
        }

        internal void EnableSelectionEvent()
        {
            mbSelectionEventDisabled = false;
        }

        /// <summary>
        /// Keyed by path alone, so differences with the same path in different mounts share one
        /// mark.
        /// </summary>
        internal void MarkDiffSelectionAsViewed()
        {
            foreach (ClientDiffInfo diff in GetSelectedDiffs())
                mViewed.Add(diff.DiffWithMount.Difference.Path);
        }

        internal bool IsViewed(ClientDiffInfo diff)
        {
            return mViewed.Contains(diff.DiffWithMount.Difference.Path);
        }

        internal void Dispose()
        {
            SelectionChanged -= DiffsSelectionChanged;
        }

        /// <summary>
        /// A selection the listener cancels goes back to the previous one; a kept one is told once
        /// the dispatcher is idle, so a quick run of changes is told once.
        /// </summary>
        void DiffsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Restoring a cancelled selection raises this event again; mbRestoringSelection keeps
            // that from asking the listener a second time.
            if (mbSelectionEventDisabled || mbRestoringSelection)
                return;

            bool bCancel = false;
            if (mBeforeSelectionChangeListener != null)
                mBeforeSelectionChangeListener.OnBeforeSelectionChange(out bCancel);

            if (bCancel)
            {
                mbRestoringSelection = true;
                try
                {
                    // RemovedItems are the items this change deselected, so re-adding them after
                    // clearing puts back the previous selection and drops the new one.
                    SelectedItems.Clear();
                    foreach (object removed in e.RemovedItems)
                        SelectedItems.Add(removed);
                }
                finally
                {
                    // Reset in finally so that a throw while restoring does not leave every later
                    // event ignored.
                    mbRestoringSelection = false;
                }
                return;
            }

            MarkDiffSelectionAsViewed();

            // Each change bumps the counter and posts a check at background priority. Example:
            // three changes before the dispatcher is idle post checks for 1, 2 and 3; by the time
            // they run mSelectionRequest is 3, so only the third tells the listener.
            int request = ++mSelectionRequest;
            Dispatcher.UIThread.Post(() =>
            {
                if (request == mSelectionRequest && mDelayedSelectionListener != null)
                    mDelayedSelectionListener.OnDelayedSelectionDidChange();
            }, DispatcherPriority.Background);
        }

        internal void SetDifferences(List<FileDifference> differences)
        {
            // Selecting index 0 raises SelectionChanged, so the listener loads the first
            // difference; an empty list leaves nothing selected.
            ItemsSource = differences;
            if (differences.Count > 0)
                SelectedIndex = 0;
        }

        static Control BuildRow(FileDifference difference)
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;
            result.Spacing = 10;

            if (difference == null)
                return result;

            TextBlock type = TextBlocks.CreateTextBlock(GetTypeText(difference.Type));
            // A minimum width keeps the paths lined up when the type labels are shorter than it.
            type.MinWidth = 70;
            result.Children.Add(type);
            result.Children.Add(TextBlocks.CreateTextBlock(difference.Path));
            return result;
        }

        internal static string GetTypeText(FileDifference.DifferenceType type)
        {
            // Any type other than Added or Deleted is shown as changed.
            switch (type)
            {
                case FileDifference.DifferenceType.Added:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffAddedItem);
                case FileDifference.DifferenceType.Deleted:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffDeletedItem);
                default:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangedItem);
            }
        }

        /// <summary>
        /// The differences of a diff panel's list, of which it shows those whose path has the
        /// filter's text.
        /// </summary>
        internal class FilterableDiffs : IFilterableTable
        {
            internal ListBox Tree { get { return mList; } }

            internal FilterableDiffs(ListBox list)
            {
                mList = list;
            }

            internal void Fill(List<ClientDiffInfo> diffs)
            {
                mDiffs = diffs;
                Show();
            }

            /// <summary>
            /// A null filter, or one with an empty string, shows every difference.
            /// </summary>
            public void ApplyFilter(Filter filter)
            {
                mFilterText = filter == null ? null : filter.FilterString;
                Show();
            }

            void Show()
            {
                // A case-insensitive substring match on the path: the filter "SRC" keeps
                // "/src/a.cs". With a filter a new list is built each time; without one, the
                // filled list itself is the source.
                mList.ItemsSource = string.IsNullOrEmpty(mFilterText) ? mDiffs : mDiffs.Where(
                    d => d.DiffWithMount.Difference.Path.IndexOf(
                        mFilterText, System.StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }

            List<ClientDiffInfo> mDiffs = new List<ClientDiffInfo>();
            string mFilterText;

            readonly ListBox mList;
        }

        int mSelectionRequest;
        bool mbSelectionEventDisabled;
        bool mbRestoringSelection;

        readonly HashSet<string> mViewed = new HashSet<string>();
        readonly FilterableDiffs mDiffTree;
        readonly IDelayedSelectionDidChangeListener mDelayedSelectionListener;
        readonly IBeforeSelectionChangeListener mBeforeSelectionChangeListener;
        readonly ISelectionListener mListener;
    }
}
