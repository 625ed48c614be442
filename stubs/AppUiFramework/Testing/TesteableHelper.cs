// Stands in for the UI framework's test driver: it acts on controls as a user would, on the UI
// thread, from the test's thread or from the UI thread itself.
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace AppUiFramework.Testing
{
    public class TesteableHelper
    {
        public void ChangeEntry(TextBox entry, string text)
        {
            RunOnUi(() => entry.Text = text);
        }

        public void ClickButton(Button button)
        {
            RunOnUi(() =>
            {
                if (button.IsEffectivelyEnabled)
                    button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            });
        }

        public string GetTextFieldValue(TextBox textBox)
        {
            string result = null;
            RunOnUi(() => result = textBox.Text);
            return result;
        }

        public bool IsEnabled(Control control)
        {
            bool result = false;
            RunOnUi(() => result = control.IsEffectivelyEnabled);
            return result;
        }

        public bool IsVisible(Control control)
        {
            bool result = false;
            RunOnUi(() => result = control.IsEffectivelyVisible);
            return result;
        }

        static void RunOnUi(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                action();
                return;
            }

            Dispatcher.UIThread.Invoke(action);
        }
    }
}
