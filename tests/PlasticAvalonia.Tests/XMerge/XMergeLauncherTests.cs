/*
 * Runs the merge launcher end to end against a real merge window in a headless Avalonia session.
 * The launcher waits until the merge result is saved, so the test runs it on a pool thread while
 * the test thread, which owns the UI dispatcher, pumps queued jobs until the window opens. The
 * test then resolves the single conflict with the destination's text, presses save, and pumps
 * again until Launch returns, then checks its result and the saved file. WindowHandler routes text
 * merges to XMergeWindowLauncher.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;

using Xunit;

using Codice.Client.BaseCommands;
using Codice.CM.Client.Differences.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using XMergeAvalonia;

namespace PlasticAvalonia.Tests.XMerge
{
    public class XMergeLauncherTests
    {
        /// <summary>
        /// As the merge view does for a file conflict: off the UI thread, the launcher opens the
        /// merge window through the window handler and waits until the result is saved.
        /// </summary>
        [AvaloniaFact]
        public void MergeToolResolvesAFileConflictInTheMergeWindow()
        {
            // A unique temporary directory keeps the fixed input names apart from other runs.
            string dir = Path.Combine(Path.GetTempPath(), "xmerge-launcher-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string result = Path.Combine(dir, "result.txt");
                // Each path is quoted so a temporary path containing spaces stays a single
                // argument value.
                string arguments = string.Format(
                    "--base=\"{0}\" --left=\"{1}\" --right=\"{2}\" --result=\"{3}\"",
                    Write(dir, "base.txt", "a\n"), Write(dir, "src.txt", "b\n"),
                    Write(dir, "dst.txt", "c\n"), result);

                XMergeWindow window = null;
                // Limited to XMergeWindow; the handler captures the instance when it opens.
                IDisposable subscription = Window.WindowOpenedEvent.AddClassHandler(
                    typeof(XMergeWindow), (sender, e) => window = (XMergeWindow)sender);

                IToolLauncher launcher = new XMergeLauncher(new WindowHandler());
                // Task.Run keeps this thread free; if Launch ran here, it would wait for a window
                // whose opening needs this thread's dispatcher.
                Task<bool> launch = Task.Run(() => launcher.Launch("xmerge", arguments, ".cs"));

                Stopwatch watch = Stopwatch.StartNew();
                // Each pass runs jobs posted to the UI thread, and the 10-second cap bounds the
                // wait.
                while (window == null && watch.ElapsedMilliseconds < 10000)
                {
                    Dispatcher.UIThread.RunJobs();
                    Thread.Sleep(5);
                }

                // Resolves conflict 0 with the destination's text directly, then raises a click on
                // the save button.
                window.TakeContributor(0, XMergeWindow.Contributor.Destination);
                window.SavePanel.SaveAndExitButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                // Saving ends the launcher's wait on the other thread; pumping continues so any
                // UI-thread work it still needs can run.
                while (!launch.IsCompleted && watch.ElapsedMilliseconds < 10000)
                {
                    Dispatcher.UIThread.RunJobs();
                    Thread.Sleep(5);
                }

                // The class handler is registered globally, so it is removed before the
                // assertions.
                subscription.Dispose();
                Assert.True(launch.Result);
                Assert.Equal("c\n", File.ReadAllText(result));
            }
            finally
            {
                // Runs even when an assertion fails, removing the input and result files.
                Directory.Delete(dir, true);
            }
        }

        static string Write(string dir, string name, string content)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Only text merges open a real window; binary and semantic requests return at once with a
        /// completed task and false.
        /// </summary>
        class WindowHandler : XMergeLauncher.IWindowHandler
        {
            Task XMergeLauncher.IWindowHandler.LaunchXMergeWindow(MergeToolInfo toolInfo, MergeInfo mergeInfo)
            {
                return XMergeWindowLauncher.LaunchDialogAsync(toolInfo, mergeInfo);
            }

            Task XMergeLauncher.IWindowHandler.LaunchBinMergeWindow(MergeToolInfo toolInfo)
            {
                return Task.CompletedTask;
            }

            Task<bool> XMergeLauncher.IWindowHandler.LaunchSemanticMergeWindow(MergeToolInfo toolInfo)
            {
                return Task.FromResult(false);
            }
        }
    }
}
