// Stands in for the UI framework's shared cursors.
using Avalonia.Input;

namespace AppUiFramework
{
    public static class Cursors
    {
        public static Cursor Hand { get { return new Cursor(StandardCursorType.Hand); } }
    }
}
