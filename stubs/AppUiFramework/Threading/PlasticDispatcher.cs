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

        public static Task<T> InvokeAsync<T>(Func<T> func)
        {
            return Dispatcher.UIThread.InvokeAsync(func).GetTask();
        }
    }
}
