// Stands in for the UI framework's dispatcher helper: work posted or invoked on Avalonia's UI thread.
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

        public static Task InvokeAsync(Action action)
        {
            return Dispatcher.UIThread.InvokeAsync(action).GetTask();
        }

        /// <summary>
        /// The task ends when the task the function starts ends, not when it is started.
        /// </summary>
        public static Task InvokeAsync(Func<Task> func)
        {
            return Dispatcher.UIThread.InvokeAsync(func);
        }

        public static Task<T> InvokeAsync<T>(Func<T> func)
        {
            return Dispatcher.UIThread.InvokeAsync(func).GetTask();
        }
    }
}
