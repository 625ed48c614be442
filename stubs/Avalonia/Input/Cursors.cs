// Stands in for the UI framework's shared cursors, named from Avalonia.Input.

namespace Avalonia.Input
{
    public static class Cursors
    {
        public static Cursor Hand { get { return new Cursor(StandardCursorType.Hand); } }
    }
}
