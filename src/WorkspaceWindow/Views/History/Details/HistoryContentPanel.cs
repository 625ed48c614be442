/*
 * Shows the body of the history details as a Border whose single child is swapped between a diff
 * viewer, an annotate control and a move-details panel. The diff viewer is created in the
 * constructor and starts on its no-items-selected state. It also serves the removal message and
 * the empty state. The annotate control and the move panel are created on first request and reused
 * afterwards. The constructor only stores its arguments, most of which exist so the annotate
 * control can be built later. Each Show method loads its data into the target control and makes
 * that control the current child.
 */
using System;

using Avalonia;
using Avalonia.Controls;

using Codice.CM.Common;
using Codice.Client.BaseCommands.Differences;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Annotate;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Annotate;
using PlasticAvalonia.Ui;
using Codice.Client.Common;
using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.Details
{
    internal class HistoryContentPanel : Border
    {
        internal AnnotateControl AnnotateControl { get { return mAnnotateControl; } }
        internal DiffViewer DiffViewer { get { return mDiffViewer; } }

        internal HistoryContentPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mParentWindow = parentWindow;
            mCmPath = cmPath;
            mItemId = itemId;
            mNotifyStatusBar = notifyStatusBar;
            mOverlappedView = overlappedView;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;
            mRefreshView = refreshView;
            mRegisterDiffWindows = registerDiffWindows;

            BuildComponents(wkInfo, parentWindow);
        }

        /// <summary>
        /// The first call builds the control from the revision, hides its toolbar buttons and
        /// attaches it before the first Refresh(false). Later calls reuse the control and refresh
        /// it with new AnnotateViewParams for the given revision, together with the stored
        /// repository, path and item id.
        /// </summary>
        internal void ShowAnnotate(HistoryRevision historyRevision)
        {
            if (mAnnotateControl == null)
            {
                mAnnotateControl = new AnnotateControl(
                    mWkInfo,
                    mParentWindow,
                    mRepSpec,
                    DiffViewEntryHistoryRevisionAdapter.BuildRevisionInfo(historyRevision, mItemId),
                    mOverlappedView,
                    null,
                    mCmPath,
                    null,
                    mNotifyStatusBar,
                    null,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceWindow,
                    mRefreshView,
                    mRegisterDiffWindows);

                mAnnotateControl.HideToolbarButtons();

                SetCurrentControl(mAnnotateControl);

                mAnnotateControl.Refresh(false);

                return;
            }

            SetCurrentControl(mAnnotateControl);
            mAnnotateControl.Refresh(new AnnotateViewParams(
                mRepSpec,
                DiffViewEntryHistoryRevisionAdapter.BuildRevisionInfo(historyRevision, mItemId),
                mCmPath,
                (string)null),
                false);
        }

        internal void ShowDifferences(
            HistoryRevision firstRevision,
            HistoryRevision secondRevision)
        {
            // The viewer is loaded with both revisions before it becomes the child.
            mDiffViewer.ShowDiffFromHistory(
                firstRevision, secondRevision, mRepSpec, mCmPath, mItemId);
            SetCurrentControl(mDiffViewer);
        }

        internal void ShowMoveRealizationInfo(
            MoveRealizationInfo moveRealizationInfo)
        {
            // The panel is built once and then refilled on every call.
            if (mMoveRealizationInfoPanel == null)
                mMoveRealizationInfoPanel = new MoveRealizationInfoDetailsPanel();

            mMoveRealizationInfoPanel.SetData(moveRealizationInfo);

            SetCurrentControl(mMoveRealizationInfoPanel);
        }

        internal void ShowRemoveRealizationInfo()
        {
            // A removal has no diff, so the diff viewer is reused to show a fixed localized
            // message instead.
            mDiffViewer.ShowMessage(
                PlasticLocalization.GetString(PlasticLocalization.Name.NoDiffBetweenAddedRemoved));

            SetCurrentControl(mDiffViewer);
        }

        internal void ShowEmptyState()
        {
            mDiffViewer.ShowNoItemsSelectedPanel(true);
            SetCurrentControl(mDiffViewer);
        }

        /// <summary>
        /// The annotate control exists only after the first ShowAnnotate, hence the
        /// null-conditional call.
        /// </summary>
        internal void Dispose()
        {
            mDiffViewer.Dispose();
            mAnnotateControl?.Dispose();
        }

        /// <summary>
        /// Skips reassigning when the control is already the child, which avoids a needless detach
        /// and reattach. When Child is null the comparison is false and the control is set.
        /// </summary>
        void SetCurrentControl(Control control)
        {
            if (control.Equals(Child))
                return;

            Child = control;
        }

        void BuildComponents(WorkspaceInfo wkInfo, Window parentWindow)
        {
            // Built here, not on demand, because several Show methods and Dispose use it without a
            // null check.
            mDiffViewer = new DiffViewer(
                wkInfo, new BranchResolver(), parentWindow,
                null, null, null, null, null, false, null);
            mDiffViewer.ShowNoItemsSelectedPanel(true);
        }

        AnnotateControl mAnnotateControl;
        DiffViewer mDiffViewer;
        MoveRealizationInfoDetailsPanel mMoveRealizationInfoPanel;

        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly string mCmPath;
        readonly long mItemId;
        readonly Window mParentWindow;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly OverlappedView mOverlappedView;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IRefreshView mRefreshView;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
    }
}
