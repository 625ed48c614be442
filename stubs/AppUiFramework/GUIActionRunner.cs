// Stand-in for the UI framework's runner of an action on the UI thread: a caller on another
// thread waits until the action has run there.
using System;

using Avalonia.Threading;

namespace AppUiFramework
{
    public static class GUIActionRunner
    {
        public static void RunGuiAction(Action action)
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
