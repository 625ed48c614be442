// Stands in for the UI framework's handler of an error raised by a user action: logged and shown.
using System;

using Codice.Client.Common.Threading;

namespace AppUiFramework.Exceptions
{
    public static class GUIExceptionHandler
    {
        public static void HandleException(Exception ex)
        {
            ExceptionsHandler.HandleException("GUI", ex);
        }
    }
}
