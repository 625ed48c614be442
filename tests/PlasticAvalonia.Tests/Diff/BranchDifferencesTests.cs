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
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;
using StandInServer;

namespace PlasticAvalonia.Tests.Diff
{
    [Collection("Home")]
    public class BranchDifferencesTests
    {
        [AvaloniaFact]
        public void BranchDetailsListItsChangesAndOnlyThoseItsParentLacksWhenPendingToIntegrate()
        {
            using (TempHome home = new TempHome())
            {
                RepositorySpec repSpec = Store.CreateRepository(TempHome.SERVER, "repo").GetRepSpec();
                string wkPath = Path.Combine(home.Path, "wk");
                Directory.CreateDirectory(wkPath);
                WorkspaceInfo wkInfo = Workspaces.Create("wk", wkPath, repSpec);
                string a = Path.Combine(wkPath, "a.txt");
                string b = Path.Combine(wkPath, "b.txt");

                File.WriteAllText(a, "a\n");
                File.WriteAllText(b, "b\n");
                Workspaces.Add(wkInfo, new[] { a, b });
                ChangesetInfo first = Workspaces.Checkin(wkInfo, null, "first");

                Repository.CreateBranch(repSpec, "/main/task", first.ChangesetId, null);
                Workspaces.SwitchToBranch(wkInfo, "/main/task");
                File.WriteAllText(a, "a2\n");
                File.WriteAllText(b, "b2\n");
                Workspaces.Checkout(wkInfo, new[] { a, b });
                Workspaces.Checkin(wkInfo, null, "task");

                Workspaces.SwitchToBranch(wkInfo, "/main");
                File.WriteAllText(b, "b2\n");
                Workspaces.Checkout(wkInfo, new[] { b });
                Workspaces.Checkin(wkInfo, null, "same b on main");

                BranchInfo task = Repository.GetBranch(Store.Load(repSpec), "/main/task");
                DiffTreeView tree = new DiffTreeView(new Listener());
                DiffModeSelector modeSelector = new DiffModeSelector(new Listener());
                int fills = 0;
                DifferencesLogic logic = DifferencesLogic.BuildForDetailsView(
                    tree, modeSelector, new Listener(), () => fills++);

                logic.FillData(repSpec, task);
                WaitFills(ref fills, 1);
                Assert.Equal(new[] { "/a.txt", "/b.txt" }, GetPaths(tree));

                modeSelector.ButtonGroup.SelectedSegment = DiffModeSelector.PENDING_TO_INTEGRATE_SEGMENT;
                logic.OnDiffModeChanged();
                WaitFills(ref fills, 2);
                Assert.Equal(new[] { "/a.txt" }, GetPaths(tree));
            }
        }

        static string[] GetPaths(DiffTreeView tree)
        {
            return tree.GetAllDiffs().Select(d => d.DiffWithMount.Difference.Path).ToArray();
        }

        static void WaitFills(ref int fills, int expected)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (fills < expected && watch.ElapsedMilliseconds < 10000)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(5);
            }
        }

        class Listener :
            DiffTreeView.ISelectionListener, DiffModeSelector.IDiffModeListener, IProgressControls
        {
            public void OnSelectedDifferenceChanged(FileDifference difference) { }
            public void SelectedSegmentChanged() { }
            public void ShowProgress(string message) { }
            public void HideProgress() { }
            public void ShowError(string message) { throw new System.Exception(message); }
            public void ShowWarning(string message) { }
        }
    }
}
