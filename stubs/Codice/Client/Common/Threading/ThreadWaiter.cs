// Stand-in for the client library's thread waiter: hands background operations, and timers, to
// the builder the program initializes.
using System;

namespace Codice.Client.Common.Threading
{
    public interface IThreadWaiter
    {
        Exception Exception { get; }

        void Execute(
            PlasticThread.Operation threadOperationDelegate,
            PlasticThread.Operation afterOperationDelegate);

        // The after-operation part of a cancelled waiter does not run.
        void Cancel();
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

        // until the program initializes its own builder
        static IThreadWaiterBuilder mBuilder =
            new AppUiFramework.Threading.PlasticThreadWaiterBuilder();
    }
}
