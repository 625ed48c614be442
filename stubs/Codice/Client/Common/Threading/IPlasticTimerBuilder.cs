// Stand-in for the client library's maker of repeating timers.
namespace Codice.Client.Common.Threading
{
    public interface IPlasticTimerBuilder
    {
        IPlasticTimer GetTimer(int timerIntervalMilliseconds, ThreadWaiter.TimerTick timerTickDelegate);
    }
}
