/*
 * Holds the shared avatar sizes for conversation comments and their replies.
 */
namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails
{
    internal static class ConversationConstants
    {
        internal const int AVATAR_SIZE = 32;
        internal const int REPLY_AVATAR_SIZE = 22;
    }
}
