// Stands in for the UI framework's focus helpers: focus goes to the control once it is shown.
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Threading;

// The framework puts these beside the controls, so callers reach them through Avalonia.Controls.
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
