/*
 * Shows the branches of a workspace's repository in a filterable flyout and switches to the one
 * clicked. SetWorkspace clears the model and the list. Refresh then loads in the background,
 * recording the current branch as recent before reading the recent ones. On the UI thread it swaps
 * in the new model with the current filter text applied. SetItemsSource is the one place that
 * picks the list, the empty state panel or the error panel for display, and filtering re-filters
 * the held model without reloading.
 */
using System;
using System.Collections;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList;

using FilterEntry = AppUiFramework.FilterEntry;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList
{
    /// <summary>
    /// The flyout of the topbar's working object button: a filter box over the main branch, the
    /// branches the workspace was lately on and the other ones; a click on a branch switches the
    /// workspace to it, and an empty result offers to create a branch named after the filter.
    /// </summary>
    internal class BranchesListPopupPanel : DockPanel, IFilterableTable, IRefreshableView
    {
        /// <summary>
        /// Actions the owner carries out; the panel itself calls SwitchToBranch from a row click
        /// and hands the whole interface to the empty state panel.
        /// </summary>
        internal interface IOperations
        {
            void SwitchToBranch(BranchInfo branchInfo);
            void CreateNewBranch(string proposedBranchName);
        }

        /// <summary>
        /// Null until a load finds the branch with the main branch's well-known GUID, and null
        /// again after SetWorkspace.
        /// </summary>
        internal BranchInfo MainBranch { get { return mMainBranch; } }
        internal ItemsControl BranchesList { get { return mBranchesList; } }

        internal BranchesListPopupPanel(IOperations operations)
        {
            mOperations = operations;

            Width = POPUP_WIDTH;
            Height = POPUP_HEIGHT;

            BuildComponents();
            // Runs the panel choice once on the initial empty model, before any workspace is set.
            SetItemsSource(mBranchesListModel.ItemsSource);
        }

        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            // Dropping the old model and main branch keeps the previous workspace's branches from
            // showing until a Refresh loads the new ones.
            mMainBranch = null;
            mBranchesListModel = new BranchesListModel();
            SetItemsSource(null);
        }

        /// <summary>
        /// The working object changed (a switch or an update): the list is loaded again, so the
        /// branch the workspace is now on comes first among the recent ones.
        /// </summary>
        internal void UpdateWorkingBranch(
            string objectType, string objectName, string repository, string server)
        {
            Refresh();
        }

        internal void Refresh()
        {
            // Nothing can load before SetWorkspace.
            if (mWkInfo == null)
                return;

            // The workspace is captured so that the background work and the staleness check both
            // use the one this call started with, even if SetWorkspace runs meanwhile.
            WorkspaceInfo wkInfo = mWkInfo;
            BranchesListModel loadedModel = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(50);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    RepositorySpec repSpec = PlasticGui.Plastic.API.GetRepositorySpec(wkInfo);
                    BranchInfo workingBranch = PlasticGui.WorkingObjectInfo.Calculate(wkInfo).BranchInfo;

                    // The current branch is stored as recent before the recent list is read below,
                    // so it is among the recent branches of this same load.
                    if (workingBranch != null)
                        PlasticGui.WorkspaceWindow.BranchesList.RecentBranchesSettings.AddRecentBranch(
                            PlasticGuiConfig.GetConfigFile(), wkInfo.Id, workingBranch.GUID);

                    QueryResult branchesQueryResult = PlasticGui.Plastic.API.FindQuery(
                        repSpec, "find branch");

                    // Result[0] is the first result set of the query, here all the branches; the
                    // classified list splits them using the recent GUIDs and the main branch GUID.
                    loadedModel = new BranchesListModel(
                        new ClassifiedBranchesList(
                            branchesQueryResult.Result[0].Cast<BranchInfo>().ToList(),
                            PlasticGui.WorkspaceWindow.BranchesList.RecentBranchesSettings.GetRecentBranches(
                                PlasticGuiConfig.GetConfigFile(), wkInfo.Id),
                            WellKnownGuids.MainBranch));
                },
                /*afterOperationDelegate*/ delegate
                {
                    // A load for a workspace that is no longer shown is dropped.
                    if (wkInfo != mWkInfo)
                        return;

                    // A failed load still replaces the model, with one that carries the exception,
                    // so the error panel shows instead of stale branches.
                    if (waiter.Exception != null)
                    {
                        mLog.ErrorFormat("Error loading branches: {0}", waiter.Exception.Message);

                        mBranchesListModel = new BranchesListModel { Exception = waiter.Exception };
                        SetItemsSource(mBranchesListModel.ItemsSource);
                        return;
                    }

                    mBranchesListModel = loadedModel;
                    // The text in the filter box is applied again, so a filter typed before or
                    // during the load still holds.
                    mBranchesListModel.ApplyFilter(new Filter(mFilterEntry.GetText()));
                    mMainBranch = loadedModel.ItemsSource.OfType<BranchInfo>()
                        .FirstOrDefault(b => b.GUID == WellKnownGuids.MainBranch);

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

        void IFilterableTable.ApplyFilter(Filter filter)
        {
            mBranchesListModel.ApplyFilter(filter);
            SetItemsSource(mBranchesListModel.ItemsSource);
        }

        void IRefreshableView.Refresh()
        {
            Refresh();
        }

        void SetItemsSource(IEnumerable itemsSource)
        {
            // The model rebuilds its list in place: the control gets a copy, so it sees a new list.
            mBranchesList.ItemsSource = itemsSource?.Cast<object>().ToList();

            // Error wins over empty: a model with an exception shows the error panel even when it
            // has no items; otherwise the scroll viewer with the list is shown.
            Control shown = mScrollViewer;

            if (mBranchesListModel.HasErrors)
            {
                mErrorPanel.SetError(mBranchesListModel.Exception);
                shown = mErrorPanel;
            }
            else if (mBranchesListModel.IsEmpty)
            {
                shown = mEmptyStatePanel;
            }

            // When the chosen control is already the only child, the container is left alone
            // instead of being cleared and refilled.
            if (mListContainerPanel.Children.Count == 1 && mListContainerPanel.Children[0] == shown)
                return;

            mListContainerPanel.Children.Clear();
            mListContainerPanel.Children.Add(shown);
        }

        Control BuildBranchRow(BranchInfo branchInfo)
        {
            Button row = Buttons.CreateButton(branchInfo.Name);
            row.HorizontalAlignment = HorizontalAlignment.Stretch;
            row.HorizontalContentAlignment = HorizontalAlignment.Left;
            row.Margin = new Thickness(10, 1);
            // The branch rides in Tag so the shared click handler can tell which row was clicked.
            row.Tag = branchInfo;

            mEventExceptionsCatcher.SetClickEvent(row, BranchRow_Click);
            return row;
        }

        void BranchRow_Click(object sender, EventArgs e)
        {
            mOperations.SwitchToBranch((BranchInfo)((Button)sender).Tag);
        }

        void BuildComponents()
        {
            // The panel is passed both as the table to filter and as the view to refresh.
            mFilterEntry = new FilterEntry(this, this);
            mFilterEntry.EnableDynamicWidth();

            DockPanel filterPanel = new DockPanel { Margin = new Thickness(10, 5) };
            filterPanel.Children.Add(mFilterEntry);
            SetDock(filterPanel, Dock.Top);

            // The empty state panel gets a function, so it reads the filter text when it needs it
            // rather than at build time.
            mEmptyStatePanel = new EmptyStatePanel(mOperations, () => mFilterEntry.GetText());
            mErrorPanel = new ErrorPanel(this);

            mBranchesList = new ItemsControl();
            // Branches get clickable rows and sections get a SectionPanel; the last
            // FuncDataTemplate argument says whether built controls may be recycled, which is off
            // for branch rows and on for sections.
            mBranchesList.DataTemplates.Add(
                new FuncDataTemplate<BranchInfo>((branchInfo, _) => BuildBranchRow(branchInfo), false));
            mBranchesList.DataTemplates.Add(
                new FuncDataTemplate<SectionInfo>((sectionInfo, _) => new SectionPanel(), true));

            mScrollViewer = new ScrollViewer { Content = mBranchesList };

            mListContainerPanel = new DockPanel();
            mListContainerPanel.Children.Add(mScrollViewer);

            // The filter panel docks on top, and the container, added last, fills the rest of the
            // dock panel.
            Children.Add(filterPanel);
            Children.Add(mListContainerPanel);
        }

        WorkspaceInfo mWkInfo;
        BranchInfo mMainBranch;
        BranchesListModel mBranchesListModel = new BranchesListModel();

        FilterEntry mFilterEntry;
        EmptyStatePanel mEmptyStatePanel;
        ErrorPanel mErrorPanel;
        ItemsControl mBranchesList;
        ScrollViewer mScrollViewer;
        DockPanel mListContainerPanel;

        readonly IOperations mOperations;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const double POPUP_WIDTH = 350;
        const double POPUP_HEIGHT = 280;

        static readonly ILog mLog = LogManager.GetLogger("BranchesListPopupPanel");
    }
}
