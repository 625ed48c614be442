// Stand-in for the GUI library's title editing of a review window: edit, save on the server,
// discard, and asking about an unsaved title; also the change of a merge request's destination.
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.MergeRequest.Header
{
    public class TitlePanelOperations
    {
        public interface ITitlePanel
        {
            string GetTitle();
            void ResetTitle();
            void SetTitleEditable();
            void SetTitleReadOnly();
            void UpdateButtonsVisibility(
                bool isEditButtonVisible, bool isSaveButtonVisible, bool isCancelButtonVisible);
            void EnableSaveButton();
            void DisableSaveButton();
        }

        public TitlePanelOperations(
            RepositorySpec repSpec,
            long reviewId,
            bool isMergeRequest,
            IHeaderPanelOperations headerPanelOperations,
            IRefreshableView codeReviewView,
            IWorkspaceWindow workspaceWindow,
            ITitlePanel titlePanel,
            GuiMessage.IGuiMessage guiMessage)
        {
            mRepSpec = repSpec;
            mReviewId = reviewId;
            mbIsMergeRequest = isMergeRequest;
            mHeaderPanelOperations = headerPanelOperations;
            mCodeReviewView = codeReviewView;
            mWorkspaceWindow = workspaceWindow;
            mTitlePanel = titlePanel;
            mGuiMessage = guiMessage;
        }

        public void Initialize()
        {
            mbEditing = false;
            mbDirty = false;
            mTitlePanel.UpdateButtonsVisibility(true, false, false);
        }

        public void EnableEditionMode()
        {
            mTitlePanel.SetTitleEditable();
            mTitlePanel.UpdateButtonsVisibility(false, true, true);
            mTitlePanel.DisableSaveButton();
            mbEditing = true;
            mbDirty = false;
        }

        public void SetTitleDirty()
        {
            if (!mbEditing)
                return;

            mbDirty = true;

            if (string.IsNullOrWhiteSpace(mTitlePanel.GetTitle()))
            {
                mTitlePanel.DisableSaveButton();
                return;
            }

            mTitlePanel.EnableSaveButton();
        }

        public void UpdateTitle()
        {
            string title = (mTitlePanel.GetTitle() ?? string.Empty).Trim();

            if (title.Length == 0)
            {
                mGuiMessage.ShowMessage(null, PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateMergeRequestErrorTitleIsNeeded),
                    GuiMessage.GuiMessageType.Warning);
                return;
            }

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                () => StandInServer.Reviews.UpdateTitle(mRepSpec, mReviewId, title),
                () =>
                {
                    if (waiter.Exception != null)
                    {
                        mGuiMessage.ShowMessage(null, waiter.Exception.Message,
                            GuiMessage.GuiMessageType.Critical);
                        return;
                    }

                    mbEditing = false;
                    mbDirty = false;
                    mTitlePanel.SetTitleReadOnly();
                    mTitlePanel.UpdateButtonsVisibility(true, false, false);
                    RefreshViews();
                });
        }

        public void DiscardChanges()
        {
            mbEditing = false;
            mbDirty = false;
            mTitlePanel.ResetTitle();
            mTitlePanel.SetTitleReadOnly();
            mTitlePanel.UpdateButtonsVisibility(true, false, false);
        }

        public void HandleUnsavedTitle(out bool cancel)
        {
            cancel = false;

            if (!mbEditing || !mbDirty)
                return;

            GuiMessage.GuiMessageResponseButton answer = mGuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.UnsavedTitleTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.UnsavedTitleMessage),
                PlasticLocalization.GetString(PlasticLocalization.Name.DiscardChangesButton),
                null,
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton),
                GuiMessage.GuiMessageType.Question);

            if (answer != GuiMessage.GuiMessageResponseButton.Positive)
            {
                cancel = true;
                return;
            }

            DiscardChanges();
        }

        public void UpdateMergeDestinationBranch(long destinationBranchId)
        {
            if (!mbIsMergeRequest)
                return;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                () => StandInServer.Reviews.UpdateDestination(mRepSpec, mReviewId, destinationBranchId),
                () =>
                {
                    if (waiter.Exception != null)
                    {
                        mGuiMessage.ShowMessage(null, waiter.Exception.Message,
                            GuiMessage.GuiMessageType.Critical);
                        return;
                    }

                    mHeaderPanelOperations.ReloadReview();
                    RefreshViews();
                });
        }

        void RefreshViews()
        {
            if (mCodeReviewView != null)
                mCodeReviewView.Refresh();

            if (mWorkspaceWindow != null)
                mWorkspaceWindow.RefreshView(ViewType.MergeRequestsView);
        }

        bool mbEditing;
        bool mbDirty;

        readonly RepositorySpec mRepSpec;
        readonly long mReviewId;
        readonly bool mbIsMergeRequest;
        readonly IHeaderPanelOperations mHeaderPanelOperations;
        readonly IRefreshableView mCodeReviewView;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly ITitlePanel mTitlePanel;
        readonly GuiMessage.IGuiMessage mGuiMessage;
    }
}
