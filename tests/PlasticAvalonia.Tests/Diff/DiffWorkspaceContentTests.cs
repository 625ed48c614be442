/*
 * Checks that diffing a changed workspace file opens an XDiffWindow. Its left side must hold the
 * checked-in text and its right side the text now on disk. The window is captured through a class
 * handler on WindowOpenedEvent. The dispatcher is then pumped every 5 ms, for up to ten seconds,
 * until that handler has fired.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;

using Xunit;

using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticAvalonia.Diff;
using PlasticAvalonia.Tests.Core;
using PlasticGui.WorkspaceWindow.Diff;
using StandInServer;
using XMergeAvalonia;

namespace PlasticAvalonia.Tests.Diff
{
    [Collection("Home")]
    public class DiffWorkspaceContentTests
    {
        [AvaloniaFact]
        public void ChangedFileOpensTheDiffWithItsLoadedRevision()
        {
            using (TempHome home = new TempHome())
            {
                RepositorySpec repSpec = Store.CreateRepository(TempHome.SERVER, "repo").GetRepSpec();
                string wkPath = Path.Combine(home.Path, "wk");
                Directory.CreateDirectory(wkPath);
                WorkspaceInfo wkInfo = Workspaces.Create("wk", wkPath, repSpec);

                string file = Path.Combine(wkPath, "a.txt");
                File.WriteAllText(file, "one\ntwo\n");
                Workspaces.Add(wkInfo, new[] { file });
                Workspaces.Checkin(wkInfo, null, "first");
                // Only the second line changes ("two" becomes "2"), so exactly one difference is
                // expected.
                File.WriteAllText(file, "one\n2\n");

                XDiffWindow window = null;
                IDisposable subscription = Window.WindowOpenedEvent.AddClassHandler(
                    typeof(XDiffWindow), (sender, e) => window = (XDiffWindow)sender);

                // The ChangeInfo is built with only a path and the Changed type, and the remaining
                // arguments are null.
                DiffOperation.DiffWorkspaceContent(
                    wkInfo,
                    new ChangeInfo { Path = file, ChangeTypes = ChangeTypes.Changed },
                    null, null, new XDiffLauncher(), null);

                // If no window opens, the loop ends after 10000 ms with window still null, and the
                // first assertion then throws on it.
                Stopwatch watch = Stopwatch.StartNew();
                while (window == null && watch.ElapsedMilliseconds < 10000)
                {
                    Dispatcher.UIThread.RunJobs();
                    Thread.Sleep(5);
                }
                // Removes the class handler so that windows opened afterwards are not captured.
                subscription.Dispose();

                Assert.Equal("one\ntwo\n", window.DiffPanel.LeftEditor.Document.Text);
                Assert.Equal("one\n2\n", window.DiffPanel.RightEditor.Document.Text);
                Assert.Equal(1, window.DiffPanel.DifferencesCount);
                window.Close();
            }
        }
    }
}
