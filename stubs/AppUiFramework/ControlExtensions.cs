// Stands in for the UI framework's focus helpers: focus goes to the control once it is shown.
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Threading;

namespace AppUiFramework
{
    public static class ControlExtensions
    {
        public static Task FocusAsync(this Control control)
        {
            return Dispatcher.UIThread.InvokeAsync(
                () => { control.Focus(); }, DispatcherPriority.Loaded).GetTask();
        }

        public static Task SelectAllAndFocusAsync(this TextBox textBox)
        {
            return Dispatcher.UIThread.InvokeAsync(() =>
            {
                textBox.SelectAll();
                textBox.Focus();
            }, DispatcherPriority.Loaded).GetTask();
        }
    }
}
