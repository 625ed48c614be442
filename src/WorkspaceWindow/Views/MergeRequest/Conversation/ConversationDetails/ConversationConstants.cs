/*
 * Avatar size constants: 32 by default and a smaller 22 for replies.
 */
namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails
{
    static class ConversationConstants
    {
        internal const int AVATAR_SIZE = 32;
        internal const int REPLY_AVATAR_SIZE = 22;
    }
}
