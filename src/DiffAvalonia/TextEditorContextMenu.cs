/*
 * Builds the copy, go-to-line, find and select-all menu items with localized labels and Ctrl
 * shortcuts. The items come back with no click handlers, so the caller wires what each one does.
 */
using Avalonia.Controls;
using Avalonia.Input;

using AppUiFramework.Menu;
using MergetoolGui;

namespace DiffAvalonia
{
    /// <summary>
    /// The text items that every editor's context menu shares, with their usual shortcuts.
    /// </summary>
    internal static class TextEditorContextMenu
    {
        internal static MenuItem BuildCopyMenuItem()
        {
            return BuildMenuItem(MergetoolLocalization.Name.Copy, Key.C);
        }

        internal static MenuItem BuildGoToLineMenuItem()
        {
            return BuildMenuItem(MergetoolLocalization.Name.GoToLine, Key.G);
        }

        internal static MenuItem BuildFindMenuItem()
        {
            return BuildMenuItem(MergetoolLocalization.Name.Find, Key.F);
        }

        internal static MenuItem BuildSelectAllMenuItem()
        {
            return BuildMenuItem(MergetoolLocalization.Name.SelectAll, Key.A);
        }

        static MenuItem BuildMenuItem(MergetoolLocalization.Name text, Key key)
        {
            MenuItem result = MenuBuilder.BuildMenuItem(MergetoolLocalization.GetString(text));
            // Avalonia only shows this gesture beside the label; setting it does not bind the key.
            result.InputGesture = new KeyGesture(key, KeyModifiers.Control);
            return result;
        }
    }
}
