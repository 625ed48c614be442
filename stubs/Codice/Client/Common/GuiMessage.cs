// Stands in for the client library's message box front: static calls that hand on to the
// IGuiMessage the program registers at start (or, for one window, the one it builds itself).
using log4net;

namespace Codice.Client.Common
{
    public class GuiMessage
    {
        public enum GuiMessageType
        {
            Informational,
            Warning,
            Critical,
            Question
        }

        public enum GuiMessageResponseButton
        {
            None,
            Positive,
            Neutral,
            Negative,
            Button1 = Positive,
            Button2 = Neutral,
            Button3 = Negative
        }

        public interface IGuiMessage
        {
            void ShowMessage(string title, string message, GuiMessageType messageType);

            GuiMessageResponseButton ShowQuestion(
                string title,
                string message,
                string positiveButtonText,
                string neutralButtonText,
                string negativeButtonText,
                GuiMessageType messageType);
        }

        public static void Initialize(IGuiMessage guiMessage)
        {
            mGuiMessage = guiMessage;
        }

        public static void ShowError(string message)
        {
            ShowMessage(null, message, GuiMessageType.Critical);
        }

        public static void ShowError(string title, string message)
        {
            ShowMessage(title, message, GuiMessageType.Critical);
        }

        public static void ShowWarning(string message)
        {
            ShowMessage(null, message, GuiMessageType.Warning);
        }

        public static void ShowWarning(string title, string message)
        {
            ShowMessage(title, message, GuiMessageType.Warning);
        }

        public static void ShowInformation(string message)
        {
            ShowMessage(null, message, GuiMessageType.Informational);
        }

        public static void ShowInformation(string title, string message)
        {
            ShowMessage(title, message, GuiMessageType.Informational);
        }

        /// <summary>
        /// Asks with one affirmative button (and the dialog's cancel); true when it was chosen.
        /// </summary>
        public static bool ShowQuestion(string title, string message, string positiveButtonText)
        {
            return ShowQuestion(title, message, positiveButtonText, null, null,
                GuiMessageType.Question) == GuiMessageResponseButton.Positive;
        }

        public static GuiMessageResponseButton ShowQuestion(
            string title,
            string message,
            string button1Text,
            string button2Text,
            string button3Text)
        {
            return ShowQuestion(title, message, button1Text, button2Text, button3Text,
                GuiMessageType.Question);
        }

        public static GuiMessageResponseButton ShowQuestion(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText,
            GuiMessageType messageType)
        {
            if (mGuiMessage == null)
            {
                mLog.WarnFormat("No message UI to ask: {0} {1}", title, message);
                return GuiMessageResponseButton.None;
            }

            return mGuiMessage.ShowQuestion(title, message,
                positiveButtonText, neutralButtonText, negativeButtonText, messageType);
        }

        static void ShowMessage(string title, string message, GuiMessageType messageType)
        {
            mLog.InfoFormat("{0}: {1} {2}", messageType, title, message);

            if (mGuiMessage != null)
                mGuiMessage.ShowMessage(title, message, messageType);
        }

        static IGuiMessage mGuiMessage;

        static readonly ILog mLog = LogManager.GetLogger("GuiMessage");
    }
}
