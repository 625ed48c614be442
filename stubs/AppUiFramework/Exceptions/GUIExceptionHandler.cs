// Stands in for the UI framework's handler of the exceptions a UI event handler catches: they are shown and logged.
using System;

using Codice.Client.Common.Threading;

namespace AppUiFramework.Exceptions
{
    public static class GUIExceptionHandler
    {
        public static void HandleException(Exception ex)
        {
            ExceptionsHandler.HandleException(ex);
        }
    }
}
