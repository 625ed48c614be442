// Stands in for the UI framework's reading of what is dragged: folders, and the keys held.
using System.Linq;

using Avalonia.Input;
using Avalonia.Platform.Storage;

namespace AppUiFramework
{
    public static class DragEventArgsExtensions
    {
        public static bool IsSingleFolderSelection(this DragEventArgs e)
        {
            IStorageItem[] items = e.Data.GetFiles()?.ToArray();

            return items != null && items.Length == 1 && items[0] is IStorageFolder;
        }

        public static IStorageFolder GetFirstFolder(this DragEventArgs e)
        {
            return e.Data.GetFiles()?.OfType<IStorageFolder>().FirstOrDefault();
        }
    }

    public static class KeyboardEvents
    {
        public static bool IsShiftPressed(DragEventArgs e)
        {
            return e.KeyModifiers.HasFlag(KeyModifiers.Shift);
        }

        public static bool IsShiftPressed(KeyEventArgs e)
        {
            return e.KeyModifiers.HasFlag(KeyModifiers.Shift);
        }

        public static bool IsAltPressed(KeyEventArgs e)
        {
            return e.KeyModifiers.HasFlag(KeyModifiers.Alt);
        }

        public static bool IsSpacebarPressed(KeyEventArgs e)
        {
            return e.Key == Key.Space;
        }

        public static bool IsEnterPressed(KeyEventArgs e)
        {
            return e.Key == Key.Enter;
        }

        public static bool IsEscapePressed(KeyEventArgs e)
        {
            return e.Key == Key.Escape;
        }
    }
}
