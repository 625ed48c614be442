using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Xunit;

using Codice.CM.Common;
using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.Annotate;
using PlasticAvalonia.WorkspaceWindow.Views.History;
using StandInServer;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class ItemHistoryAndAnnotateTests
    {
        [AvaloniaFact]
        public void EachLineShowsTheChangesetThatLastChangedIt()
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
                ChangesetInfo first = Workspaces.Checkin(wkInfo, null, "first");
                File.WriteAllText(file, "one\nTWO\n");
                ChangesetInfo second = Workspaces.Checkin(wkInfo, null, "second");

                RevisionInfo revInfo = Revisions.Get(Store.Load(repSpec), second.ChangesetId, "/a.txt");
                OverlappedView overlapped = new OverlappedView();
                AnnotateView view = new AnnotateView(wkInfo, null, repSpec, overlapped, revInfo, "/a.txt",
                    null, null, null, null, null, null, null, null);

                Stopwatch watch = Stopwatch.StartNew();
                while (view.LinesListBox.ItemsSource == null && watch.ElapsedMilliseconds < 10000)
                {
                    Dispatcher.UIThread.RunJobs();
                    Thread.Sleep(5);
                }

                string[] lines = view.LinesListBox.ItemsSource.Cast<string>().ToArray();
                Assert.StartsWith("cs:" + first.ChangesetId + " ", lines[0]);
                Assert.EndsWith("one", lines[0]);
                Assert.StartsWith("cs:" + second.ChangesetId + " ", lines[1]);
                Assert.EndsWith("TWO", lines[1]);
            }
        }

        [AvaloniaFact]
        public void HistoryListsTheChangesetsThatChangedTheItemNewestFirst()
        {
            using (TempHome home = new TempHome())
            {
                RepositorySpec repSpec = Store.CreateRepository(TempHome.SERVER, "repo").GetRepSpec();
                string wkPath = Path.Combine(home.Path, "wk");
                Directory.CreateDirectory(wkPath);
                WorkspaceInfo wkInfo = Workspaces.Create("wk", wkPath, repSpec);
                string file = Path.Combine(wkPath, "a.txt");
                string other = Path.Combine(wkPath, "b.txt");
                File.WriteAllText(file, "one\n");
                Workspaces.Add(wkInfo, new[] { file });
                ChangesetInfo first = Workspaces.Checkin(wkInfo, null, "first");
                File.WriteAllText(other, "other\n");
                Workspaces.Add(wkInfo, new[] { other });
                Workspaces.Checkin(wkInfo, null, "unrelated");
                File.WriteAllText(file, "two\n");
                ChangesetInfo third = Workspaces.Checkin(wkInfo, null, "third");

                HistoryView view = new HistoryView(wkInfo, repSpec, null, null, null, null, null, null, null,
                    null, "a.txt", "/a.txt", null, new OverlappedView());

                Stopwatch watch = Stopwatch.StartNew();
                while (view.ChangesetsListBox.ItemsSource == null && watch.ElapsedMilliseconds < 10000)
                {
                    Dispatcher.UIThread.RunJobs();
                    Thread.Sleep(5);
                }

                string[] rows = view.ChangesetsListBox.ItemsSource.Cast<string>().ToArray();
                Assert.Equal(2, rows.Length);
                Assert.StartsWith("cs:" + third.ChangesetId + " ", rows[0]);
                Assert.EndsWith("third", rows[0]);
                Assert.StartsWith("cs:" + first.ChangesetId + " ", rows[1]);
            }
        }
    }
}
