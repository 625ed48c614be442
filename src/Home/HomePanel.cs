/*
 * Hosts the home view: a repositories-and-workspaces sidebar wrapped in an overlay progress
 * control, built once in the constructor and then selected on the current workspace. Progress and
 * messages from the sidebar's operations go through a ProgressControlsForViews whose notifier
 * calls back into this panel, which forwards them to the window status bar when there is one.
 * ShowView and SetKeyboardFocusToFirstControl only reveal the host's topbar and move focus between
 * the sidebar's two lists, and Dispose passes on to the sidebar.
 */
using System;

using Avalonia.Controls;

using AppUiFramework.Controls;
using Codice.CM.Common;
using Codice.Client.Common.WebApi;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Repositories.RepositoryOperations;
using PlasticGui.WorkspaceWindow.Home.Workspaces.WorkspaceOperations;

using PlasticAvalonia.Home.Repositories.Details;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home
{
    /// <summary>
    /// The window's home: the repositories of the default server and the workspaces, with what
    /// creates, renames, deletes and opens them. Its progress covers it; its messages go to the
    /// window's status bar.
    /// </summary>
    internal class HomePanel : DockPanel, NotifyStatusBar.INotify
    {
        /// <summary>
        /// The host may pass null for this, in which case ShowView skips the topbar.
        /// </summary>
        internal interface ITopbarContainer
        {
            void ShowTopbar();
            void HideTopbar();
        }

        internal RepositoriesWithWorkspacesPanel Sidebar { get { return mSidebar; } }
        internal IProgressControls ProgressControls { get { return mProgressControls; } }

        internal HomePanel(
            Window parentWindow,
            WindowStatusBar statusBar,
            IOpenWorkspace openWorkspace,
            IPlasticWebRestApi restApi,
            WorkspaceInfo currentWkInfo,
            ITopbarContainer topbarContainer,
            RepositoryMenuOperations.IGetViewSwitcher getViewSwitcher,
            IDeleteWorkspacesListener deleteWorkspacesListener,
            IDeleteRepositoriesListener deleteRepositoriesListener,
            PlasticFlavor flavor,
            RepositoryDetailsPanel.IWorkspaceRefreshableView workspaceRefreshableView)
        {
            mStatusBar = statusBar;
            mTopbarContainer = topbarContainer;

            OverlayProgressControl overlayProgressControl = new OverlayProgressControl();

            // The notifier is tagged with the Workspaces view, but ShowMessage ignores the tag, so
            // every message ends up in the same status bar.
            mProgressControls = new ProgressControlsForViews(
                new NotifyStatusBar(ViewType.Workspaces, this),
                overlayProgressControl);

            mSidebar = new RepositoriesWithWorkspacesPanel(
                parentWindow,
                openWorkspace,
                restApi,
                mProgressControls,
                deleteWorkspacesListener,
                deleteRepositoriesListener);

            // Index 0 puts the sidebar first among the overlay control's children, so later
            // children draw above it.
            overlayProgressControl.Children.Insert(0, mSidebar);
            Children.Add(overlayProgressControl);

            // This runs after the sidebar is built and placed, so the current workspace starts out
            // highlighted.
            mSidebar.SetSelection(currentWkInfo);
        }

        internal void ShowView(ViewType viewType)
        {
            mTopbarContainer?.ShowTopbar();

            // Any view type other than Repositories focuses the workspaces list.
            if (viewType == ViewType.Repositories)
            {
                mSidebar.FocusRepositories();
                return;
            }

            mSidebar.FocusWorkspaces();
        }

        internal void SetKeyboardFocusToFirstControl()
        {
            mSidebar.FocusWorkspaces();
        }

        internal void Dispose()
        {
            mSidebar.Dispose();
        }

        void NotifyStatusBar.INotify.ShowMessage(ViewType viewType, NotifyStatusBar.Message message)
        {
            // Without a status bar the message is dropped.
            mStatusBar?.SetStatusBarMessage(message);
        }

        readonly RepositoriesWithWorkspacesPanel mSidebar;
        readonly IProgressControls mProgressControls;
        readonly WindowStatusBar mStatusBar;
        readonly ITopbarContainer mTopbarContainer;
    }
}
