/*
 * Maps a key event to one of seven navigation actions for the diagram, using the key alone.
 * Modifiers are never consulted, so Shift+Up still yields MoveUp. Every other key yields None.
 */
using Avalonia.Input;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    /// <summary>
    /// Keys that move the selection around the diagram.
    /// </summary>
    internal static class KeyboardActions
    {
        internal enum NavigationAction
        {
            None,
            MoveUp,
            MoveDown,
            MoveRight,
            MoveLeft,
            Escape,
            Home,
            End
        }

        internal static NavigationAction GetNavigationAction(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up: return NavigationAction.MoveUp;
                case Key.Down: return NavigationAction.MoveDown;
                case Key.Right: return NavigationAction.MoveRight;
                case Key.Left: return NavigationAction.MoveLeft;
                case Key.Escape: return NavigationAction.Escape;
                case Key.Home: return NavigationAction.Home;
                case Key.End: return NavigationAction.End;
            }

            return NavigationAction.None;
        }
    }
}
