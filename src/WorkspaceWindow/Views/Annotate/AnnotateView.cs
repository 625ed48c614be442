/*
 * Hosts the annotate control as a side view under a title bar whose close button, like the Escape
 * key, tears the view down. The constructor builds the header and control and starts the first
 * load without keeping scroll, while a refresh through IRefreshableView keeps it. When the control
 * moves to another revision, it calls back to retitle the header. Closing is Dispose: it
 * unregisters the view, returns the overlapped view to its main view and disposes the header and
 * the control.
 */
using System;

using Avalonia.Controls;
using Avalonia.Input;

using AppUiFramework.Theme;
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Annotate;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details;

namespace PlasticAvalonia.WorkspaceWindow.Views.Annotate
{
    /// <summary>
    /// Side view that annotates one revision of a file: a title bar with a close button over the
    /// annotate control. The title follows the revision the control shows.
    /// </summary>
    internal class AnnotateView : DockPanel,
        IRefreshableView,
        IDisposable
    {
        internal DetailsViewHeader Header { get { return mHeader; } }

        internal AnnotateView(
            WorkspaceInfo wkInfo,
            Window window,
            RepositorySpec repSpec,
            OverlappedView overlappedView,
            RevisionInfo revInfo,
            string cmPath,
            DynamicViewSplitterPositions splitterPositions,
            NotifyStatusBar notifyStatusBar,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            mOverlappedView = overlappedView;
            mSplitterPositions = splitterPositions;
            mWorkspaceWindow = workspaceWindow;

            // Records one use of the annotate feature against the repository each time a view is
            // built.
            Codice.Client.Common.EventTracking.TrackFeatureUseEvent.For(repSpec, "annotate");

            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ControlBackground);

            // The header's close action is CloseSubview, so its button and Escape share one path.
            mHeader = DetailsViewHeader.CreateForSideView(
                GetTitle(cmPath, revInfo), CloseSubview, null, null, true);

            // Without a workspace there is no local file, so the control gets no local path; the
            // null options make it read them from preferences.
            mAnnotateControl = new AnnotateControl(
                wkInfo,
                window,
                repSpec,
                revInfo,
                overlappedView,
                wkInfo == null ? null : WorkspacePath.ConcatWorkspacePath(wkInfo.ClientPath, cmPath),
                cmPath,
                null,
                notifyStatusBar,
                AnnotateControl_AnnotatedRevisionChanged,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                refreshView,
                registerDiffWindows);

            DockPanel.SetDock(mHeader, Dock.Top);
            Children.Add(mHeader);
            Children.Add(mAnnotateControl);

            // The first load starts at the top of the file.
            mAnnotateControl.Refresh(false);
        }

        void IRefreshableView.Refresh()
        {
            // Reloading the same revision keeps the scroll position.
            mAnnotateControl.Refresh(true);
        }

        /// <summary>
        /// Unregistering and showing the main view come first, so the window goes back to its
        /// main view before the control is disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            // The workspace window may be absent, in which case there is nothing to unregister.
            mWorkspaceWindow?.UnregisterView(ViewType.AnnotateView, this, this, null);
            mSplitterPositions.OnSideViewClosed(this);

            mOverlappedView.ShowMainView();

            mHeader.Dispose();
            mAnnotateControl.Dispose();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // The base handler runs first; Escape then closes the view and is marked handled so it
            // goes no further.
            if (e.Key == Key.Escape)
            {
                CloseSubview();
                e.Handled = true;
            }
        }

        void AnnotateControl_AnnotatedRevisionChanged(AnnotateViewParams parameters)
        {
            // The header follows the revision picked from the menu, using the path and revision
            // the control now shows.
            mHeader.TitleTextBlock.Text = GetTitle(parameters.CmPath, parameters.RevInfo);
        }

        /// <summary>
        /// Closing and disposing are one path: whoever closes the view also disposes it.
        /// </summary>
        void CloseSubview()
        {
            ((IDisposable)this).Dispose();
        }

        static string GetTitle(string cmPath, RevisionInfo revInfo)
        {
            // The localized title is filled with the path and the revision's changeset number.
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateViewTitle, cmPath, revInfo.ChangesetId);
        }

        readonly DetailsViewHeader mHeader;
        readonly AnnotateControl mAnnotateControl;

        readonly OverlappedView mOverlappedView;
        readonly DynamicViewSplitterPositions mSplitterPositions;
        readonly IWorkspaceWindow mWorkspaceWindow;
    }
}
