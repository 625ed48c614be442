// Stands in for the client's thread waiter builder: waits on the thread pool, results back on Avalonia's UI thread.
namespace Codice.Client.Common.Threading
{
    public class PlasticThreadWaiterBuilder : IThreadWaiterBuilder
    {
        public IThreadWaiter GetWaiter(int delay)
        {
            return mBuilder.GetWaiter(delay);
        }

        public IThreadWaiter GetModalWaiter(int delay)
        {
            return mBuilder.GetModalWaiter(delay);
        }

        public IPlasticTimer GetTimer(int timerIntervalMilliseconds, ThreadWaiter.TimerTick timerTickDelegate)
        {
            return mBuilder.GetTimer(timerIntervalMilliseconds, timerTickDelegate);
        }

        readonly IThreadWaiterBuilder mBuilder = ThreadWaiter.CreateDispatcherBuilder();
    }
}
