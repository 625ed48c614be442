// Stands in for the UI framework's thread waiters: the operation runs on the thread pool (after
// the delay), then the after-operation runs on the UI thread with any error kept.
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
            return new PlasticThreadWaiter(delay);
        }

        public IThreadWaiter GetModalWaiter(int delay)
        {
            return new PlasticThreadWaiter(delay);
        }

        public IPlasticTimer GetTimer(int timerIntervalMilliseconds, ThreadWaiter.TimerTick timerTickDelegate)
        {
            return new PlasticTimer(timerIntervalMilliseconds, timerTickDelegate);
        }

        class PlasticThreadWaiter : IThreadWaiter
        {
            public Exception Exception { get { return mException; } }

            internal PlasticThreadWaiter(int delay)
            {
                mDelay = delay;
            }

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
                        mException = ex;
                    }

                    Dispatcher.UIThread.Post(() => afterOperationDelegate());
                });
            }

            volatile Exception mException;
            readonly int mDelay;
        }

        class PlasticTimer : IPlasticTimer
        {
            internal PlasticTimer(int interval, ThreadWaiter.TimerTick tick)
            {
                mTimer = new PlasticDispatcherTimer(interval);
                mTimer.Tick += (sender, e) => tick();
            }

            public void Start()
            {
                mTimer.Start();
            }

            public void Stop()
            {
                mTimer.Stop();
            }

            readonly PlasticDispatcherTimer mTimer;
        }
    }
}
