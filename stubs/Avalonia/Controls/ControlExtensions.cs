// Stands in for the UI framework's focus helpers on Avalonia controls: focus goes to the
// control once it is shown.
using System.Threading.Tasks;

using Avalonia.Threading;

namespace Avalonia.Controls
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
