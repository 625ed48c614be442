/*
 * Builds a repository and a workspace under a TempHome and checks in files. It then opens
 * DiffWindow through three entry points: the static LaunchChangesetDiffs,
 * DiffWindowLauncher.LaunchLabelDiffs, and LaunchDiffWindow.FromArgs given a diff link. Each test
 * waits in WaitLoaded until the view has stopped loading and its file tree has items. It then
 * compares the listed files, written as "path type", with what the checkins changed. The nested
 * WindowHandler keeps the first window it is given as main window, and each of its updater getters
 * returns null.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Avalonia.Headless.XUnit;
using Avalonia.Threading;

using Xunit;

using Codice.CM.Common;
using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticGui.WorkspaceWindow.Diff;
using StandInServer;

namespace PlasticAvalonia.Tests.Diff
{
    [Collection("Home")]
    public class DiffWindowTests
    {
        [AvaloniaFact]
        public void ChangesetDiffListsItsFilesAndShowsTheSelectedOnesTextDiff()
        {
            using (TempHome home = new TempHome())
            {
                RepositorySpec repSpec = Store.CreateRepository(TempHome.SERVER, "repo").GetRepSpec();
                string wkPath = Path.Combine(home.Path, "wk");
                Directory.CreateDirectory(wkPath);
                WorkspaceInfo wkInfo = Workspaces.Create("wk", wkPath, repSpec);

                // The first checkin adds both a.cs and gone.txt, so the second changeset can show
                // one changed file and one deleted file.
                string code = Path.Combine(wkPath, "a.cs");
                File.WriteAllText(code, "class A\n{\n}\n");
                File.WriteAllText(Path.Combine(wkPath, "gone.txt"), "x\n");
                Workspaces.Add(wkInfo, new[] { code, Path.Combine(wkPath, "gone.txt") });
                Workspaces.Checkin(wkInfo, null, "first");

                File.WriteAllText(code, "class A\n{\n    int mB;\n}\n");
                File.Delete(Path.Combine(wkPath, "gone.txt"));
                ChangesetInfo second = Workspaces.Checkin(wkInfo, null, "second");

                // Only the workspace, the repository and the changeset id are given; every other
                // argument is null.
                DiffWindow window = DiffWindow.LaunchChangesetDiffs(
                    wkInfo, repSpec, null, null, null, null, null, null, second.ChangesetId);
                WaitLoaded(window.DiffView);

                // The expected order is a.cs, then gone.txt, so the tree's ordering is checked as
                // well as its content.
                Assert.Equal(
                    new[] { "/a.cs Changed", "/gone.txt Deleted" },
                    window.DiffView.DiffTreeView.Items.Cast<FileDifference>()
                        .Select(d => d.Path + " " + d.Type));

                // The test selects no file, yet the panel already shows a.cs, the first listed
                // file, with one difference: the inserted field line.
                Assert.Equal(1, window.DiffView.DiffPanel.DifferencesCount);
                Assert.Equal("class A\n{\n    int mB;\n}\n",
                    window.DiffView.DiffPanel.RightEditor.Document.Text);
                Assert.Equal("C#", window.DiffView.DiffPanel.RightEditor.SyntaxHighlighting.Name);

                window.Close();
            }
        }

        [AvaloniaFact]
        public void LabelDiffLinkOpensTheLabelledChangesetsDiffAsTheMainWindow()
        {
            using (TempHome home = new TempHome())
            {
                RepositorySpec repSpec = Store.CreateRepository(TempHome.SERVER, "repo").GetRepSpec();
                string wkPath = Path.Combine(home.Path, "wk");
                Directory.CreateDirectory(wkPath);
                WorkspaceInfo wkInfo = Workspaces.Create("wk", wkPath, repSpec);
                File.WriteAllText(Path.Combine(wkPath, "a.txt"), "a\n");
                Workspaces.Add(wkInfo, new[] { Path.Combine(wkPath, "a.txt") });
                ChangesetInfo first = Workspaces.Checkin(wkInfo, null, "first");
                // The label is put on the only changeset, so its diff lists a.txt as added.
                MarkerInfo label = Repository.CreateLabel(repSpec, "BL001", first.ChangesetId, "baseline");

                WindowHandler handler = new WindowHandler();
                DiffWindow window = new DiffWindowLauncher(handler).LaunchLabelDiffs(
                    wkInfo, repSpec, label.Id);
                WaitLoaded(window.DiffView);

                // Assert.Same shows that the launcher gave this diff window to the handler as main
                // window, because the handler keeps only the first window it receives.
                Assert.Same(window, handler.MainWindow);
                Assert.Equal(new[] { "/a.txt Added" },
                    window.DiffView.DiffTreeView.Items.Cast<FileDifference>()
                        .Select(d => d.Path + " " + d.Type));
                window.Close();
            }
        }

        [AvaloniaFact]
        public void DiffLinkArgumentOpensTheChangesetsDiff()
        {
            using (TempHome home = new TempHome())
            {
                RepositorySpec repSpec = Store.CreateRepository(TempHome.SERVER, "repo").GetRepSpec();
                string wkPath = Path.Combine(home.Path, "wk");
                Directory.CreateDirectory(wkPath);
                WorkspaceInfo wkInfo = Workspaces.Create("wk", wkPath, repSpec);
                File.WriteAllText(Path.Combine(wkPath, "a.txt"), "a\n");
                Workspaces.Add(wkInfo, new[] { Path.Combine(wkPath, "a.txt") });
                ChangesetInfo first = Workspaces.Checkin(wkInfo, null, "first");

                // The argument list holds only a diff link built from the changeset id.
                // HasToLaunchDiff must recognise it before FromArgs is called.
                PlasticArguments args = new PlasticArguments(new[] {
                    PlasticGui.GetDiffPlasticLink.FromChangesetId(repSpec, first.ChangesetId) });
                Assert.True(args.HasToLaunchDiff());

                DiffWindow window = LaunchDiffWindow.FromArgs(args, new DiffWindowLauncher(new WindowHandler()));
                WaitLoaded(window.DiffView);

                Assert.Equal(new[] { "/a.txt Added" },
                    window.DiffView.DiffTreeView.Items.Cast<FileDifference>()
                        .Select(d => d.Path + " " + d.Type));
                window.Close();
            }
        }

        /// <summary>
        /// Keeps the first window offered as main window and ignores any later one; every updater
        /// and the workspace window getter return null.
        /// </summary>
        class WindowHandler : DiffWindowLauncher.IWindowHandler
        {
            internal Avalonia.Controls.Window MainWindow;

            public void SetMainWindowIfNotSet(Avalonia.Controls.Window window)
            {
                if (MainWindow == null)
                    MainWindow = window;
            }

            public PlasticGui.WorkspaceWindow.IPendingChangesUpdater GetPendingChangesUpdater() { return null; }
            public PlasticGui.WorkspaceWindow.IIncomingChangesUpdater GetIncomingChangesUpdater() { return null; }
            public PlasticGui.WorkspaceWindow.IShelvedChangesUpdater GetShelvedChangesUpdater() { return null; }
            public PlasticGui.IWorkspaceWindow GetWorkspaceWindow() { return null; }
        }

        /// <summary>
        /// Runs the UI dispatcher's jobs every 5 ms until the view is no longer loading and its
        /// tree has at least one item. It gives up silently after 10000 ms, so a timeout surfaces
        /// as a failing assertion in the caller. The do loop runs the jobs at least once, even when
        /// the view already looks loaded.
        /// </summary>
        static void WaitLoaded(DiffView view)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(5);
            }
            while ((view.IsLoading || view.DiffTreeView.ItemCount == 0) && watch.ElapsedMilliseconds < 10000);
        }
    }
}
