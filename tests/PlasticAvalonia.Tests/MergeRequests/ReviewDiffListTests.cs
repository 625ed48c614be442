/*
 * Checks that DiffTreeView filters its diffs by path text and honours a refusal of a selection
 * change. Listener counts the delayed selection-changed notifications. When its Cancel flag is
 * set, it refuses the next change through OnBeforeSelectionChange.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;

using Xunit;

using Codice.Client.BaseCommands.Differences;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.Tests.MergeRequests
{
    public class ReviewDiffListTests
    {
        [AvaloniaFact]
        public void TheListIsFilteredByPathAndACanceledSelectionGoesBack()
        {
            Listener listener = new Listener();
            DiffTreeView list = new DiffTreeView(null, null, null, null, listener, listener,
                null, null, null, null, null, null, null, null, false);
            Window window = new Window { Content = list };
            window.Show();

            // A single mount at the root is shared by all three diffs.
            MountPointWithPath mount = new MountPointWithPath(new MountPoint(new RepositorySpec(), "/"));
            list.Fill(new List<ClientDiff>
            {
                new ClientDiff(mount, new FileDifference("/src/a.cs", "1", "2")),
                new ClientDiff(mount, new FileDifference("/doc/b.txt", null, "3")),
                new ClientDiff(mount, new FileDifference("/src/c.cs", "4", null))
            });

            // The filter "src" keeps the two paths under /src and drops /doc/b.txt.
            list.DiffTree.ApplyFilter(new Filter("src"));
            Assert.Equal(new[] { "/src/a.cs", "/src/c.cs" }, list.GetDiffs().Select(d => d.Diff.Path));

            list.SelectedIndex = 0;
            Dispatcher.UIThread.RunJobs();
            // After the UI jobs run, selecting the first row produces exactly one delayed
            // notification.
            Assert.Equal(1, listener.Settled);

            // With the refusal on, the move to row 1 is rejected. The selection stays on a.cs and
            // the counter stays at 1.
            listener.Cancel = true;
            list.SelectedIndex = 1;
            Dispatcher.UIThread.RunJobs();

            Assert.Equal("/src/a.cs", list.GetSelectedDiffs().Single().DiffWithMount.Difference.Path);
            Assert.Equal(1, listener.Settled);
            window.Close();
        }

        class Listener : IDelayedSelectionDidChangeListener, IBeforeSelectionChangeListener
        {
            internal bool Cancel;
            internal int Settled;

            public void OnDelayedSelectionDidChange() { Settled++; }
            public void OnBeforeSelectionChange(out bool cancel) { cancel = Cancel; }
        }
    }
}
