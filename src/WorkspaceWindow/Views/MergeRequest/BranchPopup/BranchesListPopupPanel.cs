/*
 * Builds a fixed-size popup that lists a repository's branches for a merge request and reports the
 * branch the user clicks through IOperations.SelectBranch. It has two modes. SetForSource puts the
 * branches recently used in a workspace in the secondary section, while SetForDestination puts a
 * caller-given ancestor list there and passes the source branch id along. Both reset the model and
 * call Refresh, which queries the branches on a worker thread and installs the classified model on
 * the UI thread. Filter text narrows the model and is read again by each BranchPanel row to
 * highlight matches, and a single container shows the list, an empty state or an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BranchesList;

using AppUiFramework;
using AppUiFramework.Threading;
using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;

using FilterEntry = AppUiFramework.FilterEntry;
using PlasticAvalonia.WorkspaceWindow.BranchesList;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.BranchPopup
{
    internal class BranchesListPopupPanel : DockPanel, IFilterableTable, IRefreshableView
    {
        /// <summary>
        /// Marks source mode, where no source branch exists yet; destination mode replaces it with
        /// the chosen source branch id.
        /// </summary>
        private const long NO_SOURCE_BRANCH = -1;
        private const double POPUP_WIDTH = 350f;
        private const double POPUP_HEIGHT = 280f;

        internal ErrorPanel ErrorPanel { get => mErrorPanel; }
        internal EmptyStatePanel EmptyStatePanel { get => mEmptyStatePanel; }
        internal ScrollViewer ScrollViewer { get => mScrollViewer; }

        internal BranchesListModel BranchesListModel { get => mBranchesListModel; }
        internal BranchInfo MainBranch { get => mMainBranch; }

        /// <summary>
        /// Callback through which a clicked row hands its branch back to the owner of the popup.
        /// </summary>
        internal interface IOperations
        {
            void SelectBranch(BranchInfo branchInfo);
        }

        internal BranchesListPopupPanel(IOperations operations, RepositorySpec repSpec)
        {
            Width = POPUP_WIDTH;
            Height = POPUP_HEIGHT;

            mRepSpec = repSpec;

            BuildComponents(
                operations,
                out mProgressBar,
                out mFilterEntry,
                out mEmptyStatePanel,
                out mErrorPanel,
                out mBranchesList,
                out mScrollViewer,
                out mListContainerPanel);

            // mBranchesListModel already holds the empty model from its field initializer, which
            // runs before this body, so the container starts on the matching empty or error view.
            SetupEmptyStateVisibility();
        }

        /// <summary>
        /// Source mode: the secondary branches come from the recent-branches settings of this
        /// workspace, and no source branch id is passed to the classifier.
        /// </summary>
        internal void SetForSource(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            mSourceBranchId = NO_SOURCE_BRANCH;
            /*
             * Clear ancestors from the destination scenario, in case the user
             * was in destination mode.
             */
            mOrderedAncestorBranchGuids.Clear();

            /*
             * The branches list view presents the “secondary” section as “Workspace”
             * in source mode — those branches recently checked out into this
             * workspace, persisted keyed by the workspace id.
             */
            mSecondarySectionName = PlasticLocalization.GetString(
                PlasticLocalization.Name.BranchesListWorkspaceSection);

            // The fresh empty model plus a null items source clear the previous results at once,
            // so they are not shown while the new query runs.
            mBranchesListModel = new BranchesListModel();
            SetItemsSource(null);
            Refresh();
        }

        /// <summary>
        /// Destination mode: mWkInfo is set to null so ResolveSecondaryBranchGuids falls back to
        /// the ancestor GUIDs, kept in the order given.
        /// </summary>
        internal void SetForDestination(long sourceBranchId, List<BranchInfo> ancestors)
        {
            mWkInfo = null;
            mSourceBranchId = sourceBranchId;
            /*
             * The ancestors are provided by the caller and used as-is.
             */
            mOrderedAncestorBranchGuids.Clear();
            foreach (BranchInfo ancestor in ancestors)
                mOrderedAncestorBranchGuids.Add(ancestor.GUID);

            /*
             * The branches list view presents the “secondary” section as “Ancestor”
             * in destination mode — the passed-in branches are all ancestors of the
             * chosen source branch.
             */
            mSecondarySectionName = PlasticLocalization.GetString(
                PlasticLocalization.Name.BranchesListAncestorSection);

            mBranchesListModel = new BranchesListModel();
            SetItemsSource(null);
            Refresh();
        }

        /// <summary>
        /// Does nothing until one of the SetFor methods has chosen a section name. The query runs
        /// on a worker thread, and the results are applied on the UI thread only if the mode has
        /// not changed in the meantime.
        /// </summary>
        internal void Refresh()
        {
            if (mSecondarySectionName == null)
                return;

            // These copies are taken now so the worker and the completion delegate use the mode
            // that was active when the load started. The completion delegate compares them with
            // the fields to spot a newer SetFor call.
            string sectionName = mSecondarySectionName;
            long sourceBranchId = mSourceBranchId;

            List<Guid> secondaryBranchGuids = ResolveSecondaryBranchGuids();

            mProgressBar.IsVisible = false;

            bool isOperationFinished = false;

            // The progress bar appears only if loading takes longer than a second. The closure
            // reads isOperationFinished, so a load that finishes first never shows it.
            Task.Delay(System.TimeSpan.FromMilliseconds(1000)).ContinueWith(
                (
                    Task task,
                    object state
                ) =>
                {
                    PlasticDispatcher.Post(() =>
                    {
                        if (isOperationFinished)
                            return;

                        mProgressBar.IsVisible = true;
                    });
                },
                null);

            BranchesListModel loadedModel = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter(50);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Runs off the UI thread and reads no mutable fields. Everything it needs was
                    // captured in locals beforehand, and its output goes to loadedModel.
                    QueryResult branchesQueryResult = PlasticGui.Plastic.API.FindQuery(
                        mRepSpec, "find branch");

                    loadedModel = new BranchesListModel(
                        new ClassifiedBranchesList(
                            branchesQueryResult.Result[0].Cast<BranchInfo>().ToList(),
                            secondaryBranchGuids,
                            WellKnownGuids.MainBranch,
                            sourceBranchId),
                        sectionName);
                },
                /*afterOperationDelegate*/ delegate
                {
                    isOperationFinished = true;

                    // A later SetForSource or SetForDestination changed the mode, so these results
                    // are dropped. The newer Refresh will show its own.
                    if (sourceBranchId != mSourceBranchId
                        || sectionName != mSecondarySectionName)
                        return;

                    mProgressBar.IsVisible = false;

                    if (waiter.Exception != null)
                    {
                        mLog.ErrorFormat("Error loading branches: {0}", waiter.Exception.Message);
                        mLog.DebugFormat("Stack trace: {0}", waiter.Exception.StackTrace);

                        // A model carrying only the exception makes SetupEmptyStateVisibility
                        // switch the container to the error panel.
                        mBranchesListModel = new BranchesListModel { Exception = waiter.Exception };
                        SetItemsSource(mBranchesListModel.ItemsSource);
                        return;
                    }

                    mBranchesListModel = loadedModel;
                    mMainBranch = mBranchesListModel.ClassifiedBranchesList?.MainBranch;

                    // Text may have been typed while the query ran, so the current filter is
                    // applied to the new model before it is shown.
                    mBranchesListModel.ApplyFilter(new Filter(mFilterEntry.GetText()));
                    SetItemsSource(mBranchesListModel.ItemsSource);
                });
        }

        internal void ClearFilter()
        {
            mFilterEntry.ClearFilter();
        }

        internal void Dispose()
        {
            mEmptyStatePanel.Dispose();
            mErrorPanel.Dispose();
        }

        /// <summary>
        /// Called with new filter text. Setting the items source again rebuilds the rows, so each
        /// BranchPanel redraws its highlights from the new text.
        /// </summary>
        void IFilterableTable.ApplyFilter(Filter filter)
        {
            mBranchesListModel.ApplyFilter(filter);
            SetItemsSource(mBranchesListModel.ItemsSource);
        }

        void IRefreshableView.Refresh()
        {
            Refresh();
        }

        /// <summary>
        /// In source mode this reads the recent branches stored for the workspace id. Otherwise it
        /// returns a copy of the ancestor GUIDs, so a later SetForDestination clearing the field
        /// cannot change the list the worker thread is using.
        /// </summary>
        private List<Guid> ResolveSecondaryBranchGuids()
        {
            if (mWkInfo != null)
            {
                return RecentBranchesSettings.GetRecentBranches(
                    PlasticGuiConfig.GetConfigFile(), mWkInfo.Id);
            }

            return new List<Guid>(mOrderedAncestorBranchGuids);
        }

        /// <summary>
        /// Clearing ItemsSource first makes the control regenerate its items even when the same
        /// collection object is passed again. The scroll offset is saved and restored around the
        /// swap.
        /// </summary>
        private void SetItemsSource(IEnumerable itemsSource)
        {
            Vector scrollPosition = mScrollViewer.Offset;
            mBranchesList.ItemsSource = null;

            mBranchesList.ItemsSource = itemsSource;

            mScrollViewer.Offset = scrollPosition;

            SetupEmptyStateVisibility();
        }

        /// <summary>
        /// Errors take priority over emptiness: a model with an exception shows the error panel
        /// even if it has no items.
        /// </summary>
        private void SetupEmptyStateVisibility()
        {
            if (mBranchesListModel.HasErrors)
            {
                ShowErrorPanel(mBranchesListModel.Exception);
                return;
            }

            if (mBranchesListModel.IsEmpty)
            {
                ShowEmptyStatePanel();
                return;
            }

            HideEmptyStatePanel();
        }

        /// <summary>
        /// The container holds exactly one child. When that child is already the wanted panel it is
        /// left alone, and only the error text is updated.
        /// </summary>
        private void ShowErrorPanel(Exception exception)
        {
            mErrorPanel.SetError(exception);
            if (mListContainerPanel.Children[0] == mErrorPanel)
                return;

            mListContainerPanel.Children.Clear();
            mListContainerPanel.AddChildren(null, null, mErrorPanel);
        }

        private void ShowEmptyStatePanel()
        {
            if (mListContainerPanel.Children[0] == mEmptyStatePanel)
                return;

            mListContainerPanel.Children.Clear();
            mListContainerPanel.AddChildren(null, null, mEmptyStatePanel);
        }

        private void HideEmptyStatePanel()
        {
            if (mListContainerPanel.Children[0] == mScrollViewer)
                return;

            mListContainerPanel.Children.Clear();
            mListContainerPanel.AddChildren(null, null, mScrollViewer);
        }

        /// <summary>
        /// The constructor passes its readonly fields as these out arguments, so each assignment
        /// here already sets the field. That is why later helpers can read mProgressBar and
        /// mFilterEntry directly.
        /// </summary>
        private void BuildComponents(
            IOperations operations,
            out ProgressBar progressBar,
            out FilterEntry filterEntry,
            out EmptyStatePanel emptyStatePanel,
            out ErrorPanel errorPanel,
            out ItemsControl branchesList,
            out ScrollViewer scrollViewer,
            out DockPanel listContainerPanel)
        {
            Panel progressBarPanel = CreateProgressBarPanel(out progressBar);

            Panel filterPanel = BuildFilterPanel(out filterEntry);

            // The text is read when a row draws, not when it is built, so recycled rows pick up
            // the current filter.
            Func<string> fetchFilterText = delegate
            {
                return mFilterEntry.GetText();
            };

            listContainerPanel = new DockPanel();

            emptyStatePanel = new EmptyStatePanel(null, null);

            errorPanel = new ErrorPanel(this);

            // A virtualizing panel creates row controls only for the visible part of the list.
            branchesList = new ItemsControl
            {
                ItemsPanel = new FuncTemplate<Panel>(() => new VirtualizingStackPanel())
            };
            // Both templates allow recycling, so a BranchPanel may be reused for another branch
            // and updated through OnDataContextChanged.
            branchesList.DataTemplates.Add(
                new FuncDataTemplate<BranchInfo>((branchInfo, _) => new BranchPanel(fetchFilterText, operations), true));
            branchesList.DataTemplates.Add(
                new FuncDataTemplate<SectionInfo>((sectionInfo, _) => new PlasticAvalonia.WorkspaceWindow.BranchesList.SectionPanel(), true));

            scrollViewer = new ScrollViewer
            {
                Content = branchesList
            };

            listContainerPanel.AddChildren(null, null, scrollViewer);

            // Progress bar and filter are docked above, and the list container fills the space
            // left over.
            this.AddChildren(
                new Panel[] { progressBarPanel, filterPanel },
                null,
                listContainerPanel);
        }

        private Panel CreateProgressBarPanel(out ProgressBar progressBar)
        {
            const int PROGRESS_BAR_HEIGHT = 1;

            progressBar = ProgressBars.CreateProgressBar();

            // Indeterminate and hidden at first; Refresh shows it only for loads that take longer
            // than a second.
            mProgressBar.IsIndeterminate = true;
            mProgressBar.IsVisible = false;
            mProgressBar.MinHeight = PROGRESS_BAR_HEIGHT;
            mProgressBar.Height = PROGRESS_BAR_HEIGHT;
            mProgressBar.VerticalAlignment = VerticalAlignment.Top;
            mProgressBar.HorizontalAlignment = HorizontalAlignment.Stretch;

            var progressBarPanel = new DockPanel
            {
                Height = PROGRESS_BAR_HEIGHT
            };

            progressBarPanel.AddChildren(null, null, progressBar);

            return progressBarPanel;
        }

        private Panel BuildFilterPanel(out FilterEntry filterEntry)
        {
            filterEntry = new FilterEntry(this, this);
            filterEntry.EnableDynamicWidth();

            var filterPanel = new DockPanel
            {
                Margin = new Thickness(10, 5)
            };
            filterPanel.AddChildren(null, null, mFilterEntry);

            return filterPanel;
        }

        static readonly ILog mLog = LogManager.GetLogger("BranchesListPopupPanel");

        List<Guid> mOrderedAncestorBranchGuids = new();

        long mSourceBranchId = NO_SOURCE_BRANCH;

        WorkspaceInfo mWkInfo;
        RepositorySpec mRepSpec;

        string mSecondarySectionName;

        BranchInfo mMainBranch;

        BranchesListModel mBranchesListModel = new();

        readonly ProgressBar mProgressBar;
        readonly FilterEntry mFilterEntry;
        readonly EmptyStatePanel mEmptyStatePanel;
        readonly ErrorPanel mErrorPanel;
        readonly ItemsControl mBranchesList;
        readonly ScrollViewer mScrollViewer;
        readonly DockPanel mListContainerPanel;
    }

    /// <summary>
    /// One clickable row for a branch. It tracks press state across pointer events and calls
    /// SelectBranch on a full left click that ends inside the row.
    /// </summary>
    internal class BranchPanel : DockPanel
    {
        internal BranchPanel(
            Func<string> fetchFilterText,
            BranchesListPopupPanel.IOperations operations)
        {
            mFetchFilterText = fetchFilterText;
            mOperations = operations;

            BuildComponents(out mBranchNameTextBlock);
        }

        internal void UpdateBranchInfo(BranchInfo branchInfo)
        {
            mBranchInfo = branchInfo;

            Redraw(branchInfo);
        }

        /// <summary>
        /// The hover background also shows when no press is in progress.
        /// </summary>
        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);
            this.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ExpandDownMouseOver);
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);

            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                this.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ExpandDownPressed);

                mIsPressed = true;
            }
        }

        /// <summary>
        /// A selection needs both a left press that began on this row and a release point that hits
        /// this row or one of its children. A press that is dragged off and released elsewhere
        /// selects nothing.
        /// </summary>
        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);

            this.Background = mIsPressed ?
                ThemeBrushes.GetBrush(ThemeBrushes.Name.ExpandDownMouseOver) : ThemeBrushes.GetBrush(ThemeBrushes.Name.SceneBackground);

            // Rows without a bound branch only reset their background.
            if (mBranchInfo == null)
                return;

            if (mIsPressed && e.InitialPressMouseButton == MouseButton.Left)
            {
                mIsPressed = false;
                e.Handled = true;

                // if mouse is inside this button
                if (this.GetVisualsAt(e.GetPosition(this)).Any(c => this.Equals(c) || this.IsVisualAncestorOf(c)))
                {
                    mOperations.SelectBranch(mBranchInfo);
                }
            }
        }
        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);

            // While the button is still held after leaving the row, the pressed look is kept so
            // returning and releasing can still select.
            this.Background = mIsPressed ?
                ThemeBrushes.GetBrush(ThemeBrushes.Name.ExpandDownPressed) : ThemeBrushes.GetBrush(ThemeBrushes.Name.SceneBackground);
        }

        /// <summary>
        /// Losing capture cancels the pending press, so a later release cannot select.
        /// </summary>
        protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
        {
            base.OnPointerCaptureLost(e);

            this.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.SceneBackground);

            mIsPressed = false;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            mIsPressed = false;
        }

        /// <summary>
        /// Needed because templates recycle rows: a new DataContext means a different branch, so
        /// name and tooltip are redrawn.
        /// </summary>
        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            var branchInfo = this.DataContext as BranchInfo;
            if (branchInfo == null)
                return;

            mBranchInfo = branchInfo;

            Redraw(branchInfo);
        }

        private void Redraw(BranchInfo branchInfo)
        {
            string filterText = mFetchFilterText();

            SetBranchName(branchInfo.Name, filterText);

            // An empty formatted comment falls back to the localized "no comments" text in the
            // tooltip.
            string comment = CommentFormatter.GetFormattedComment(
                branchInfo.Comment);

            ToolTip.SetTip(this, string.IsNullOrEmpty(comment)
                ? PlasticLocalization.GetString(PlasticLocalization.Name.NoCommentsEntered)
                : comment);
        }

        private void SetBranchName(
            string branchInfoName,
            string filterText)
        {
            // Both the runs and the plain text are cleared, because a recycled row may still hold
            // highlighted runs from its previous branch.
            mBranchNameTextBlock.Inlines?.Clear();
            mBranchNameTextBlock.Text = null;

            if (string.IsNullOrEmpty(filterText))
            {
                mBranchNameTextBlock.Text = branchInfoName;
                return;
            }

            SetInlines(
                mBranchNameTextBlock,
                branchInfoName,
                filterText);
        }

        /// <summary>
        /// Splits the name into matching and non-matching segments. Matches use the primary brush
        /// and semibold weight, and the rest use the secondary brush and regular weight.
        /// </summary>
        private static void SetInlines(
            TextBlock target,
            string text,
            string filterText)
        {
            foreach (TextMatches.TextMatch textMatch in TextMatches.Get(
                         text, filterText))
            {
                IBrush textColor = textMatch.Matches ?
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.LabelPrimary) : ThemeBrushes.GetBrush(ThemeBrushes.Name.LabelSecondary);

                FontWeight fontWeight = textMatch.Matches ?
                    FontWeight.SemiBold : FontWeight.Regular;

                target.Inlines?.Add(new Avalonia.Controls.Documents.Run(
                    textMatch.Text)
                {
                    Foreground = textColor,
                    FontWeight = fontWeight
                });
            }
        }

        private void BuildComponents(
            out TextBlock branchNameTextBlock)
        {
            // Starts on the normal scene background; the pointer handlers switch between this,
            // hover and pressed brushes.
            this.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.SceneBackground);

            branchNameTextBlock = TextBlocks.CreateTextBlock();
            branchNameTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            branchNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
            branchNameTextBlock.Margin = new Thickness(10, 5);

            this.AddChildren(
                null,
                null,
                branchNameTextBlock);
        }

        BranchInfo mBranchInfo;

        /// <summary>
        /// Set only by a left press on this row. It is cleared on release, capture loss or focus
        /// loss.
        /// </summary>
        bool mIsPressed;

        readonly Func<string> mFetchFilterText;

        readonly TextBlock mBranchNameTextBlock;

        readonly BranchesListPopupPanel.IOperations mOperations;
    }
}
