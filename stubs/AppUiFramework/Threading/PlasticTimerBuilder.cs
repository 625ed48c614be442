// Stand-in for the UI framework's timer maker: the thread waiter's timers, ticking on the UI thread.
using Codice.Client.Common.Threading;

namespace AppUiFramework.Threading
{
    public class PlasticTimerBuilder : IPlasticTimerBuilder
    {
        public static PlasticTimerBuilder Get()
        {
            return mInstance;
        }

        public IPlasticTimer GetTimer(int timerIntervalMilliseconds, ThreadWaiter.TimerTick timerTickDelegate)
        {
            return ThreadWaiter.GetTimer(timerIntervalMilliseconds, timerTickDelegate);
        }

        static readonly PlasticTimerBuilder mInstance = new PlasticTimerBuilder();
    }
}
