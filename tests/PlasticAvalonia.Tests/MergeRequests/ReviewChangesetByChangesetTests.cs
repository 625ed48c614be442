/*
 * Exercises the two ways a branch review shows differences: changeset by changeset, and the whole
 * branch at once. Each test builds a repository in a temporary home and prepares two branches.
 * /main gets a root changeset, and /main/task gets two changesets on top of it. The panel under
 * test is hosted in a shown window, and ShowDiffsSpy records every set of differences the panel
 * shows. Results arrive asynchronously, so WaitFor keeps running UI jobs until the spy holds what
 * the test expects. ProgressSpy turns a reported error into an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;

using Xunit;

using Codice.CM.Common;
using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views.Diff.Type;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Type;
using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.Diff.Type;
using StandInServer;

namespace PlasticAvalonia.Tests.MergeRequests
{
    [Collection("Home")]
    public class ReviewChangesetByChangesetTests
    {
        [AvaloniaFact]
        public void BranchChangesetsAreListedAndTheSelectedOnesDifferencesShown()
        {
            using (TempHome home = new TempHome())
            {
                RepositorySpec repSpec = Store.CreateRepository(TempHome.SERVER, "repo").GetRepSpec();
                string wkPath = Path.Combine(home.Path, "wk");
                Directory.CreateDirectory(wkPath);
                WorkspaceInfo wkInfo = Workspaces.Create("wk", wkPath, repSpec);

                string file = Path.Combine(wkPath, "a.txt");
                File.WriteAllText(file, "one\n");
                Workspaces.Add(wkInfo, new[] { file });
                // The root checkin on /main holds a.txt with "one". The task branch starts from
                // it.
                ChangesetInfo root = Workspaces.Checkin(wkInfo, null, "root");

                // On the branch, first edits a.txt and second adds b.txt. Each changeset therefore
                // differs in exactly one path.
                BranchInfo task = Repository.CreateBranch(repSpec, "/main/task", root.ChangesetId, null);
                Workspaces.SwitchToBranch(wkInfo, "/main/task");
                File.WriteAllText(file, "two\n");
                ChangesetInfo first = Workspaces.Checkin(wkInfo, null, "first");
                File.WriteAllText(Path.Combine(wkPath, "b.txt"), "b\n");
                Workspaces.Add(wkInfo, new[] { Path.Combine(wkPath, "b.txt") });
                ChangesetInfo second = Workspaces.Checkin(wkInfo, null, "second");

                ShowDiffsSpy spy = new ShowDiffsSpy();
                ReviewChangesetByChangesetPanel panel = new ReviewChangesetByChangesetPanel(
                    repSpec, task, new ProgressSpy(), spy, spy, new GetDifferences(), null, null);
                Window window = new Window { Content = panel };
                window.Show();

                // Refresh loads the branch's changesets. The first show arrives with no selection
                // made, and it holds the differences of second, the newest one, which only added
                // b.txt.
                panel.Refresh();
                WaitFor(() => spy.Shown.Count == 1);

                // The list is ordered oldest first: first, then second.
                Assert.Equal(
                    new[] { first.ChangesetId, second.ChangesetId },
                    panel.ChangesetsList.Items.Cast<ChangesetInfo>().Select(c => c.ChangesetId));
                Assert.Equal(new[] { "/b.txt" }, spy.Shown[0].Diffs.Select(d => d.Diff.Path));

                // Selecting index 0 (first) causes a second show. Its metadata names that
                // changeset, and its only diff is a.txt.
                panel.ChangesetsList.SelectedIndex = 0;
                WaitFor(() => spy.Shown.Count == 2);

                Assert.Equal(first.ChangesetId, ((ChangesetInfo)spy.Shown[1].Metadata.RepObject).ChangesetId);
                Assert.Equal(new[] { "/a.txt" }, spy.Shown[1].Diffs.Select(d => d.Diff.Path));

                // The spy now reports unsaved changes, so moving to index 1 is refused. No new
                // show is recorded and the selection stays at 0.
                spy.Cancel = true;
                panel.ChangesetsList.SelectedIndex = 1;
                // One pass over the UI queue is enough here, because a refused change should start
                // no computation to wait for.
                Dispatcher.UIThread.RunJobs();

                Assert.Equal(2, spy.Shown.Count);
                Assert.Equal(0, panel.ChangesetsList.SelectedIndex);

                window.Close();
            }
        }

        [AvaloniaFact]
        public void TheEntireBranchModeShowsEverythingTheBranchChanged()
        {
            using (TempHome home = new TempHome())
            {
                RepositorySpec repSpec = Store.CreateRepository(TempHome.SERVER, "repo").GetRepSpec();
                string wkPath = Path.Combine(home.Path, "wk");
                Directory.CreateDirectory(wkPath);
                WorkspaceInfo wkInfo = Workspaces.Create("wk", wkPath, repSpec);

                string file = Path.Combine(wkPath, "a.txt");
                File.WriteAllText(file, "one\n");
                Workspaces.Add(wkInfo, new[] { file });
                ChangesetInfo root = Workspaces.Checkin(wkInfo, null, "root");

                BranchInfo task = Repository.CreateBranch(repSpec, "/main/task", root.ChangesetId, null);
                Workspaces.SwitchToBranch(wkInfo, "/main/task");
                File.WriteAllText(file, "two\n");
                Workspaces.Checkin(wkInfo, null, "first");
                File.WriteAllText(Path.Combine(wkPath, "b.txt"), "b\n");
                Workspaces.Add(wkInfo, new[] { Path.Combine(wkPath, "b.txt") });
                Workspaces.Checkin(wkInfo, null, "second");

                ShowDiffsSpy spy = new ShowDiffsSpy();
                ReviewBranchPanel panel = new ReviewBranchPanel(
                    repSpec, task, new ProgressSpy(), spy, spy, new GetDifferences(), null, null);
                Window window = new Window { Content = panel };
                window.Show();

                // Counts calls to the callback handed to Refresh. The test expects exactly one.
                int calculated = 0;
                // Switches to the entire-branch mode before that mode's panel is refreshed.
                panel.ShowEntireBranchView();
                panel.ReviewEntireBranchModePanel.Refresh(null, true, null, () => calculated++);
                // Other shows may be recorded as well. The wait and the Single below look only at
                // the show whose metadata object is the branch.
                WaitFor(() => spy.Shown.Any(d => d.Metadata.RepObject is BranchInfo));

                ShowDiffsData shown = spy.Shown.Single(d => d.Metadata.RepObject is BranchInfo);
                Assert.Equal(1, calculated);
                // The whole-branch result combines both changesets: a.txt from first and b.txt
                // from second, in that order.
                Assert.Equal(new[] { "/a.txt", "/b.txt" }, shown.Diffs.Select(d => d.Diff.Path));
                window.Close();
            }
        }

        /// <summary>
        /// Runs UI jobs every 5 ms until the condition holds or 10 seconds pass. On timeout it
        /// returns without error and leaves the following assertions to fail.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Records each ShowDiffsData in call order. Cancel is what IsCanceledByUnsavedChanges
        /// returns, which lets a test refuse a selection change.
        /// </summary>
        class ShowDiffsSpy : IShowDiffs, IBeforeShowDiffs
        {
            internal List<ShowDiffsData> Shown = new List<ShowDiffsData>();
            internal bool Cancel;

            bool IBeforeShowDiffs.IsCanceledByUnsavedChanges() { return Cancel; }
            void IShowDiffs.ShowWaitingAnimation() { }
            void IShowDiffs.HideWaitingAnimation() { }

            void IShowDiffs.For(ShowDiffsData data, DiffViewEntryDescriptor selectedItem,
                bool selectItem, Action afterUpdateDiffs)
            {
                Shown.Add(data);
            }
        }

        class ProgressSpy : IProgressControls
        {
            public void ShowProgress(string message) { }
            public void HideProgress() { }
            /// <summary>
            /// Throws instead of displaying, so an error the panel reports raises an exception
            /// rather than passing unnoticed.
            /// </summary>
            public void ShowError(string message) { throw new Exception(message); }
            public void ShowWarning(string message) { }
        }
    }
}
