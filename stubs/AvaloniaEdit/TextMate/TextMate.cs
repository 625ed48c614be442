// Stands in for AvaloniaEdit.TextMate (served only for Avalonia 12): where highlighting errors are reported.
using System;

namespace AvaloniaEdit.TextMate
{
    public static class TextMate
    {
        public static void RegisterExceptionHandler(Action<Exception> handler)
        {
            mHandler = handler;
        }

        /// <summary>
        /// Hands an error raised while highlighting to the registered handler; none registered
        /// means it is dropped, and the text stays unhighlighted.
        /// </summary>
        public static void HandleException(Exception ex)
        {
            Action<Exception> handler = mHandler;
            if (handler != null)
                handler(ex);
        }

        static Action<Exception> mHandler;
    }
}
