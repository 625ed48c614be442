/*
 * Side view that shows a repository's tree as of one changeset, wrapping a BrowseRepositoryPanel
 * under a header titled with that changeset's spec. The constructor stores its arguments, creates
 * the panel, lays out header and panel, shows itself, and only then asks the panel to load data
 * for repSpec and csetId. The header's close button and the Escape key both end in Dispose, which
 * unregisters the view from the workspace view, switches the overlapped view back to its main
 * content, and disposes header and panel.
 */
using System;

using Avalonia.Controls;
using Avalonia.Input;

using Codice.CM.Common;
using Codice.Client.Common;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BrowseRepository;

using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository
{
    internal class BrowseRepositoryView : OverlappedView, IRefreshableView, IDisposable
    {
        internal DetailsViewHeader Header { get { return mHeader; } }
        internal TreeDataGrid Tree { get { return mPanel.Tree; } }
        internal ContextMenu Menu { get { return mPanel.Menu; } }

        internal BrowseRepositoryView(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            RepositorySpec repSpec,
            long csetId,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar)
        {
            mWindow = window;
            mRepSpec = repSpec;
            mCsetId = csetId;
            mOverlappedView = overlappedView;

            mPanel = new BrowseRepositoryPanel(
                wkInfo,
                window,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                this,
                notifyStatusBar,
                null, 
                true,
                false);

            BuildComponents();

            ShowMainView();

            // Data is requested only after the layout exists and the view is shown.
            mPanel.UpdateInfo(repSpec, csetId);
        }

        void IDisposable.Dispose()
        {
            // Unregistering and restoring the overlapped view come before the controls are
            // disposed.
            mWindow.WorkspacePanel.WorkspaceView.UnregisterView(ViewType.BrowseRepositoryView, this, this, null);
            mOverlappedView.ShowMainView();

            mHeader.Dispose();
            ((IDisposable)mPanel).Dispose();
        }

        void IRefreshableView.Refresh()
        {
            mPanel.Refresh();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Marking the event handled stops Escape from also reaching parent controls once this
            // view has closed.
            if (e.Key == Key.Escape)
            {
                CloseSubview();

                e.Handled = true;
            }
        }

        void CloseSubview()
        {
            ((IDisposable)this).Dispose();
        }

        string GetCsetSpec()
        {
            // For csetId 42 and a repository whose display string is "myrepo", this yields
            // "cs:42@myrepo".
            return string.Format("cs:{0}@{1}", mCsetId, mRepSpec.ToDisplayString());
        }

        void BuildComponents()
        {
            mHeader = DetailsViewHeader.CreateForSideView(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetRepositoryStatus,
                    GetCsetSpec()),
                () => CloseSubview(),
                null,
                null,
                false);

            var panel = new DockPanel().AddChildren(
                mHeader, null, mPanel, null, null);

            MainView = panel;
        }

        /// <summary>
        /// Not readonly because it is assigned in BuildComponents rather than in the constructor
        /// itself.
        /// </summary>
        DetailsViewHeader mHeader;

        readonly BrowseRepositoryPanel mPanel;
        readonly PlasticWindow mWindow;
        readonly RepositorySpec mRepSpec;
        readonly long mCsetId;
        readonly OverlappedView mOverlappedView;
    }
}
