/*
 * Keeps a details panel in step with the object focused in a branch explorer view.
 * UpdateDisplayData always records the focused object, but it only does work while the panel is
 * visible. The object's repository info is resolved in the waiter's operation delegate. The
 * after-operation delegate then either shows the error, drops the result if focus has moved on, or
 * fills or clears the panel. SetDetailsViewVisible(true) replays the last recorded focus, so
 * changes made while the panel was hidden are still shown.
 */
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    internal class SelectedObjectDataUpdater
    {
        internal SelectedObjectDataUpdater(
            RepositorySpec repSpec,
            DetailsView detailsView)
        {
            mRepSpec = repSpec;
            mDetailsView = detailsView;
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            // Later resolutions read mRepSpec, so it must change together with the view's own
            // spec.
            mRepSpec = repSpec;
            mDetailsView.UpdateRepositorySpec(repSpec);
        }

        internal void SetDetailsViewVisible(bool isVisible)
        {
            mIsDetailsPanelVisible = isVisible;

            if (isVisible)
                UpdateDisplayData(mFocusedObjectDrawInfo);
        }

        internal void UpdateDisplayData(ObjectDrawInfo focusedObjectDrawInfo)
        {
            // This is stored before the visibility check so a hidden panel can still replay the
            // latest focus when it is shown.
            mFocusedObjectDrawInfo = focusedObjectDrawInfo;

            if (!mIsDetailsPanelVisible)
                return;

            if (focusedObjectDrawInfo == null)
            {
                mDetailsView.Clear();
                return;
            }

            RepObjectInfo focusedRepObject = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    focusedRepObject =
                        BranchExplorerObjectResolver.GetRepObjectInfo(
                            mRepSpec,
                            focusedObjectDrawInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // This is a reference comparison that drops stale results. If A and then B are
                    // focused quickly and A's lookup finishes last, A's info is discarded.
                    if (mFocusedObjectDrawInfo != focusedObjectDrawInfo)
                        return;

                    UpdateDetailsPanel(focusedObjectDrawInfo, focusedRepObject);
                });
        }

        void UpdateDetailsPanel(
            ObjectDrawInfo focusedObjectDrawInfo,
            RepObjectInfo focusedRepObject)
        {
            // A label marker holding several labels clears the panel even though its info was
            // resolved.
            if (IsMultiLabelObject(focusedObjectDrawInfo))
            {
                mDetailsView.Clear();
                return;
            }

            if (focusedRepObject == null)
            {
                mDetailsView.Clear();
                return;
            }

            mDetailsView.UpdateSelectedObject(focusedRepObject);
        }

        static bool IsMultiLabelObject(ObjectDrawInfo objectDrawInfo)
        {
            if (objectDrawInfo == null)
                return false;

            if (!(objectDrawInfo is LabelDrawInfo))
                return false;

            return ((LabelDrawInfo)objectDrawInfo).Labels.Length > 1;
        }

        ObjectDrawInfo mFocusedObjectDrawInfo;

        RepositorySpec mRepSpec;
        readonly DetailsView mDetailsView;
        /// <summary>
        /// Starts visible, so focus updates before any SetDetailsViewVisible call are displayed.
        /// </summary>
        bool mIsDetailsPanelVisible = true;
    }
}
