// Stand-in for the client library's error raised for a failed client or server operation.
using System;

namespace Codice.Client.Common
{
    public class CmClientException : Exception
    {
        public string Key { get; private set; }
        public string KeyMessage { get { return Key; } }

        public CmClientException(string key, params object[] args)
            : base(args == null || args.Length == 0 ? key : string.Format(key, args))
        {
            Key = key;
        }
    }
}
