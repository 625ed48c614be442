// Stand-in for the client library's delayed action: runs an action on the UI thread once the
// calls to Run stop for a while (the first wait can be shorter than the later ones).
using System;

using Avalonia.Threading;

namespace Codice.Client.Common.Threading
{
    public class DelayedActionRunner
    {
        public DelayedActionRunner(int delayMilliseconds, ThreadWaiter.TimerTick action)
            : this(delayMilliseconds, delayMilliseconds, action)
        {
        }

        public DelayedActionRunner(
            int firstDelayMilliseconds, int delayMilliseconds, ThreadWaiter.TimerTick action)
        {
            mFirstDelay = TimeSpan.FromMilliseconds(firstDelayMilliseconds);
            mDelay = TimeSpan.FromMilliseconds(delayMilliseconds);
            mAction = new Action(action);
        }

        public void Run()
        {
            Dispatcher.UIThread.VerifyAccess();

            if (mTimer == null)
            {
                mTimer = new DispatcherTimer { Interval = mFirstDelay };
                mTimer.Tick += Timer_Tick;
            }
            else
            {
                mTimer.Stop();
                mTimer.Interval = mDelay;
            }

            mTimer.Start();
        }

        public void Stop()
        {
            if (mTimer != null)
                mTimer.Stop();
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            mTimer.Stop();
            mTimer.Interval = mFirstDelay;
            mAction();
        }

        DispatcherTimer mTimer;

        readonly TimeSpan mFirstDelay;
        readonly TimeSpan mDelay;
        readonly Action mAction;
    }
}
