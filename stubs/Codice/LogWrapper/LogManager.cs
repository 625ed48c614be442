// Stand-in for the client's logging wrapper: hands every call on to log4net.
namespace Codice.LogWrapper
{
    public interface ILog
    {
        bool IsDebugEnabled();
        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void InfoFormat(string format, params object[] args);
        void Warn(object message);
        void WarnFormat(string format, params object[] args);
        void Error(object message);
        void Error(object message, System.Exception exception);
        void ErrorFormat(string format, params object[] args);
    }

    public static class LogManager
    {
        public static ILog GetLogger(string name)
        {
            return new Log4NetLog(log4net.LogManager.GetLogger(
                System.Reflection.Assembly.GetCallingAssembly(), name));
        }

        class Log4NetLog : ILog
        {
            internal Log4NetLog(log4net.ILog log)
            {
                mLog = log;
            }

            public bool IsDebugEnabled() { return mLog.IsDebugEnabled; }
            public void Debug(object message) { mLog.Debug(message); }
            public void DebugFormat(string format, params object[] args) { mLog.DebugFormat(format, args); }
            public void Info(object message) { mLog.Info(message); }
            public void InfoFormat(string format, params object[] args) { mLog.InfoFormat(format, args); }
            public void Warn(object message) { mLog.Warn(message); }
            public void WarnFormat(string format, params object[] args) { mLog.WarnFormat(format, args); }
            public void Error(object message) { mLog.Error(message); }
            public void Error(object message, System.Exception exception) { mLog.Error(message, exception); }
            public void ErrorFormat(string format, params object[] args) { mLog.ErrorFormat(format, args); }

            readonly log4net.ILog mLog;
        }
    }
}
