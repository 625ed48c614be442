// Stand-in for the GUI library's description editing of a review: show it or its absence, edit
// it, save it on the server, discard, and ask about an unsaved description.
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.MergeRequest.Conversation
{
    public class DescriptionPanelOperations
    {
        public interface IDescriptionPanel
        {
            string GetDescription();
            void ShowNoDescriptionPanel();
            void ShowDescriptionPanel(ConversationComment description);
            void ShowAddDescriptionPanel(string description);
            void EnableButtons();
            void DisableButtons();
        }

        public DescriptionPanelOperations(
            IDescriptionPanel panel,
            GuiMessage.IGuiMessage guiMessage,
            RepositorySpec repSpec,
            long reviewId)
        {
            mPanel = panel;
            mGuiMessage = guiMessage;
            mRepSpec = repSpec;
            mReviewId = reviewId;
        }

        public void Initialize(ConversationComment description)
        {
            mDescription = description;

            if (mbEditing)
                return;

            ShowCurrentDescription();
        }

        public void AddDescription()
        {
            mbEditing = true;
            mPanel.ShowAddDescriptionPanel(string.Empty);
        }

        public void EditDescription()
        {
            mbEditing = true;
            mPanel.ShowAddDescriptionPanel(GetCurrentText());
        }

        public void UpdateDescription()
        {
            string text = mPanel.GetDescription() ?? string.Empty;
            ReviewInfo review = null;

            mPanel.DisableButtons();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                () => review = StandInServer.Reviews.UpdateDescription(mRepSpec, mReviewId, text),
                () =>
                {
                    mPanel.EnableButtons();

                    if (waiter.Exception != null)
                    {
                        mGuiMessage.ShowMessage(null, waiter.Exception.Message,
                            GuiMessage.GuiMessageType.Critical);
                        return;
                    }

                    mbEditing = false;
                    mDescription = ConversationComment.FromReviewDescription(review);
                    ShowCurrentDescription();
                });
        }

        public void DiscardChanges()
        {
            mbEditing = false;
            ShowCurrentDescription();
        }

        public void HandleUnsavedDescription(out bool cancel)
        {
            cancel = false;

            if (!mbEditing || mPanel.GetDescription() == GetCurrentText())
                return;

            GuiMessage.GuiMessageResponseButton answer = mGuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.UnsavedDescriptionTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.UnsavedDescriptionMessage),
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

        string GetCurrentText()
        {
            return mDescription == null ? string.Empty : mDescription.GetText();
        }

        void ShowCurrentDescription()
        {
            if (string.IsNullOrEmpty(GetCurrentText()))
            {
                mPanel.ShowNoDescriptionPanel();
                return;
            }

            mPanel.ShowDescriptionPanel(mDescription);
        }

        bool mbEditing;
        ConversationComment mDescription;

        readonly IDescriptionPanel mPanel;
        readonly GuiMessage.IGuiMessage mGuiMessage;
        readonly RepositorySpec mRepSpec;
        readonly long mReviewId;
    }
}
