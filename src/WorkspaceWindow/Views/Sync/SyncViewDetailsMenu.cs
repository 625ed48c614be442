/*
 * Builds and shows the context menu for the details panel of the sync view, picking one of five
 * menus from the kind of selection that the operations object reports. The replication-target menu
 * is built in the constructor, while the outgoing, incoming, pending and excluded branch menus are
 * built only the first time their selection kind occurs, and are then reused. Popup and
 * ProcessKeyEvent both call UpdateMenuItems first, so the chosen menu and its enabled items match
 * the current selection. Every menu click is forwarded to the operations object, and Dispose
 * detaches the handlers through the same catcher that attached them.
 */
using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using PlasticAvalonia.Ui;
using PlasticGui.WorkspaceWindow.Sync;
using PlasticGui;
namespace PlasticAvalonia.WorkspaceWindow.Views.Sync
{
    internal class SyncViewDetailsMenu : IPlasticContextMenu
    {
        internal SyncViewDetailsMenu(
            ISyncViewDetailsMenuOperations detailsMenuOperations)
        {
            // Stored before BuildComponents runs; the click handlers wired there call into this
            // object.
            mSyncViewDetailsMenuOperations = detailsMenuOperations;

            // The replication-target menu comes back through an out parameter, which lets the
            // readonly field be assigned here in the constructor.
            BuildComponents(
                out mReplicationTargetMenu);
        }

        #region IPlasticContextMenu

        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            // Re-reads the selection on every popup because the same menu instances are reused
            // between openings.
            UpdateMenuItems();

            // A null menu means nothing is selected or the selection matches no known kind, so no
            // menu is shown.
            if (mCurrentMenu == null)
                return;

            // A 1x1 rectangle at the given point anchors the menu at that position relative to the
            // control.
            mCurrentMenu.PlacementRect = new Rect(
                position, new Size(1, 1));
            mCurrentMenu.Open(control);
        }

        #endregion

