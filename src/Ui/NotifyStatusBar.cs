using PlasticGui;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// A view's line in the window's status bar. The view's last message is kept, so that it comes
    /// back when the view is shown again; the window decides whether the view is on screen.
    /// </summary>
    internal class NotifyStatusBar
    {
        internal interface INotify
        {
            void ShowMessage(ViewType viewType, Message message);
        }

        internal class Message
        {
            internal enum Type
            {
                Info,
                Progress,
                Success,
                Warning,
                Error
            }

            internal Type MessageType { get { return mType; } }
            internal string Text { get { return mText; } }

            internal Message(Type type, string text)
            {
                mType = type;
                mText = text;
            }

            readonly Type mType;
            readonly string mText;
        }

        internal Message CurrentMessage { get { return mCurrentMessage; } }

        internal NotifyStatusBar(ViewType viewType, INotify notify)
        {
            mViewType = viewType;
            mNotify = notify;
        }

        internal void Notify(Message message)
        {
            mCurrentMessage = message;
            ShowCurrentMessage();
        }

        internal void ClearNotification()
        {
            Notify(null);
        }

        internal void ShowCurrentMessage()
        {
            mNotify.ShowMessage(mViewType, mCurrentMessage);
        }

        Message mCurrentMessage;

        readonly ViewType mViewType;
        readonly INotify mNotify;
    }
}
