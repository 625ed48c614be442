/*
 * Stores everything needed to show the pending changes view, so another part of the window can ask
 * for specific changes to be checked. The constructor only saves its arguments. CheckChanges then
 * shows the view through DynamicViewHandler and forwards the requested paths to the
 * PendingChangesView it returns.
 */
using System.Collections.Generic;

using Codice.CM.Common;

using AppUiFramework.Help;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;
using PlasticGui.WorkspaceWindow.Items.AddOperation;
using PlasticGui.WorkspaceWindow.MergeRequest;

using static PlasticAvalonia.Preferences.PreferencesWindow;
using PlasticAvalonia.Ui;

using PlasticGui.Help;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    /// <summary>
    /// Implements IShowDynamicPendingChangesView by holding these dependencies until CheckChanges
    /// is called.
    /// </summary>
    internal class ShowDynamicPendingChangesView : IShowDynamicPendingChangesView
    {
        /// <summary>
        /// Saves every argument without checking or using it. Nothing is shown until CheckChanges
        /// runs.
        /// </summary>
        internal ShowDynamicPendingChangesView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            OverlappedView overlappedView,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            Codice.Client.Common.FsNodeReaders.INewChangesInWk newChangesInWk,
            IPendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            IUpdatePendingChanges updatePendingChanges,
            HelpPanel helpPanel,
            NotifyStatusBar notifyStatusBar,
            IWindowHandler preferencesWindowHandler)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            mOverlappedView = overlappedView;
            mGuiHelpEvents = guiHelpEvents;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;

            mNewChangesInWk = newChangesInWk;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
            mUpdatePendingChanges = updatePendingChanges;
            mHelpPanel = helpPanel;
            mNotifyStatusBar = notifyStatusBar;
            mPreferencesWindowHandler = preferencesWindowHandler;
        }

        /// <summary>
        /// The view is requested from DynamicViewHandler anew on each call and never cached in a
        /// field, so the paths always go to the view the handler returns at that moment.
        /// </summary>
        void IShowDynamicPendingChangesView.CheckChanges(List<string> changesToCheck)
        {
            // The stored dependencies are passed through unchanged, along with the fixed
            // "ItemsSplitView" string and the true flag.
            PendingChangesView pendingChangesView = 
                DynamicViewHandler.ShowDynamicPendingChangesView(
                    mWkInfo,
                    mWindow,
                    mSwitcher,
                    mMergeViewLauncher,
                    mOverlappedView,
                    "ItemsSplitView",
                    true,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows,
                    mNewChangesInWk,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceModeNotificationUpdater,
                    mUpdatePendingChanges,
                    mHelpPanel,
                    mNotifyStatusBar,
                    mPreferencesWindowHandler);

            // Passes the list as received. What happens with an empty or null list is left to
            // PendingChangesView.CheckChanges.
            pendingChangesView.CheckChanges(changesToCheck);
        }

        /// <summary>
        /// All of these fields are read only inside CheckChanges, as arguments for
        /// DynamicViewHandler.
        /// </summary>
        readonly HelpPanel mHelpPanel;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
        readonly Codice.Client.Common.FsNodeReaders.INewChangesInWk mNewChangesInWk;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IncomingChangesUpdater mIncomingChangesUpdater;
        readonly ShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly IUpdatePendingChanges mUpdatePendingChanges;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly OverlappedView mOverlappedView;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly IViewSwitcher mSwitcher;
        readonly PlasticWindow mWindow;
        readonly WorkspaceInfo mWkInfo;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly IWindowHandler mPreferencesWindowHandler;
    }
}