        /// <summary>
        /// Returns false when the key matches no shortcut of the replication-target menu, so the
        /// caller can handle the key some other way. Refresh is the only item given an input
        /// gesture, so it is the only shortcut checked here.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(
                    mReplicationTargetMenu, keyEvent))
                return false;

            // Reports the key as handled once it matches, even when no menu fits the current
            // selection and nothing is dispatched.
            UpdateMenuItems();
            if (mCurrentMenu != null)
            {
                ProcessMenuShortcut.ForKeyEvent(mCurrentMenu, keyEvent);
            }
            return true;
        }

        /// <summary>
        /// Items of branch menus that were never opened are still null; UnsetEvent skips them.
        /// </summary>
        internal void Dispose()
        {
            UnsetEvent(mSyncAllMenuItem, SyncAllMenuItem_Click);
            UnsetEvent(mPushAllMenuItem, PushAllMenuItem_Click);
            UnsetEvent(mPullAllMenuItem, PullAllMenuItem_Click);
            UnsetEvent(mRefreshReplicationTargetMenuItem, RefreshReplicationTargetMenuItem_Click);

            UnsetEvent(mPushBranchMenuItem, PushBranchMenuItem_Click);
            // One exclude handler serves three items, one in each of the outgoing, incoming and
            // pending menus, so it is detached from each of them.
            UnsetEvent(mExcludeBranchOutgoingMenuItem, ExcludeBranchMenuItem_Click);
            UnsetEvent(mPullBranchMenuItem, PullBranchMenuItem_Click);
            UnsetEvent(mExcludeBranchIncomingMenuItem, ExcludeBranchMenuItem_Click);
            UnsetEvent(mExcludeBranchPendingMenuItem, ExcludeBranchMenuItem_Click);
            UnsetEvent(mIncludeBranchMenuItem, IncludeBranchMenuItem_Click);
        }

        /// <summary>
        /// Selects the menu that fits the current selection and stores it in mCurrentMenu for Popup
        /// and ProcessKeyEvent.
        /// </summary>
        void UpdateMenuItems()
        {
            SelectedSyncViewDetailsGroupInfo selectedInfo =
                mSyncViewDetailsMenuOperations.GetSelectedSyncViewDetailsGroupInfo();

            // An empty selection clears mCurrentMenu, so nothing pops up.
            if (selectedInfo.SelectedCount == 0)
            {
                mCurrentMenu = null;
                return;
            }

            // The checks run in a fixed order and the first match wins. A selection that would
            // pass several checks gets the earliest menu: replication target, then outgoing,
            // incoming, pending and excluded.
            if (selectedInfo.IsReplicationTargetSelection())
            {
                mCurrentMenu = GetReplicationTargetMenu();
                // Only the replication-target menu has items whose enabled state depends on the
                // selection; the branch menus are returned unchanged.
                SetApplicableReplicationTargetMenuItems(selectedInfo);
                return;
            }

            if (selectedInfo.IsOutgoingBranchSelection())
            {
                mCurrentMenu = GetOutgoingBranchMenu();
                return;
            }

            if (selectedInfo.IsIncomingBranchSelection())
            {
                mCurrentMenu = GetIncomingBranchMenu();
                return;
            }

            if (selectedInfo.IsPendingBranchSelection())
            {
                mCurrentMenu = GetPendingBranchMenu();
                return;
            }

            if (selectedInfo.IsExcludedBranchSelection())
            {
                mCurrentMenu = GetExcludedBranchMenu();
                return;
            }

            // No kind matched, so no menu is shown.
            mCurrentMenu = null;
        }

        void SyncAllMenuItem_Click(
            object sender,
            System.EventArgs args)
        {
            mSyncViewDetailsMenuOperations.SyncAll();
        }

        void PushAllMenuItem_Click(
            object sender,
            System.EventArgs args)
        {
            mSyncViewDetailsMenuOperations.PushAll();
        }

        void PullAllMenuItem_Click(
            object sender,
            System.EventArgs args)
        {
            mSyncViewDetailsMenuOperations.PullAll();
        }

        void RefreshReplicationTargetMenuItem_Click(
            object sender,
            System.EventArgs args)
        {
            mSyncViewDetailsMenuOperations.RefreshSelectedReplicationTarget();
        }

        void PushBranchMenuItem_Click(
            object sender,
            System.EventArgs args)
        {
            mSyncViewDetailsMenuOperations.PushBranch();
        }

        void PullBranchMenuItem_Click(
            object sender,
            System.EventArgs args)
        {
            mSyncViewDetailsMenuOperations.PullBranch();
        }

        /// <summary>
        /// Shared by the exclude items of the outgoing, incoming and pending menus; the operations
        /// object decides what to exclude.
        /// </summary>
        void ExcludeBranchMenuItem_Click(
            object sender,
            System.EventArgs args)
        {
            mSyncViewDetailsMenuOperations.ExcludeBranch();
        }

        void IncludeBranchMenuItem_Click(
            object sender,
            System.EventArgs args)
        {
            mSyncViewDetailsMenuOperations.IncludeBranch();
        }

        /// <summary>
        /// Built eagerly in the constructor, so unlike the other getters it never returns null.
        /// </summary>
        ContextMenu GetReplicationTargetMenu()
        {
            return mReplicationTargetMenu;
        }

        /// <summary>
        /// Lazy build: the first call creates the menu and its items, and later calls return the
        /// same instance.
        /// </summary>
        ContextMenu GetOutgoingBranchMenu()
        {
            if (mOutgoingBranchMenu == null)
                BuildOutgoingBranchMenu();

            return mOutgoingBranchMenu;
        }

        ContextMenu GetIncomingBranchMenu()
        {
            if (mIncomingBranchMenu == null)
                BuildIncomingBranchMenu();

            return mIncomingBranchMenu;
        }

        ContextMenu GetPendingBranchMenu()
        {
            if (mPendingBranchMenu == null)
                BuildPendingBranchMenu();

            return mPendingBranchMenu;
        }

        ContextMenu GetExcludedBranchMenu()
        {
            if (mExcludedBranchMenu == null)
                BuildExcludedBranchMenu();

            return mExcludedBranchMenu;
        }

        /// <summary>
        /// Creates the four replication-target items, registers their click handlers through
        /// mEventExceptionsCatcher, and assembles them with a separator before Refresh.
        /// </summary>
        void BuildComponents(
            out ContextMenu replicationTargetMenu)
        {
            mSyncAllMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.SyncAllPlasticMenuEntry));
            mEventExceptionsCatcher.SetClickEvent(
                mSyncAllMenuItem, SyncAllMenuItem_Click);

            mPushAllMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.PushAllPlasticMenuEntry));
            mEventExceptionsCatcher.SetClickEvent(
                mPushAllMenuItem, PushAllMenuItem_Click);

            mPullAllMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.PullAllPlasticMenuEntry));
            mEventExceptionsCatcher.SetClickEvent(
                mPullAllMenuItem, PullAllMenuItem_Click);

            mRefreshReplicationTargetMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshReplicationTargetMenuOption));
            mEventExceptionsCatcher.SetClickEvent(
                mRefreshReplicationTargetMenuItem, RefreshReplicationTargetMenuItem_Click);
            // This gesture is what ProcessKeyEvent matches key presses against.
            mRefreshReplicationTargetMenuItem.InputGesture = GetPlasticShortcut.ForRefresh();

            replicationTargetMenu = MenuBuilder.BuildMenu(new Control[]
            {
                mSyncAllMenuItem,
                mPushAllMenuItem,
                mPullAllMenuItem,
                new Separator(),
                mRefreshReplicationTargetMenuItem,
            });
        }

        /// <summary>
        /// Fills mPushBranchMenuItem and mExcludeBranchOutgoingMenuItem; these stay null until an
        /// outgoing branch selection first opens a menu.
        /// </summary>
        void BuildOutgoingBranchMenu()
        {
            mPushBranchMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.PushBranchPlasticMenuEntry));
            mEventExceptionsCatcher.SetClickEvent(
                mPushBranchMenuItem, PushBranchMenuItem_Click);

            mExcludeBranchOutgoingMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ExcludeBranchMenuEntry));
            mEventExceptionsCatcher.SetClickEvent(
                mExcludeBranchOutgoingMenuItem, ExcludeBranchMenuItem_Click);

            mOutgoingBranchMenu = MenuBuilder.BuildMenu(new Control[]
            {
                mPushBranchMenuItem,
                mExcludeBranchOutgoingMenuItem
            });
        }

        /// <summary>
        /// Mirrors the outgoing menu, with pull in place of push.
        /// </summary>
        void BuildIncomingBranchMenu()
        {
            mPullBranchMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.PullBranchPlasticMenuEntry));
            mEventExceptionsCatcher.SetClickEvent(
                mPullBranchMenuItem, PullBranchMenuItem_Click);

            mExcludeBranchIncomingMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ExcludeBranchMenuEntry));
            mEventExceptionsCatcher.SetClickEvent(
                mExcludeBranchIncomingMenuItem, ExcludeBranchMenuItem_Click);

            mIncomingBranchMenu = MenuBuilder.BuildMenu(new Control[]
            {
                mPullBranchMenuItem,
                mExcludeBranchIncomingMenuItem
            });
        }

        /// <summary>
        /// The pending menu offers only exclusion.
        /// </summary>
        void BuildPendingBranchMenu()
        {
            mExcludeBranchPendingMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ExcludeBranchMenuEntry));
            mEventExceptionsCatcher.SetClickEvent(
                mExcludeBranchPendingMenuItem, ExcludeBranchMenuItem_Click);

            mPendingBranchMenu = MenuBuilder.BuildMenu(new Control[]
            {
                mExcludeBranchPendingMenuItem
            });
        }

        /// <summary>
        /// The excluded menu offers only inclusion.
        /// </summary>
        void BuildExcludedBranchMenu()
        {
            mIncludeBranchMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.IncludeBranchMenuEntry));
            mEventExceptionsCatcher.SetClickEvent(
                mIncludeBranchMenuItem, IncludeBranchMenuItem_Click);

            mExcludedBranchMenu = MenuBuilder.BuildMenu(new Control[]
            {
                mIncludeBranchMenuItem
            });
        }

        /// <summary>
        /// Sync, push and pull all need every selected target to be loaded. For example, with two
        /// targets selected and one still loading, those three items are disabled. Refresh stays
        /// enabled so the user can reload the targets.
        /// </summary>
        void SetApplicableReplicationTargetMenuItems(
            SelectedSyncViewDetailsGroupInfo selectedInfo)
        {
            mSyncAllMenuItem.IsEnabled = selectedInfo.IsAllSelectedReplicationTargetsLoaded;
            mPushAllMenuItem.IsEnabled = selectedInfo.IsAllSelectedReplicationTargetsLoaded;
            mPullAllMenuItem.IsEnabled = selectedInfo.IsAllSelectedReplicationTargetsLoaded;
            // Set on every call because the items are shared across openings.
            mRefreshReplicationTargetMenuItem.IsEnabled = true;
        }

        void UnsetEvent(
            MenuItem menuItem,
            System.EventHandler<RoutedEventArgs> eventHandler)
        {
            // Guards against items of branch menus that were never built.
            if (menuItem != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    menuItem, eventHandler);
            }
        }

        /// <summary>
        /// Holds the menu chosen by the last UpdateMenuItems call; null means no menu applies.
        /// </summary>
        ContextMenu mCurrentMenu;
        MenuItem mSyncAllMenuItem;
        MenuItem mPushAllMenuItem;
        MenuItem mPullAllMenuItem;
        MenuItem mRefreshReplicationTargetMenuItem;

        /// <summary>
        /// The branch menus and their items stay null until first requested.
        /// </summary>
        ContextMenu mOutgoingBranchMenu;
        MenuItem mPushBranchMenuItem;
        MenuItem mExcludeBranchOutgoingMenuItem;

        ContextMenu mIncomingBranchMenu;
        MenuItem mPullBranchMenuItem;
        MenuItem mExcludeBranchIncomingMenuItem;

        ContextMenu mPendingBranchMenu;
        MenuItem mExcludeBranchPendingMenuItem;

        ContextMenu mExcludedBranchMenu;
        MenuItem mIncludeBranchMenuItem;

        /// <summary>
        /// Used both to attach click handlers when the items are built and to detach them in
        /// Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly ContextMenu mReplicationTargetMenu;
        readonly ISyncViewDetailsMenuOperations mSyncViewDetailsMenuOperations;
    }
} // namespace PlasticAvalonia.WorkspaceWindow.Views.Sync
