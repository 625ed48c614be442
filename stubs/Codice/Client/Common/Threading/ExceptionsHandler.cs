// Stand-in for the client library's exception handler: logs the error through Codice.LogWrapper
// and shows it through GuiMessage.
using System;

using Codice.LogWrapper;

namespace Codice.Client.Common.Threading
{
    public static class ExceptionsHandler
    {
        public static void HandleException(Exception ex)
        {
            HandleException("Client", ex);
        }

        public static void HandleException(string origin, Exception ex)
        {
            LogException(origin, ex);
            DisplayException(ex);
        }

        // Usage tracking is offline: the organization only tags the log line. A terminating
        // exception is logged alone, the process is going down.
        public static void TrackAndHandleUnhandledException(
            Exception ex, bool isTerminating, Func<string> getCloudOrganization)
        {
            LogException("Unhandled [" + getCloudOrganization() + "]", ex);

            if (!isTerminating)
                DisplayException(ex);
        }

        public static void LogException(Exception ex)
        {
            LogException(ex.Source, ex);
        }

        public static void LogException(string origin, Exception ex)
        {
            mLog.ErrorFormat("{0}: {1}", origin, ex.Message);
            mLog.Debug(ex.StackTrace);
        }

        // the server's answer to a code review request it is too old to serve
        public static bool IsUpgradeServerForNewCodeReviewError(Exception ex)
        {
            return ex is NotSupportedException && ex.Message.Contains("code review");
        }

        public static void DisplayException(Exception ex)
        {
            GuiMessage.ShowError(ex.Message);
        }

        static readonly ILog mLog = LogManager.GetLogger("ExceptionsHandler");
    }
}
