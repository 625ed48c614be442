/*
 * Gives each test class its own temporary folder for inputs and results, and records every Window
 * opened while the driver lives. Start calls Initialize and OnFrameworkInitializationCompleted
 * directly and leaves the app running, so a test can click its buttons and later end it with
 * Shutdown. Run instead goes through the lifetime's own Start and main loop and returns the exit
 * code. Dispose removes the class handler, closes the recorded windows and deletes the folder with
 * its files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace PlasticAvalonia.Tests.Tools
{
    /// <summary>
    /// Starts a tool app as the program does (its lifetime's arguments, then the framework's
    /// initialization), keeps the windows it opens, and reads the exit code on shutdown.
    /// </summary>
    internal class ToolAppDriver : IDisposable
    {
        internal List<Window> Opened { get { return mOpened; } }

        internal ToolAppDriver()
        {
            // A GUID-named folder per driver keeps tests from reading each other's inputs or
            // results.
            mDir = Path.Combine(Path.GetTempPath(), "tool-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mDir);
            // The handler is registered for the Window class, so message boxes and windows opened
            // by any code during the test land in Opened too.
            mSubscription = Window.WindowOpenedEvent.AddClassHandler(
                typeof(Window), (sender, e) => mOpened.Add((Window)sender));
        }

        internal string Path_(string name)
        {
            return Path.Combine(mDir, name);
        }

        internal string Write(string name, string content)
        {
            string path = Path_(name);
            File.WriteAllText(path, content);
            return path;
        }

        internal string Write(string name, byte[] content)
        {
            string path = Path_(name);
            File.WriteAllBytes(path, content);
            return path;
        }

        internal ClassicDesktopStyleApplicationLifetime Start(Application app, params string[] args)
        {
            ClassicDesktopStyleApplicationLifetime lifetime = new ClassicDesktopStyleApplicationLifetime();
            lifetime.Args = args;

            app.ApplicationLifetime = lifetime;
            app.Initialize();
            app.OnFrameworkInitializationCompleted();
            // Draining the queue runs work posted during initialization, so windows opened that
            // way are already in Opened when Start returns.
            Dispatcher.UIThread.RunJobs();
            return lifetime;
        }

        /// <summary>
        /// Runs a tool app as the program does: its initialization before the main loop, then the
        /// main loop until the app ends it. Message boxes are closed as they open; a run still going
        /// after 20 s is stopped and gives -1.
        /// </summary>
        internal int Run(Application app, params string[] args)
        {
            ClassicDesktopStyleApplicationLifetime lifetime = new ClassicDesktopStyleApplicationLifetime();
            lifetime.Args = args;
            app.ApplicationLifetime = lifetime;
            // Initialization runs from Startup so that it happens inside lifetime.Start, before
            // its main loop.
            lifetime.Startup += (sender, e) =>
            {
                app.Initialize();
                app.OnFrameworkInitializationCompleted();
            };

            bool timedOut = false;
            // The close is posted rather than done inside the handler, so the box finishes opening
            // before it is closed.
            using (Window.WindowOpenedEvent.AddClassHandler(typeof(AppUiFramework.Controls.MessageBox),
                (sender, e) => Dispatcher.UIThread.Post(() => ((Window)sender).Close())))
            using (DispatcherTimer.RunOnce(() => { timedOut = true; Dispatcher.UIThread.ExitAllFrames(); },
                TimeSpan.FromSeconds(20)))
            {
                int exitCode = lifetime.Start();
                // Resetting Environment.ExitCode keeps a nonzero code from this run, however it
                // was set, from becoming the test process's exit code.
                Environment.ExitCode = 0;
                return timedOut ? -1 : exitCode;
            }
        }

        internal static int Shutdown(ClassicDesktopStyleApplicationLifetime lifetime)
        {
            // -1 remains if Exit is not raised by the shutdown and the jobs run after it.
            int exitCode = -1;
            lifetime.Exit += (sender, e) => exitCode = e.ApplicationExitCode;
            lifetime.Shutdown();
            Dispatcher.UIThread.RunJobs();
            return exitCode;
        }

        internal static void Click(Button button)
        {
            // A disabled button gets no event, as with a user, and the queue is drained afterwards
            // so the handlers' posted work completes before the test checks state.
            if (button.IsEffectivelyEnabled)
                button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        public void Dispose()
        {
            mSubscription.Dispose();
            foreach (Window window in mOpened.ToList())
                window.Close();
            // Deleting recursively removes every written input and result along with the folder.
            Directory.Delete(mDir, true);
        }

        readonly string mDir;
        readonly List<Window> mOpened = new List<Window>();
        readonly IDisposable mSubscription;
    }
}
