// Stands in for the UI framework's startup timer: named spans that measure and log the steps.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace AppUiFramework.Theme
{
    public static class TraceTimer
    {
        public static Span GetTimer(string name)
        {
            return new Span(name);
        }

        public static Span Create(string name)
        {
            return GetTimer(name);
        }

        public class Span : IDisposable
        {
            // For callers that time nothing: its steps still run.
            public static Span Empty { get { return new Span(string.Empty); } }

            public DateTime IniTime { get { return mIniTime; } }

            internal Span(string name)
            {
                mName = name;
                mIniTime = DateTime.Now;
                mWatch = Stopwatch.StartNew();
            }

            public Span Create(string name)
            {
                Span result = new Span(name);
                mChildren.Add(result);
                return result;
            }

            public void Add(string name, Action action)
            {
                Span span = Create(name);
                try
                {
                    action();
                }
                finally
                {
                    span.Dispose();
                }
            }

            public T Add<T>(string name, Func<T> func)
            {
                using (Create(name))
                    return func();
            }

            public void AddMeasured(string name, DateTime iniTime)
            {
                Span span = Create(name);
                span.mElapsed = DateTime.Now - iniTime;
                span.mStopped = true;
            }

            public void Dispose()
            {
                if (mStopped)
                    return;

                mElapsed = mWatch.Elapsed;
                mStopped = true;
            }

            public override string ToString()
            {
                StringBuilder result = new StringBuilder();
                Write(result, 0);
                return result.ToString();
            }

            void Write(StringBuilder result, int indent)
            {
                TimeSpan elapsed = mStopped ? mElapsed : mWatch.Elapsed;
                result.AppendLine(string.Format("{0}{1}: {2} ms",
                    new string(' ', indent * 2), mName, (long)elapsed.TotalMilliseconds));

                foreach (Span child in mChildren)
                    child.Write(result, indent + 1);
            }

            readonly string mName;
            readonly DateTime mIniTime;
            readonly Stopwatch mWatch;
            readonly List<Span> mChildren = new List<Span>();
            TimeSpan mElapsed;
            bool mStopped;
        }
    }
}
