// Stands in for the UI framework's UI-thread timer.
using System;

using Avalonia.Threading;

namespace AppUiFramework.Threading
{
    public class PlasticDispatcherTimer
    {
        public event EventHandler Tick
        {
            add { mTimer.Tick += value; }
            remove { mTimer.Tick -= value; }
        }

        public PlasticDispatcherTimer(int intervalMilliseconds)
        {
            mTimer = new DispatcherTimer();
            mTimer.Interval = TimeSpan.FromMilliseconds(intervalMilliseconds);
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
