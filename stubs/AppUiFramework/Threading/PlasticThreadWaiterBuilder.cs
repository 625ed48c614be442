// Stand-in for the UI framework's thread waiters: an operation runs on the thread pool and the
// after-operation back on the UI thread through Avalonia's dispatcher, with the error kept.
using System;
using System.Threading;
using System.Threading.Tasks;

using Avalonia.Threading;

using Codice.Client.Common.Threading;

namespace AppUiFramework.Threading
{
    public class PlasticThreadWaiterBuilder : IThreadWaiterBuilder
    {
        public IThreadWaiter GetWaiter(int delay)
        {
            return new DispatcherWaiter(delay);
        }

        public IThreadWaiter GetModalWaiter(int delay)
        {
            return new DispatcherWaiter(delay);
        }

        public IPlasticTimer GetTimer(int timerIntervalMilliseconds, ThreadWaiter.TimerTick timerTickDelegate)
        {
            return new DispatcherPlasticTimer(timerIntervalMilliseconds, timerTickDelegate);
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

                    Dispatcher.UIThread.Post(() =>
                    {
                        if (!mbIsCancelled)
                            afterOperationDelegate();
                    });
                });
            }

            public void Cancel()
            {
                mbIsCancelled = true;
            }

            volatile bool mbIsCancelled;
            readonly int mDelay;
        }

        class DispatcherPlasticTimer : IPlasticTimer
        {
            internal DispatcherPlasticTimer(int interval, ThreadWaiter.TimerTick tick)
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
