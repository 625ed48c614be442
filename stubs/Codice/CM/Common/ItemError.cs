// Stands in for the client library's error of one item of an operation, and how serious it is.
using System;

namespace Codice.CM.Common
{
    public enum ReportSeverity
    {
        Error,
        Warning,
        Info
    }

    public class ItemError
    {
        public string Path { get; }
        public Exception Error { get; }

        public ItemError(string path, Exception error)
        {
            Path = path;
            Error = error;
        }
    }
}
