/*
 * Implements the client's message interface with modal message boxes. Both a plain message and a
 * question go through Ask, which moves onto the UI thread if needed, shows the box synchronously
 * over an owner window and maps the index of the clicked button to a response. A plain message
 * shows the Close text as its positive button. The owner is the window passed to the constructor;
 * failing that, the active window of a classic desktop lifetime; failing that, its main window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

using AppUiFramework;
using AppUiFramework.Controls;

using Codice.Client.Common;

using PlasticGui;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// Shows the client's messages and questions as modal message boxes over the given window (or,
    /// with none, over the application's active window). The call waits until the user answers.
    /// </summary>
    internal class PlasticGuiMessage : GuiMessage.IGuiMessage
    {
        internal PlasticGuiMessage(Window parentWindow)
        {
            mParentWindow = parentWindow;
        }

        void GuiMessage.IGuiMessage.ShowMessage(
            string title, string message, GuiMessage.GuiMessageType messageType)
        {
            // The neutral and negative texts are null here, and the returned answer is discarded.
            Ask(title, message,
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseButton), null, null);
        }

        /// <summary>
        /// With no negative button the box still offers Cancel, which answers Negative.
        /// </summary>
        GuiMessage.GuiMessageResponseButton GuiMessage.IGuiMessage.ShowQuestion(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText,
            GuiMessage.GuiMessageType messageType)
        {
            return Ask(title, message,
                positiveButtonText,
                neutralButtonText,
                negativeButtonText ?? PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
        }

        GuiMessage.GuiMessageResponseButton Ask(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText)
        {
            // Called from a worker thread, Ask re-enters itself on the UI thread through a
            // blocking Invoke and returns that call's answer, so a caller on any thread gets the
            // user's response.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                return Dispatcher.UIThread.Invoke(() => Ask(
                    title, message, positiveButtonText, neutralButtonText, negativeButtonText));
            }

            using (MessageBox messageBox = new MessageBox(
                title, message, positiveButtonText, neutralButtonText, negativeButtonText))
            {
                // Blocks until the box closes; the DialogResult itself is not read, only which
                // button was clicked.
                messageBox.ShowDialogSync<DialogResult>(GetOwner());

                // Button indexes follow the order the texts are passed to the constructor: 0 is
                // positive, 1 neutral and 2 negative. Any other index gives None.
                switch (messageBox.ClickedButtonIndex)
                {
                    case 0:
                        return GuiMessage.GuiMessageResponseButton.Positive;
                    case 1:
                        return GuiMessage.GuiMessageResponseButton.Neutral;
                    case 2:
                        return GuiMessage.GuiMessageResponseButton.Negative;
                    default:
                        return GuiMessage.GuiMessageResponseButton.None;
                }
            }
        }

        Window GetOwner()
        {
            if (mParentWindow != null)
                return mParentWindow;

            // Without a classic desktop lifetime there is no window list to search, and null is
            // returned as the owner.
            IClassicDesktopStyleApplicationLifetime desktop = Application.Current?.ApplicationLifetime
                as IClassicDesktopStyleApplicationLifetime;

            if (desktop == null)
                return null;

            // The first active window wins; if none is active, the main window is used, which may
            // itself be null.
            foreach (Window window in desktop.Windows)
            {
                if (window.IsActive)
                    return window;
            }

            return desktop.MainWindow;
        }

        readonly Window mParentWindow;
    }
}
