// Stand-in for the client library's thread waiter: runs an operation on the thread pool, then
// the after-operation back on the UI thread (Avalonia's dispatcher), with the error kept.
using System;
using System.Threading;
using System.Threading.Tasks;

using Avalonia.Threading;

namespace Codice.Client.Common.Threading
{
    public interface IThreadWaiter
    {
        Exception Exception { get; }

        void Execute(
            PlasticThread.Operation threadOperationDelegate,
            PlasticThread.Operation afterOperationDelegate);
    }

    public interface IPlasticTimer
    {
        void Start();
        void Stop();
    }

    public interface IThreadWaiterBuilder
    {
        IThreadWaiter GetWaiter(int delay);
        IThreadWaiter GetModalWaiter(int delay);
        IPlasticTimer GetTimer(int timerIntervalMilliseconds, ThreadWaiter.TimerTick timerTickDelegate);
    }

    public static class ThreadWaiter
    {
        public delegate void TimerTick();

        public static void Initialize(IThreadWaiterBuilder builder)
        {
            mBuilder = builder;
        }

        public static IThreadWaiter GetWaiter()
        {
            return GetWaiter(0);
        }

        public static IThreadWaiter GetWaiter(int delay)
        {
            return mBuilder.GetWaiter(delay);
        }

        public static IThreadWaiter GetModalWaiter()
        {
            return GetModalWaiter(0);
        }

        public static IThreadWaiter GetModalWaiter(int delay)
        {
            return mBuilder.GetModalWaiter(delay);
        }

        public static IPlasticTimer GetTimer(int timerIntervalMilliseconds, TimerTick timerTickDelegate)
        {
            return mBuilder.GetTimer(timerIntervalMilliseconds, timerTickDelegate);
        }

        internal static IThreadWaiterBuilder CreateDispatcherBuilder()
        {
            return new DispatcherWaiterBuilder();
        }

        static IThreadWaiterBuilder mBuilder = new DispatcherWaiterBuilder();

        class DispatcherWaiterBuilder : IThreadWaiterBuilder
        {
            public IThreadWaiter GetWaiter(int delay)
            {
                return new DispatcherWaiter(delay);
            }

            public IThreadWaiter GetModalWaiter(int delay)
            {
                return new DispatcherWaiter(delay);
            }

            public IPlasticTimer GetTimer(int timerIntervalMilliseconds, TimerTick timerTickDelegate)
            {
                return new DispatcherPlasticTimer(timerIntervalMilliseconds, timerTickDelegate);
            }
        }

        class DispatcherWaiter : IThreadWaiter
        {
            internal DispatcherWaiter(int delay)
            {
                mDelay = delay;
            }

            public Exception Exception { get; private set; }

            public void Execute(
                PlasticThread.Operation threadOperationDelegate,
                PlasticThread.Operation afterOperationDelegate)
            {
                Task.Run(() =>
                {
                    if (mDelay > 0)
                        Thread.Sleep(mDelay);

                    try
                    {
                        threadOperationDelegate();
                    }
                    catch (Exception ex)
                    {
                        Exception = ex;
                    }

                    Dispatcher.UIThread.Post(() => afterOperationDelegate());
                });
            }

            readonly int mDelay;
        }

        class DispatcherPlasticTimer : IPlasticTimer
        {
            internal DispatcherPlasticTimer(int interval, TimerTick tick)
            {
                mTimer = new DispatcherTimer(
                    TimeSpan.FromMilliseconds(interval),
                    DispatcherPriority.Background,
                    (sender, e) => tick());
                mTimer.Stop();
            }

            public void Start()
            {
                mTimer.Start();
            }

            public void Stop()
            {
                mTimer.Stop();
            }

            readonly DispatcherTimer mTimer;
        }
    }
}
