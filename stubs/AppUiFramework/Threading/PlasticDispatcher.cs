// Stands in for the UI framework's way back to the UI thread: Avalonia's dispatcher.
using System;
using System.Threading.Tasks;

using Avalonia.Threading;

namespace AppUiFramework.Threading
{
    public static class PlasticDispatcher
    {
        public static void Post(Action action)
        {
            Dispatcher.UIThread.Post(action);
        }

        public static void Post(Action action, DispatcherPriority priority)
        {
            Dispatcher.UIThread.Post(action, priority);
        }

        public static Task InvokeAsync(Action action)
        {
            return Dispatcher.UIThread.InvokeAsync(action).GetTask();
        }

        public static Task InvokeAsync(Action action, DispatcherPriority priority)
        {
            return Dispatcher.UIThread.InvokeAsync(action, priority).GetTask();
        }

        /// <summary>
        /// The task ends when the task the function starts ends, not when it is started.
        /// </summary>
        public static Task InvokeAsync(Func<Task> func)
        {
            return Dispatcher.UIThread.InvokeAsync(func);
        }

        public static Task<T> InvokeAsync<T>(Func<T> function)
        {
            return Dispatcher.UIThread.InvokeAsync(function).GetTask();
        }
    }
}
