/*
 * Implements the workspace window's left sidebar: a vertical tab strip of view buttons, plus a
 * controller that swaps the matching view panel into a shared container. Each view is built lazily
 * the first time it is asked for, registered with the workspace view, and then reused until
 * Dispose drops it. Tab clicks, IViewSwitcher calls and merge launcher calls all end in a Show
 * method, which selects the sidebar button, swaps the panel through ReplaceView and redisplays
 * that view's status message. Status messages are filtered by view type, so only the visible view
 * can write to the shared status bar. The last non-merge view is remembered so that closing the
 * merge view returns to it, and it is saved to the config file for non-temporary workspaces.
 */
using System;
using System.Collections.Generic;
using AppUiFramework.Theme;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using AppUiFramework.Exceptions;
using Avalonia.Collections;
using Avalonia.Controls.Shapes;
using PlasticAvalonia.Preferences;
using PlasticAvalonia.Preferences.IssueTrackers;
using Avalonia.Input.Platform;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.Items;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests;
using PlasticAvalonia.WorkspaceWindow.Views.Sync;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Tutorial;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.Gui;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;
using PlasticGui.WorkspaceWindow.QueryViews.MergeRequests;
using PlasticGui.WorkspaceWindow.Merge.MergeInProgress;

using PlasticAvalonia.WorkspaceWindow.Topbar;

using SidebarSettings = PlasticGui.WorkspaceWindow.SidebarSettings;
using ImageName = AppUiFramework.PlasticImages.Name;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes;
using PlasticAvalonia.Ui;
using Avalonia.Controls.ApplicationLifetimes;

namespace PlasticAvalonia.WorkspaceWindow.Sidebar
{
    internal class Sidebar :
        DockPanel,
        PlasticGui.IViewSwitcher,
        PlasticGui.IMergeViewLauncher,
        NotifyStatusBar.INotify,
        IShowMergeView,
        IssueTrackersView.IIssueTrackerExtensionListener,
        MergeRequestsView.IPresetSelector,
        MergeRequestsSidebarPresetOperations.IUpdatePresetCounts
    {
        /// <summary>
        /// Read-only accessors to the sidebar's tab strip, the visible view and the shared
        /// containers and updaters, so other parts of the window can reach the same instances the
        /// sidebar passes to its views.
        /// </summary>
        internal TabStrip TabStrip { get { return mSidebarTabStrip; } }
        internal Panel CurrentView { get { return mCurrentView; } }
        internal ViewType CurrentViewType { get { return mCurrentViewType; } }
        internal WindowStatusBar StatusBar { get { return mStatusBar;  } }
        internal Panel ViewContainer { get { return mViewContainer; } }
        internal WorkspaceInfo WkInfo { get { return mWkInfo; } }

        internal PendingChangesUpdater PendingChangesUpdater { get { return mPendingChangesUpdater; } }
        internal IncomingChangesUpdater IncomingChangesUpdater { get { return mIncomingChangesUpdater; } }
        internal ShelvedChangesUpdater ShelvedChangesUpdater { get { return mShelvedChangesUpdater; } }

        internal Sidebar(
            IPlasticWebRestApi restApi,
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            Topbar.Topbar.IHomeContainer homeContainer,
            XMergeLauncher.IWindowHandler mergeWindowLauncher,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PlasticAvalonia.Preferences.PreferencesWindow.IWindowHandler preferencesWindowHandler,
            GuiHelpEvents guiHelpEvents,
            INewChangesInWk newChangesInWk,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            PlasticGui.WorkspaceWindow.CheckPendingChanges.IUpdatePendingChanges updatePendingChanges,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            Panel viewContainer,
            WindowStatusBar statusBar)
        {
            mRestApi = restApi;
            mWkInfo = wkInfo;
            mWindow = window;
            mHomeContainer = homeContainer;
            mMergeWindowLauncher = mergeWindowLauncher;
            mMergeRequestWindowLauncher = mergeRequestWindowLauncher;
            mPreferencesWindowHandler = preferencesWindowHandler;
            mGuiHelpEvents = guiHelpEvents;
            mNewChangesInWk = newChangesInWk;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
            mUpdatePendingChanges = updatePendingChanges;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;
            mViewContainer = viewContainer;
            mStatusBar = statusBar;

            // One checked-state manager is shared by the items, pending changes and merge views,
            // so the checked state of changes is common to all three.
            mCheckedStateManager = new PendingChangesViewCheckedStateManager();
            // The merge request loader exists only when merge requests are enabled; everywhere
            // else it stays null, which is why Dispose uses a null-conditional call on it.
            if (PlasticGuiConfig.Get().Configuration.MergeRequestEnabled)
                mMergeRequestLoader = new AsyncMergeRequestLoader(
                    Plastic.API.GetRepositorySpec(mWkInfo));

            // BuildComponents must run before HighlightStartupSidebarItems, because it creates
            // mSyncSidebarItem, which the highlight step updates.
            BuildComponents();

            HighlightStartupSidebarItems();

            // Passes this object as the count receiver; when merge requests are disabled the
            // preset sidebar items are null and the count updates are ignored through the
            // null-conditional calls.
            MergeRequestsSidebarPresetOperations.RefreshCounts(
                mWkInfo,
                this);
        }

        internal void ShowMergeViewForTesting(MergeView mergeView)
        {
            // Injects a prebuilt merge view and then shows it through the same path used at run
            // time.
            mMergeView = mergeView;

            ShowMergeView();
        }

        internal void Dispose()
        {
            // Detaches the selection handler first, so no tab change can try to show a view after
            // the view references below have been cleared.
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mSidebarTabStrip, SidebarTabStrip_SelectionChanged);

            //This avoids memory leaks since the Dispose method is not generated
            //automatically for user controls by the framework
            mItemsView = null;
            mPendingChangesView = null;
            mBranchExplorerView = null;
            mChangesetsView = null;
            mBranchesView = null;
            mLabelsView = null;
            mAttributesView = null;
            mCodeReviewsView = null;
            mMergeRequestsView = null;
            mSyncView = null;
            mMergeView = null;
            mMergeRequestsNeedsMyReviewSidebarItem = null;
            mMergeRequestsOpenedByMeSidebarItem = null;

            mMergeRequestLoader?.Clean();
        }

