// Stand-in for the GUI library's e-mail subscription of the current user to a code review, and the
// operations of its panel.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest.Conversation
{
    public interface IEmailSubscriptionStatusOperations
    {
        void SubscribeCurrentUser();
        void UnsubscribeCurrentUser();
    }

    public class SubscriptionStatus
    {
        public bool IsCodeReviewEmailTriggerEnabled { get; private set; }
        public bool IsSubscribed { get; private set; }
        public ObjectSubscriptionReason SubscriptionReason { get; private set; }

        public SubscriptionStatus(
            bool isCodeReviewEmailTriggerEnabled,
            bool isSubscribed,
            ObjectSubscriptionReason subscriptionReason)
        {
            IsCodeReviewEmailTriggerEnabled = isCodeReviewEmailTriggerEnabled;
            IsSubscribed = isSubscribed;
            SubscriptionReason = subscriptionReason;
        }
    }
}
