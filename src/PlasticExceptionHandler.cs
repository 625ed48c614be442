/*
 * Passes exceptions to ExceptionsHandler tagged "Plastic", either to handle or only to log them,
 * and swallows anything the handler throws so reporting an error never raises a new one.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticAvalonia
{
    internal static class PlasticExceptionHandler
    {
        internal static void HandleException(Exception ex)
        {
            try
            {
                ExceptionsHandler.HandleException("Plastic", ex);
            }
            catch { }
        }

        internal static void LogException(Exception ex)
        {
            try
            {
                ExceptionsHandler.LogException("Plastic", ex);
            }
            catch { }
        }
    }
}