        /// <summary>
        /// Refreshes the pending changes view and the items view's dynamic pending changes view, if
        /// present; either may not exist yet, and a null status is passed through unchanged.
        /// </summary>
        internal void RefreshPendingChangesViews(PendingChangesStatus pendingChangesStatus = null)
        {
            mPendingChangesView?.Refresh(pendingChangesStatus);
            mItemsView?.GetDynamicPendingChangesView()?.Refresh(pendingChangesStatus);
        }

        internal void AutoRefreshMergeView()
        {
            // Refreshes the merge view only while it exists and is the panel currently shown; a
            // hidden merge view is left alone.
            if (mMergeView == null)
                return;

            if (mMergeView != mCurrentView)
                return;

            mMergeView.AutoRefresh();
        }

        /// <summary>
        /// Maps a view type to its Show method; a type with no case, such as ViewType.None, matches
        /// nothing and leaves the current view unchanged.
        /// </summary>
        internal void SwitchView(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.ItemsView:
                    ShowItemsView();
                    break;
                case ViewType.PendingChangesView:
                    ShowPendingChangesView();
                    break;
                case ViewType.BranchesView:
                    ShowBranchesView();
                    break;
                case ViewType.BranchExplorer:
                    ((IViewSwitcher)this).ShowBranchExplorerView();
                    break;
                case ViewType.ChangesetsView:
                    ShowChangesetsView();
                    break;
                case ViewType.LabelsView:
                    ShowLabelsView();
                    break;
                case ViewType.AttributesView:
                    ShowAttributesView();
                    break;
                case ViewType.CodeReviewsView:
                    ShowCodeReviewsView();
                    break;
                case ViewType.MergeRequestsNeedsMyReviewView:
                    // Both merge request presets open the same merge requests view; the preset
                    // selects which filter and which sub-item are active.
                    ShowMergeRequestsView(
                        MergeRequestsSidebarPreset.NeedsMyReview);
                    break;
                case ViewType.MergeRequestsOpenedByMeView:
                    ShowMergeRequestsView(
                        MergeRequestsSidebarPreset.OpenedByMe);
                    break;
                case ViewType.SyncView:
                    // Resets the sync button to its normal image, replacing the highlighted image
                    // that HighlightStartupSidebarItems may have set at startup.
                    mSyncSidebarItem.UpdateImage(ImageName.SyncView);
                    ((IViewSwitcher)this).ShowSyncView(null);
                    break;
                case ViewType.MergeView:
                    ShowMergeView();
                    break;
            }
        }

        internal void RefreshCurrentView()
        {
            // Only views that implement IRefreshableView can be refreshed; for any other view this
            // call does nothing.
            IRefreshableView refreshable = mCurrentView as IRefreshableView;

            if (refreshable == null)
                return;

            refreshable.Refresh();
        }

        //view switcher implementation

        void IViewSwitcher.ShowView(ViewType viewType)
        {
            SwitchView(viewType);
        }

        /// <summary>
        /// Builds the items view on first use; pathsToSelect is passed only to that constructor, so
        /// later calls, once the view exists, ignore it.
        /// </summary>
        internal void ShowItemsView(List<string> pathsToSelect = null)
        {
            if (mItemsView == null)
            {
                RepositorySpec repSpec = Plastic.API.GetRepositorySpec(mWkInfo);

                mItemsView = new ItemsView(
                    mRestApi,
                    repSpec,
                    mWkInfo,
                    mWindow,
                    this,
                    this,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows,
                    mNewChangesInWk,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceModeNotificationUpdater,
                    mUpdatePendingChanges,
                    new PlasticAvalonia.Ui.NotifyStatusBar(ViewType.ItemsView, this),
                    mCheckedStateManager,
                    mPreferencesWindowHandler,
                    pathsToSelect);

                mWindow.WorkspacePanel.WorkspaceView.RegisterView(
                    ViewType.ItemsView, mItemsView, mItemsView, null);
            }

            // Selection, swap and status message run in this order for every view: the button is
            // selected with events suppressed, the panel is swapped in, and only then, once
            // mCurrentViewType equals this view's type, is its current status message shown.
            SelectSidebarItem(ViewType.ItemsView);
            ReplaceView(mItemsView, ViewType.ItemsView);
            mItemsView.NotifyStatusBar.ShowCurrentMessage();
        }

        internal void ShowAnnotateOnItemsView(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string cmPath
            )
        {
            // Makes sure the items view exists and is visible, because the annotate view below is
            // opened inside mItemsView and uses its status bar notifier.
            ShowItemsView();

            DynamicViewHandler.ShowAnnotateDynamicView(
                mWkInfo,
                repSpec,
                mWindow,
                mItemsView,
                string.Empty,
                revInfo,
                cmPath,
                mItemsView.NotifyStatusBar,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView);
        }

        /// <summary>
        /// The explicit interface method always creates mBranchExplorerView when it is null, so it
        /// is set before ShowObject is called on it.
        /// </summary>
        internal void ShowBranchExplorerView(RepObjectInfo objectToShow)
        {
            ((IViewSwitcher)this).ShowBranchExplorerView();
            mBranchExplorerView.ShowObject(objectToShow);
        }

        /// <summary>
        /// Disposes the merge view and hides its button, then returns to the view that was open
        /// before the merge view; if none was ever opened, that value is None and SwitchView shows
        /// nothing.
        /// </summary>
        void IViewSwitcher.CloseMergeView()
        {
            ((IViewSwitcher)this).DisableMergeView();

            SwitchView(mLastViewOpenedBeforeMergeView);
        }

        void IViewSwitcher.DisableMergeView()
        {
            // The merge button is hidden even when no merge view exists, so the sidebar state
            // stays consistent in both cases.
            DisableMergeSidebarItem();

            if (mMergeView == null)
                return;

            ((IDisposable)mMergeView).Dispose();
            mMergeView = null;
        }

        bool IViewSwitcher.IsIncomingChangesView()
        {
            // With no merge view open this reports false; otherwise the answer comes from
            // classifying the merge type of the open view.
            if (mMergeView == null)
                return false;

            return MergeTypeClassifier.IsIncomingMerge(mMergeView.MergeType);
        }

        void IViewSwitcher.ShowBranchExplorerView()
        {
            // Records the opening in the GUI help events each time the branch explorer is shown,
            // not only when it is first built.
            mGuiHelpEvents.AddGuiEvent("brex-open", DateTime.Now);

            if (mBranchExplorerView == null)
            {
                RepositorySpec repSpec = Plastic.API.GetRepositorySpec(mWkInfo);

                mBranchExplorerView = new BranchExplorerView(
                    mRestApi,
                    repSpec,
                    mWkInfo,
                    mWindow,
                    this,
                    this,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows,
                    mMergeRequestWindowLauncher,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceModeNotificationUpdater,
                    mMergeRequestLoader,
                    new PlasticAvalonia.Ui.NotifyStatusBar(ViewType.BranchExplorer, this),
                    false);

                mWindow.WorkspacePanel.WorkspaceView.RegisterView(
                    ViewType.BranchExplorer, mBranchExplorerView, mBranchExplorerView, mBranchExplorerView);
            }

            SelectSidebarItem(ViewType.BranchExplorer);
            ReplaceView(mBranchExplorerView, ViewType.BranchExplorer);
            mBranchExplorerView.NotifyStatusBar.ShowCurrentMessage();
        }

        IMergeView IViewSwitcher.GetMergeView()
        {
            return mMergeView;
        }

        void IViewSwitcher.ShowPendingChanges()
        {
            ShowPendingChangesView();
            // Shows the pending changes view and closes any diff view it holds.
            mPendingChangesView.CloseDiffView(true);
        }

        void IViewSwitcher.ShowShelvesView()
        {
            ShowPendingChangesView();
            // Opens the pending changes view first because the shelves view is shown from inside
            // it.
            mPendingChangesView.ShowShelvesView();
        }

        void IViewSwitcher.ShowSyncView(string syncViewToSelect)
        {
            // The sync view cannot sit behind the home panel, so the home panel is hidden first if
            // it is visible.
            if (mHomeContainer.IsHomePanelVisible())
                mHomeContainer.HideHomePanel();

            mGuiHelpEvents.AddGuiEvent("sync-view-open", DateTime.Now);

            if (mSyncView == null)
            {
                mSyncView = new SyncReplicationView(
                    mRestApi,
                    mWindow,
                    mGuiHelpEvents,
                    new PlasticAvalonia.Ui.NotifyStatusBar(ViewType.SyncView, this));

                mWindow.WorkspacePanel.WorkspaceView.RegisterView(
                    ViewType.SyncView, mSyncView, mSyncView, null);
            }

            SelectSidebarItem(ViewType.SyncView);
            ReplaceView(mSyncView, ViewType.SyncView);
            mSyncView.NotifyStatusBar.ShowCurrentMessage();
            // Sync views are loaded after the panel is swapped in; a null selection is passed when
            // the view is opened from SwitchView.
            mSyncView.LoadSyncViews(syncViewToSelect);
        }

        IMergeView IMergeViewLauncher.MergeFrom(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            EnumMergeType mergeType,
            bool showDiscardChangesButton
        )
        {
            // This overload fills in the workspace as the incoming-changes source and forwards to
            // the full overload.
            return ((IMergeViewLauncher)this).MergeFrom(
                repSpec, objectInfo, mergeType,
                ShowIncomingChangesFrom.Workspace,
                showDiscardChangesButton);
        }

        IMergeView IMergeViewLauncher.MergeFrom(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            EnumMergeType mergeType,
            ShowIncomingChangesFrom from,
            bool showDiscardChangesButton)
        {
            // A plain merge has no ancestor changeset, so null is passed for it.
            return ShowMergeView(repSpec, objectInfo, null, mergeType, from, showDiscardChangesButton);
        }

        IMergeView IMergeViewLauncher.MergeFromInterval(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            ObjectInfo ancestorChangesetInfo,
            EnumMergeType mergeType,
            bool showDiscardChangesButton)
        {
            // An interval merge is always shown with the workspace as the incoming-changes source.
            return ShowMergeView(
                repSpec,
                objectInfo,
                ancestorChangesetInfo,
                mergeType,
                ShowIncomingChangesFrom.Workspace,
                showDiscardChangesButton);
        }

        IMergeView IMergeViewLauncher.FromCalculatedMerge(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            EnumMergeType mergeType,
            CalculatedMergeResult calculatedMergeResult,
            bool showDiscardChangesButton)
        {
            return ShowMergeViewFromCalculatedMerge(
                repSpec, objectInfo,
                mergeType, calculatedMergeResult,
                showDiscardChangesButton);
        }

        void NotifyStatusBar.INotify.ShowMessage(ViewType viewType, NotifyStatusBar.Message message)
        {
            // Every view owns a notifier tagged with its view type, so a message from a view that
            // is not on screen is dropped here instead of overwriting the status bar.
            if (mCurrentViewType != viewType)
                return;

            mStatusBar.SetStatusBarMessage(message);
        }

        void IShowMergeView.MergeLinkNotFound()
        {
            // With no pending merge link, the merge button is hidden.
            DisableMergeSidebarItem();
        }

        void IShowMergeView.ForPendingMergeLink(
            RepositorySpec repSpec,
            MergeType pendingLinkMergeType,
            ChangesetInfo srcChangeset,
            ChangesetInfo baseChangeset)
        {
            // The pending link's merge type is converted to the merge enumeration used by the
            // merge view; the link's source and base changesets become the merge source and
            // ancestor, and the discard-changes button is not shown.
            EnumMergeType mergeType = MergeTypeConverter.TranslateMergeType(pendingLinkMergeType);

            mMergeView = BuildMergeView(
                repSpec, srcChangeset, baseChangeset,
                mergeType, ShowIncomingChangesFrom.Workspace,
                showDiscardChangesButton: false, calculatedMergeResult: null);

            ShowMergeView();
            EnableMergeSidebarItem(mergeType);
        }

        void IssueTrackersView.IIssueTrackerExtensionListener.OnIssueTrackerExtensionChanged(
            WorkspaceInfo wkInfo, IssueTrackerExtension extension)
        {
            // Issue tracker changes for another workspace are ignored, and so are changes that
            // arrive before the pending changes view has been built; a view built later gets the
            // extension state through its own construction.
            if (!mWkInfo.Equals(wkInfo))
                return;

            if (mPendingChangesView == null)
                return;

            mPendingChangesView.UpdateLinkedTasksButtonState(extension);
        }

        void MergeRequestsView.IPresetSelector.ClearPresetSelection()
        {
            // Selecting the plain code reviews item also clears the selection of both preset count
            // bubbles, through SelectSidebarItem.
            SelectSidebarItem(ViewType.CodeReviewsView);
        }

        void MergeRequestsSidebarPresetOperations.IUpdatePresetCounts.UpdateNeedsMyReviewCount(int count)
        {
            // Each count is shown in the bubble of its preset sub-item; the items exist only when
            // merge requests are enabled.
            mMergeRequestsNeedsMyReviewSidebarItem?.UpdateCountBubble(count);
        }

        void MergeRequestsSidebarPresetOperations.IUpdatePresetCounts.UpdateOpenedByMeCount(int count)
        {
            mMergeRequestsOpenedByMeSidebarItem?.UpdateCountBubble(count);
        }

        void SidebarTabStrip_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes made by SelectSidebarItem itself, so that showing a view
            // from code does not start a second switch to the same view.
            if (mIsSelectionChangedEventDisabled)
                return;

            // A cleared selection, for example when GetSidebarItem finds no matching item, yields
            // null and is ignored.
            TabStripItem selected = (TabStripItem)mSidebarTabStrip.SelectedItem;
            if (selected == null)
                return;

            // Each tab strip item holds a SidebarItem as its content, as built in
            // CreateSidebarTabStrip, and its view type selects the view.
            SidebarItem item = (SidebarItem)selected.Content;

            SwitchView(item.ViewType);
        }

        void ShowPendingChangesView()
        {
            mGuiHelpEvents.AddGuiEvent("pendingchanges-open", DateTime.Now);

            if (mPendingChangesView == null)
            {
                mPendingChangesView = new PendingChangesView(
                    mWkInfo,
                    mWindow,
                    this,
                    this,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows,
                    mNewChangesInWk,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceModeNotificationUpdater,
                    mUpdatePendingChanges,
                    new PlasticAvalonia.Ui.NotifyStatusBar(ViewType.PendingChangesView, this),
                    mCheckedStateManager,
                    mPreferencesWindowHandler);

                mWindow.WorkspacePanel.WorkspaceView.RegisterView(
                    ViewType.PendingChangesView, mPendingChangesView, mPendingChangesView, null);
            }

            // Unlike most views, pending changes auto-refreshes every time it is shown, before it
            // is swapped into the container.
            mPendingChangesView.AutoRefresh();

            SelectSidebarItem(ViewType.PendingChangesView);
            ReplaceView(mPendingChangesView, ViewType.PendingChangesView);
            mPendingChangesView.NotifyStatusBar.ShowCurrentMessage();
        }

        void ShowBranchesView()
        {
            if (mBranchesView == null)
            {
                mBranchesView = new BranchesView(
                    mRestApi,
                    mWkInfo,
                    mWindow,
                    this,
                    this,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows,
                    mMergeRequestWindowLauncher,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceModeNotificationUpdater,
                    mMergeRequestLoader,
                    new PlasticAvalonia.Ui.NotifyStatusBar(ViewType.BranchesView, this));

                mWindow.WorkspacePanel.WorkspaceView.RegisterView(
                    ViewType.BranchesView, mBranchesView, mBranchesView, null);
            }

            SelectSidebarItem(ViewType.BranchesView);
            ReplaceView(mBranchesView, ViewType.BranchesView);
            mBranchesView.NotifyStatusBar.ShowCurrentMessage();
        }

        void ShowChangesetsView()
        {
            if (mChangesetsView == null)
            {
                mChangesetsView = new ChangesetsView(
                    mWkInfo,
                    mWindow,
                    this,
                    this,
                    mGuiHelpEvents,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceModeNotificationUpdater,
                    mOpenedCodeReviewWindows,
                    mMergeRequestWindowLauncher,
                    new PlasticAvalonia.Ui.NotifyStatusBar(ViewType.ChangesetsView, this));

                mWindow.WorkspacePanel.WorkspaceView.RegisterView(
                    ViewType.ChangesetsView, mChangesetsView, mChangesetsView, null);
            }

            SelectSidebarItem(ViewType.ChangesetsView);
            ReplaceView(mChangesetsView, ViewType.ChangesetsView);
            mChangesetsView.NotifyStatusBar.ShowCurrentMessage();
        }

        void ShowLabelsView()
        {
            if (mLabelsView == null)
            {
                mLabelsView = new LabelsView(
                    mWkInfo,
                    mWindow,
                    this,
                    this,
                    mGuiHelpEvents,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    new PlasticAvalonia.Ui.NotifyStatusBar(ViewType.LabelsView, this));

                mWindow.WorkspacePanel.WorkspaceView.RegisterView(
                    ViewType.LabelsView, mLabelsView, mLabelsView, null);
            }

            SelectSidebarItem(ViewType.LabelsView);
            ReplaceView(mLabelsView, ViewType.LabelsView);
            mLabelsView.NotifyStatusBar.ShowCurrentMessage();
        }

        void ShowAttributesView()
        {
            if (mAttributesView == null)
            {
                mAttributesView = new AttributesView(
                    mWkInfo,
                    mWindow,
                    mGuiHelpEvents,
                    new PlasticAvalonia.Ui.NotifyStatusBar(ViewType.AttributesView, this));

                mWindow.WorkspacePanel.WorkspaceView.RegisterView(
                    ViewType.AttributesView, mAttributesView, mAttributesView, null);
            }

            SelectSidebarItem(ViewType.AttributesView);
            ReplaceView(mAttributesView, ViewType.AttributesView);
            mAttributesView.NotifyStatusBar.ShowCurrentMessage();
        }

        void ShowCodeReviewsView()
        {
            // When merge requests are enabled, the code reviews button opens the merge requests
            // view with no preset, and mCodeReviewsView is never built.
            if (PlasticGuiConfig.Get().Configuration.MergeRequestEnabled)
            {
                ShowMergeRequestsView(
                    MergeRequestsSidebarPreset.None);
                return;
            }

            if (mCodeReviewsView == null)
            {
                mCodeReviewsView = new CodeReviewsView(
                    mWkInfo,
                    mWindow,
                    mGuiHelpEvents,
                    mMergeRequestWindowLauncher,
                    new PlasticAvalonia.Ui.NotifyStatusBar(ViewType.CodeReviewsView, this));

                mWindow.WorkspacePanel.WorkspaceView.RegisterView(
                    ViewType.CodeReviewsView, mCodeReviewsView, mCodeReviewsView, null);
            }

            SelectSidebarItem(ViewType.CodeReviewsView);
            ReplaceView(mCodeReviewsView, ViewType.CodeReviewsView);
            mCodeReviewsView.NotifyStatusBar.ShowCurrentMessage();
        }

        void ShowMergeRequestsView(MergeRequestsSidebarPreset preset = MergeRequestsSidebarPreset.None)
        {
            if (mMergeRequestsView == null)
            {
                // The merge requests view is tagged and registered as CodeReviewsView, so its
                // status messages pass the view-type filter in ShowMessage and the saved view
                // stays CodeReviewsView whichever preset is active.
                mMergeRequestsView = new MergeRequestsView(
                    mWkInfo,
                    mWindow,
                    mGuiHelpEvents,
                    mMergeRequestWindowLauncher,
                    new PlasticAvalonia.Ui.NotifyStatusBar(ViewType.CodeReviewsView, this),
                    this,
                    this,
                    preset);

                mWindow.WorkspacePanel.WorkspaceView.RegisterView(
                    ViewType.CodeReviewsView, mMergeRequestsView, mMergeRequestsView, null);
            }

            // The preset given at construction applies only to the first build; applying it again
            // here makes every later call switch the existing view to the requested preset.
            mMergeRequestsView.SwitchToPreset(preset);

            // The highlighted button depends on the preset: for example, NeedsMyReview selects the
            // needs-my-review sub-item, while the view itself is still shown as CodeReviewsView.
            SelectSidebarItem(SidebarViewTypeForPreset(preset));
            ReplaceView(mMergeRequestsView, ViewType.CodeReviewsView);
            mMergeRequestsView.NotifyStatusBar.ShowCurrentMessage();
        }

        IMergeView ShowMergeView(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            ObjectInfo ancestorChangesetInfo,
            EnumMergeType mergeType,
            ShowIncomingChangesFrom from,
            bool showDiscardChangesButton)
        {
            // While a merge is being processed, the running merge view is kept and brought to
            // front; the new merge request is not built in that case.
            if (mMergeView != null && mMergeView.IsProcessingMerge)
            {
                return ShowMergeView();
            }

            // The previous merge view is disposed before it is replaced, so only one merge view is
            // alive at a time.
            if (mMergeView != null)
            {
                ((IDisposable)mMergeView).Dispose();
            }

            mMergeView = BuildMergeView(
                repSpec, objectInfo, ancestorChangesetInfo,
                mergeType, from, showDiscardChangesButton,
                calculatedMergeResult: null);

            ShowMergeView();
            // The merge button is shown and labelled from the merge type of the newly built view.
            EnableMergeSidebarItem(mMergeView.MergeType);
            return mMergeView;
        }

        IMergeView ShowMergeViewFromCalculatedMerge(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            EnumMergeType mergeType,
            CalculatedMergeResult calculatedMergeResult,
            bool showDiscardChangesButton)
        {
            // Same guard as the other merge entry point: a merge in progress keeps the current
            // view, and that view is returned instead of one for the calculated result.
            if (mMergeView != null && mMergeView.IsProcessingMerge)
            {
                ShowMergeView();
                return mMergeView;
            }

            if (mMergeView != null)
            {
                ((IDisposable)mMergeView).Dispose();
            }

            mMergeView = BuildMergeViewFromCalculatedMerge(
                repSpec, objectInfo, mergeType, calculatedMergeResult, showDiscardChangesButton);

            ShowMergeView();
            EnableMergeSidebarItem(mMergeView.MergeType);
            return mMergeView;
        }

        /// <summary>
        /// Requires mMergeView to be set by a caller; it auto-refreshes the merge view and then
        /// follows the same select, swap and message order as the other views.
        /// </summary>
        IMergeView ShowMergeView()
        {
            mMergeView.AutoRefresh();

            SelectSidebarItem(ViewType.MergeView);
            ReplaceView(mMergeView, ViewType.MergeView);
            mMergeView.NotifyStatusBar.ShowCurrentMessage();
            return mMergeView;
        }

        MergeView BuildMergeViewFromCalculatedMerge(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            EnumMergeType mergeType,
            CalculatedMergeResult calculatedMergeResult,
            bool showDiscardChangesButton)
        {
            // A calculated merge has no ancestor changeset and always uses the workspace as the
            // incoming-changes source.
            return BuildMergeView(
                repSpec, objectInfo, null,
                mergeType, ShowIncomingChangesFrom.Workspace,
                showDiscardChangesButton, calculatedMergeResult);
        }

        MergeView BuildMergeView(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            ObjectInfo ancestorChangesetInfo,
            EnumMergeType mergeType,
            ShowIncomingChangesFrom from = ShowIncomingChangesFrom.Workspace,
            bool showDiscardChangesButton = false,
            CalculatedMergeResult calculatedMergeResult = null)
        {
            // The same notifier instance is passed to both the merge controller and the merge
            // view, linking the two.
            PlasticNotifier notifier = new PlasticNotifier();

            // Whether the view shows incoming changes is derived only from the merge type, and the
            // same flag goes to the controller and to the view.
            bool isIncomingView = MergeTypeClassifier.IsIncomingMerge(mergeType);

            MergeViewLogic.IMergeController mergeController = new MergeController(
                mWkInfo, repSpec, objectInfo, ancestorChangesetInfo, mergeType, isIncomingView, notifier);

            // A non-null calculated merge result selects the factory that starts from those
            // precomputed results; otherwise the view is built for a normal merge.
            if (calculatedMergeResult != null)
            {
                return MergeView.BuildFromCalculatedMerge(
                    mRestApi,
                    mWkInfo,
                    repSpec,
                    mWindow,
                    this,
                    this,
                    new XMergeLauncher(mMergeWindowLauncher),
                    objectInfo,
                    ancestorChangesetInfo,
                    mergeType,
                    from,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows,
                    mMergeRequestWindowLauncher,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceModeNotificationUpdater,
                    new PlasticAvalonia.Ui.NotifyStatusBar(ViewType.MergeView, this),
                    notifier,
                    mergeController,
                    new MergeViewLogic.GetWorkingBranch(),
                    isIncomingView,
                    mCheckedStateManager,
                    calculatedMergeResult,
                    showDiscardChangesButton);
            }

            return MergeView.Build(
                mRestApi,
                mWkInfo,
                repSpec,
                mWindow,
                this,
                this,
                new XMergeLauncher(mMergeWindowLauncher),
                objectInfo,
                ancestorChangesetInfo,
                mergeType,
                from,
                mGuiHelpEvents,
                mOpenedCodeReviewWindows,
                mMergeRequestWindowLauncher,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceModeNotificationUpdater,
                new PlasticAvalonia.Ui.NotifyStatusBar(ViewType.MergeView, this),
                notifier,
                mergeController,
                new MergeViewLogic.GetWorkingBranch(),
                isIncomingView,
                mCheckedStateManager,
                showDiscardChangesButton);
        }

        //replace view

        void ReplaceView(Panel newCurrentView, ViewType viewType)
        {
            // Only one view panel is kept in the container: the previous panel is removed before
            // the new one is added.
            if (mCurrentView != null)
                mViewContainer.Children.Remove(mCurrentView);

            mCurrentView = newCurrentView;

            mCurrentViewType = viewType;

            // The merge view is never recorded as the last view, so closing it can always go back
            // to a regular view.
            if (viewType != ViewType.MergeView)
                mLastViewOpenedBeforeMergeView = viewType;

            mViewContainer.Children.Add(mCurrentView);

            // Views that implement IFocusableView take keyboard focus as soon as they are shown.
            if (mCurrentView is IFocusableView focusable)
            {
                focusable.Focus();
            }

            if (mCurrentViewType == ViewType.MergeView)
                return; // we don't need to store the merge view as default

            if (mWkInfo.IsTemporary)
                return; // we don't store preferences on temp

            // Saves the shown view in the config file, keyed by the workspace id, for the next
            // time the workspace opens.
            SidebarSettings.SaveLoadedView(
                PlasticGuiConfig.GetConfigFile(),
                mWkInfo.Id,
                mCurrentViewType);
        }

        void HighlightStartupSidebarItems()
        {
            // The sync button gets the highlighted image only when the startup sequence lists the
            // sync view among the buttons to highlight and the button exists.
            if (IsButtonHighlighted(ViewType.SyncView) && mSyncSidebarItem != null)
            {
                mSyncSidebarItem.UpdateImage(ImageName.SyncView_Highlighted);
            }
        }

        void EnableMergeSidebarItem(EnumMergeType mergeType)
        {
            // The merge button exists only for non-temporary workspaces, so a temporary workspace
            // skips this step.
            if (mMergeSidebarItem == null)
                return;

            // The button label depends on the merge type, and the button becomes visible through
            // its container, which is the tab strip item created in CreateSidebarTabStrip.
            mMergeSidebarItem.UpdateText(
                GetSidebarButtonText.ForMergeView(mergeType));

            ((Control)mMergeSidebarItem.Parent).IsVisible = true;
        }

        void DisableMergeSidebarItem()
        {
            if (mMergeSidebarItem == null)
                return;

            ((Control)mMergeSidebarItem.Parent).IsVisible = false;
        }

        void SelectSidebarItem(ViewType viewType)
        {
            // Suppresses SidebarTabStrip_SelectionChanged while the selection is set from code;
            // the finally block resets the flag even if setting the selection throws, so later
            // clicks are not ignored.
            mIsSelectionChangedEventDisabled = true;

            try
            {
                // When no item matches the view type, for example the items view in a temporary
                // workspace, the selection is cleared.
                mSidebarTabStrip.SelectedItem = GetSidebarItem(viewType);
            }
            finally
            {
                mIsSelectionChangedEventDisabled = false;
            }

            // At most one preset bubble appears selected: the one whose view type matches;
            // selecting any other view clears both.
            mMergeRequestsNeedsMyReviewSidebarItem?.SetBubbleSelected(
                viewType == ViewType.MergeRequestsNeedsMyReviewView);

            mMergeRequestsOpenedByMeSidebarItem?.SetBubbleSelected(
                viewType == ViewType.MergeRequestsOpenedByMeView);
        }

        /// <summary>
        /// Linear search over the tab strip items, comparing each item's SidebarItem view type; it
        /// returns null when no item matches.
        /// </summary>
        TabStripItem GetSidebarItem(ViewType viewType)
        {
            foreach (TabStripItem item in mSidebarTabStrip.ItemsSource)
            {
                if (((SidebarItem)item.Content).ViewType == viewType)
                    return item;
            }

            return null;
        }

        bool IsButtonHighlighted(ViewType type)
        {
            // Asks the startup sequence which view buttons should be highlighted and checks for
            // the given type.
            return StartupSequence.Instance.GetViewButtonsToHighlight().Contains(type);
        }

        static ImageName GetImageForView(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.ItemsView:
                    return ImageName.ProjectExplorer;
                case ViewType.PendingChangesView:
                    return ImageName.PendingChanges;
                case ViewType.BranchExplorer:
                    return ImageName.BranchExplorer;
                case ViewType.ChangesetsView:
                    return ImageName.Changesets;
                case ViewType.BranchesView:
                    return ImageName.TreeView;
                case ViewType.LabelsView:
                    return ImageName.Labels;
                case ViewType.AttributesView:
                    return ImageName.Attributes;
                case ViewType.CodeReviewsView:
                    // The code reviews button shows the merge request image when merge requests
                    // are enabled and the code reviews image otherwise, matching what
                    // ShowCodeReviewsView opens.
                    return PlasticGuiConfig.Get().Configuration.MergeRequestEnabled ?
                        ImageName.MergeRequest : ImageName.CodeReviews;
                case ViewType.SyncView:
                    return ImageName.SyncView;
                case ViewType.MergeView:
                    return ImageName.Merge;
                default:
                    // View types without an image here, such as the merge request presets, return
                    // None.
                    return ImageName.None;
            }
        }

        void BuildComponents()
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.SidebarBackground);

            // The tab strip panel is docked to the top; the empty panel added last then fills the
            // remaining space, since a DockPanel stretches its last child by default.
            Panel tabStripPanel = CreateTabStripPanel();
            DockPanel.SetDock(tabStripPanel, Dock.Top);

            Children.Add(tabStripPanel);

            Children.Add(new Panel());
        }

        Panel CreateTabStripPanel()
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Vertical;

            mSidebarTabStrip = CreateSidebarTabStrip();

            // The selection handler is attached through the exceptions catcher, and Dispose
            // detaches it through the same catcher.
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mSidebarTabStrip, SidebarTabStrip_SelectionChanged);

            stackPanel.Children.Add(mSidebarTabStrip);

            return stackPanel;
        }

        TabStrip CreateSidebarTabStrip()
        {
            TabStrip result = AppUiFramework.ControlBuilder.SideBar.CreateSideBar();

            // Items are laid out in a vertical stack, one button per row.
            result.ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel()
            {
                Orientation = Orientation.Vertical
            });

            List<TabStripItem> sidebarItems = new List<TabStripItem>();

            foreach (SidebarItem sidebarItem in BuildSidebarItems())
            {
                TabStripItem item = AppUiFramework.ControlBuilder.SideBar.CreateSideBarItem();

                item.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                item.Content = sidebarItem;

                sidebarItems.Add(item);

                // Only the view types listed here are visible; any other item, including the merge
                // button, starts hidden and is made visible only by EnableMergeSidebarItem.
                if (sidebarItem.ViewType != ViewType.ItemsView &&
                    sidebarItem.ViewType != ViewType.PendingChangesView &&
                    sidebarItem.ViewType != ViewType.BranchExplorer &&
                    sidebarItem.ViewType != ViewType.BranchesView &&
                    sidebarItem.ViewType != ViewType.ChangesetsView &&
                    sidebarItem.ViewType != ViewType.LabelsView &&
                    sidebarItem.ViewType != ViewType.CodeReviewsView &&
                    sidebarItem.ViewType != ViewType.MergeRequestsNeedsMyReviewView &&
                    sidebarItem.ViewType != ViewType.MergeRequestsOpenedByMeView &&
                    sidebarItem.ViewType != ViewType.SyncView &&
                    sidebarItem.ViewType != ViewType.LogoutView &&
                    sidebarItem.ViewType != ViewType.AttributesView)
                {
                    // Disable non-supported views
                    item.IsVisible = false;
                }
            }

            // ItemsSource is set inside BeginInit and EndInit, so the list is applied as one
            // initialization step.
            result.BeginInit();
            result.ItemsSource = sidebarItems;
            result.EndInit();

            return result;
        }

        List<SidebarItem> BuildSidebarItems()
        {
            List<ViewType> viewTypes = new List<ViewType>()
            {
                ViewType.BranchExplorer,
                ViewType.ChangesetsView,
                ViewType.BranchesView,
                ViewType.LabelsView,
                ViewType.AttributesView,
                ViewType.CodeReviewsView
            };

            // Temporary workspaces get no items or pending changes buttons; otherwise, inserting
            // both at index 0 puts the items view first and pending changes second.
            if (!mWkInfo.IsTemporary)
            {
                viewTypes.Insert(0, ViewType.PendingChangesView);
                viewTypes.Insert(0, ViewType.ItemsView);
            }

            List<SidebarItem> result = new List<SidebarItem>();

            foreach (ViewType viewType in viewTypes)
            {
                result.Add(CreateSidebarItem(viewType));
            }

            // The merge request preset sub-items follow the code reviews button and are kept in
            // fields so their count bubbles and selection can be updated later.
            if (PlasticGuiConfig.Get().Configuration.MergeRequestEnabled)
            {
                mMergeRequestsNeedsMyReviewSidebarItem = CreateSidebarItem(
                    ViewType.MergeRequestsNeedsMyReviewView, true);
                result.Add(mMergeRequestsNeedsMyReviewSidebarItem);

                mMergeRequestsOpenedByMeSidebarItem = CreateSidebarItem(
                    ViewType.MergeRequestsOpenedByMeView, true);
                result.Add(mMergeRequestsOpenedByMeSidebarItem);
            }

            mSyncSidebarItem = CreateSidebarItem(ViewType.SyncView);
            result.Add(mSyncSidebarItem);

            // Temporary workspaces stop after the sync button, so mMergeSidebarItem stays null for
            // them.
            if (mWkInfo.IsTemporary)
                return result;

            mMergeSidebarItem = CreateSidebarItem(ViewType.MergeView);
            result.Add(mMergeSidebarItem);

            return result;
        }

        SidebarItem CreateSidebarItem(
            ViewType viewType, bool bIsSubItem = false)
        {
            string text = GetSidebarButtonText.ForView(viewType);

            // Sub-items are created without an icon; all other buttons take the image chosen by
            // GetImageForView.
            SidebarItem item = new SidebarItem(
                viewType,
                bIsSubItem ? null : GetImageForView(viewType),
                text,
                bIsSubItem);

            // The tooltip is added only when the view has a keyboard shortcut, using the Windows
            // flavor of the shortcut; without a shortcut the item has no tooltip.
            KeyGesture gesture = PlasticAvalonia.Ui.GetPlasticShortcut
                .ForShowView(viewType, PlasticGui.PlasticFlavor.Windows);

            if (gesture == null)
                return item;

            string tooltip = PlasticLocalization.GetString(
                PlasticLocalization.Name.ShowViewTooltip,
                text, gesture.ToDisplayString());

            ToolTip.SetTip(item, tooltip);

            return item;
        }

        static ViewType SidebarViewTypeForPreset(MergeRequestsSidebarPreset preset)
        {
            // Maps a preset to the sidebar button to highlight; None and any other value fall back
            // to the code reviews button.
            switch (preset)
            {
                case MergeRequestsSidebarPreset.NeedsMyReview:
                    return ViewType.MergeRequestsNeedsMyReviewView;
                case MergeRequestsSidebarPreset.OpenedByMe:
                    return ViewType.MergeRequestsOpenedByMeView;
                default:
                    return ViewType.CodeReviewsView;
            }
        }

        /// <summary>
        /// The panel currently in mViewContainer; it is null until the first view is shown.
        /// </summary>
        Panel mCurrentView;
        /// <summary>
        /// View instances are created lazily by their Show methods and reused afterwards, until
        /// Dispose clears them.
        /// </summary>
        ItemsView mItemsView;
        PendingChangesView mPendingChangesView;
        BranchExplorerView mBranchExplorerView;
        ChangesetsView mChangesetsView;
        BranchesView mBranchesView;
        LabelsView mLabelsView;
        AttributesView mAttributesView;
        CodeReviewsView mCodeReviewsView;
        MergeRequestsView mMergeRequestsView;
        SyncReplicationView mSyncView;
        /// <summary>
        /// Holds at most one merge view; it is disposed when replaced or disabled.
        /// </summary>
        MergeView mMergeView;
        TabStrip mSidebarTabStrip;
        SidebarItem mSyncSidebarItem;
        SidebarItem mMergeSidebarItem;
        SidebarItem mMergeRequestsNeedsMyReviewSidebarItem;
        SidebarItem mMergeRequestsOpenedByMeSidebarItem;

        /// <summary>
        /// True only while SelectSidebarItem is setting the selection from code.
        /// </summary>
        bool mIsSelectionChangedEventDisabled = false;

        ViewType mCurrentViewType = ViewType.None;
        /// <summary>
        /// The last non-merge view shown, used by CloseMergeView to return to it; it starts as
        /// None.
        /// </summary>
        ViewType mLastViewOpenedBeforeMergeView = ViewType.None;

        readonly WindowStatusBar mStatusBar;
        readonly Panel mViewContainer;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
        readonly PlasticGui.WorkspaceWindow.CheckPendingChanges.IUpdatePendingChanges mUpdatePendingChanges;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly INewChangesInWk mNewChangesInWk;
        readonly PendingChangesUpdater mPendingChangesUpdater;
        readonly IncomingChangesUpdater mIncomingChangesUpdater;
        readonly ShelvedChangesUpdater mShelvedChangesUpdater;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly XMergeLauncher.IWindowHandler mMergeWindowLauncher;
        readonly MergeRequestWindowLauncher mMergeRequestWindowLauncher;
        readonly PlasticAvalonia.Preferences.PreferencesWindow.IWindowHandler mPreferencesWindowHandler;
        readonly PlasticWindow mWindow;
        readonly Topbar.Topbar.IHomeContainer mHomeContainer;
        readonly WorkspaceInfo mWkInfo;
        readonly IPlasticWebRestApi mRestApi;
        readonly PendingChangesViewCheckedStateManager mCheckedStateManager;
        /// <summary>
        /// Null when merge requests are disabled; otherwise it is passed to the branch explorer and
        /// branches views.
        /// </summary>
        readonly AsyncMergeRequestLoader mMergeRequestLoader;

        /// <summary>
        /// Attaches and detaches the tab strip selection handler.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
