using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;

using Codice.CM.Common;

namespace PlasticAvalonia.Tests.Ui
{
    /// <summary>
    /// Opens dialogs over a real window, clicks their buttons as a user would and lets the UI
    /// thread run until the dialog's work is done; the repositories live in a fresh HOME.
    /// </summary>
    internal class DialogDriver : IDisposable
    {
        internal Window Owner { get { return mOwner; } }

        internal DialogDriver()
        {
            mOldHome = Environment.GetEnvironmentVariable("HOME");
            mHome = Path.Combine(Path.GetTempPath(), "ui-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mHome);
            Environment.SetEnvironmentVariable("HOME", mHome);

            mOwner = new Window();
            mOwner.Show();
        }

        internal RepositorySpec CreateRepository(string name)
        {
            StandInServer.Store.CreateServer(SERVER);
            return StandInServer.Store.CreateRepository(SERVER, name).GetRepSpec();
        }

        internal T GetDialog<T>() where T : Window
        {
            WaitFor(() => mOwner.OwnedWindows.OfType<T>().Any());
            return mOwner.OwnedWindows.OfType<T>().Single();
        }

        /// <summary>
        /// Like a user, a click on a disabled button does nothing.
        /// </summary>
        internal static void Click(Button button)
        {
            if (button.IsEffectivelyEnabled)
                button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            RunPendingWork();
        }

        /// <summary>
        /// Runs the UI thread's queue for a while, so that background checks come back.
        /// </summary>
        internal static void RunPendingWork()
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < SETTLE_MS)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(5);
            }
        }

        internal static T WaitResult<T>(Task<T> task)
        {
            WaitFor(() => task.IsCompleted);
            return task.Result;
        }

        internal static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > TIMEOUT_MS)
                    throw new TimeoutException("The UI did not get there in time");

                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            foreach (Window window in mOwner.OwnedWindows.ToList())
                window.Close();

            mOwner.Close();
            Environment.SetEnvironmentVariable("HOME", mOldHome);

            try
            {
                Directory.Delete(mHome, true);
            }
            catch (IOException)
            {
            }
        }

        readonly Window mOwner;
        readonly string mHome;
        readonly string mOldHome;

        const string SERVER = "local";
        const int SETTLE_MS = 200;
        const int TIMEOUT_MS = 10000;
    }
}
