// Stands in for the UI framework's message box: a title, a selectable message and a row of
// caption buttons; it remembers which button closed it.
using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

namespace AppUiFramework.Controls
{
    public class MessageBox : PlasticDialog, System.IDisposable
    {
        public string Text { get { return mText; } }

        public new Panel ButtonsPanel { get { return base.ButtonsPanel; } }

        /// <summary>
        /// Index in the captions given of the button that closed the box, or -1.
        /// </summary>
        public int ClickedButtonIndex { get { return mClickedButtonIndex; } }

        /// <summary>
        /// Null captions are skipped. The first button is the default one (Enter) and the last one
        /// answers Escape.
        /// </summary>
        public MessageBox(string title, string text, params string[] buttonCaptions)
        {
            mText = text;
            mCaptions = buttonCaptions;

            Title = title ?? string.Empty;
            Width = DIALOG_WIDTH;

            SetTitle(title);
            AddComponents(TextBoxes.CreateSelectableMultilineLabel(text));

            Button lastButton = null;

            foreach (string caption in buttonCaptions)
            {
                if (caption == null)
                    continue;

                Button button = lastButton == null ?
                    Buttons.CreatePrimaryButton(string.Empty) :
                    Buttons.CreateButton(string.Empty);
                button.Content = TextBlocks.CreateTextBlock(caption);
                button.IsDefault = lastButton == null;
                button.Tag = caption;
                mEventExceptionsCatcher.SetClickEvent(button, Button_Click);
                AddButtons(button);
                lastButton = button;
            }

            if (lastButton != null)
                lastButton.IsCancel = true;
        }

        /// <summary>
        /// Shows a resizable box whose text can be selected and copied; with no owner it is a
        /// window of its own. Ok-only sets show one button, the others two.
        /// </summary>
        public static System.Threading.Tasks.Task<DialogResult> ShowSelectableMessage(
            Window owner,
            string title,
            string header,
            string message,
            MessageBoxButtons buttons,
            MessageBoxIcon icon,
            DialogResult defaultResult,
            double width,
            double height,
            bool canResize,
            Avalonia.Media.FontFamily fontFamily)
        {
            MessageBox box = buttons == MessageBoxButtons.Ok ?
                new MessageBox(header, message, PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.OkButton)) :
                new MessageBox(header, message,
                    PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.OkButton),
                    PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.CancelButton));

            box.Title = title ?? string.Empty;
            box.CanResize = canResize;
            if (!double.IsNaN(width))
                box.Width = width;
            if (!double.IsNaN(height))
                box.Height = height;
            if (fontFamily != null)
                box.FontFamily = fontFamily;

            if (owner != null)
                return box.ShowDialog<DialogResult>(owner);

            System.Threading.Tasks.TaskCompletionSource<DialogResult> result =
                new System.Threading.Tasks.TaskCompletionSource<DialogResult>();
            box.Closed += (sender, e) => result.TrySetResult(box.DialogResult);
            box.Show();
            return result.Task;
        }

        /// <summary>
        /// Modal box with a message and its detail: the first button (OK when no caption is
        /// given) answers Ok, the second one Cancel; closing it otherwise gives the default.
        /// </summary>
        public static DialogResult ShowCustomMessage(
            Window owner,
            string title,
            string message,
            string detail,
            string firstButtonCaption,
            string secondButtonCaption,
            MessageBoxIcon icon,
            DialogResult defaultResult)
        {
            string text = string.IsNullOrEmpty(detail) ? message : message + "\n\n" + detail;

            using (MessageBox box = new MessageBox(
                title,
                text,
                firstButtonCaption ?? PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.OkButton),
                secondButtonCaption))
            {
                box.ShowDialogSync<DialogResult>(owner);

                if (box.ClickedButtonIndex < 0)
                    return defaultResult;

                return box.ClickedButtonIndex == 0 ? DialogResult.Ok : DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Modal box with up to three buttons and a "don't show again" check box holding the
        /// given content. The first button is the default one and answers the default result, the
        /// second Ok, the third Abort; closing it otherwise answers None. The check box's state
        /// comes back with the answer.
        /// </summary>
        public static async System.Threading.Tasks.Task<(DialogResult, bool)>
            ShowCustomMessageWithDontShowAgainCheckBoxAsync(
                Window owner,
                string title,
                string message,
                string firstButtonCaption,
                string secondButtonCaption,
                string thirdButtonCaption,
                MessageBoxIcon icon,
                DialogResult defaultResult,
                Control dontShowAgainContent)
        {
            using (MessageBox box = new MessageBox(
                title, message, firstButtonCaption, secondButtonCaption, thirdButtonCaption))
            {
                CheckBox dontShowAgain = new CheckBox { Content = dontShowAgainContent };
                box.AddComponents(dontShowAgain);

                await box.ShowDialog<DialogResult>(owner);

                DialogResult[] answers = { defaultResult, DialogResult.Ok, DialogResult.Abort };
                DialogResult result = box.ClickedButtonIndex < 0 ?
                    DialogResult.None : answers[box.ClickedButtonIndex];

                return (result, dontShowAgain.IsChecked == true);
            }
        }

        void System.IDisposable.Dispose()
        {
            foreach (Control control in ButtonsPanel.Children)
                mEventExceptionsCatcher.UnsetClickEvent((Button)control, Button_Click);
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            mClickedButtonIndex = System.Array.IndexOf(mCaptions, ((Button)sender).Tag);
            Close(mClickedButtonIndex == 0 ? DialogResult.Ok : DialogResult.Cancel);
        }

        readonly string mText;
        readonly string[] mCaptions;
        int mClickedButtonIndex = -1;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int DIALOG_WIDTH = 500;
    }
}
