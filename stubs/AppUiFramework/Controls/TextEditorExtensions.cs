// Stands in for the UI framework's focusing of a text editor's typing area once layout is done.
using System.Threading.Tasks;

using Avalonia.Threading;

using AvaloniaEdit;

namespace AppUiFramework.Controls
{
    public static class TextEditorExtensions
    {
        public static Task FocusTextAreaAsync(this TextEditor editor)
        {
            return Dispatcher.UIThread.InvokeAsync(() => editor.TextArea.Focus()).GetTask();
        }
    }
}
