/*
 * Searches the files of a changeset's differences for a whole word. The test builds a repository
 * with two files, turns the changeset's differences into cached diff view entries, and runs
 * FindInFilesOperation into a results panel. It pumps the dispatcher until the title reports the
 * expected count, then checks each match's path, line and columns, and that selecting a result
 * reaches the listener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Avalonia.Headless.XUnit;
using Avalonia.Threading;

using Xunit;

using Codice.Client.BaseCommands.Differences;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.FindInFiles;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.FindInFiles;
using PlasticGui.WorkspaceWindow.FindInFiles.GetFiles;
using StandInServer;

namespace PlasticAvalonia.Tests.MergeRequests
{
    [Collection("Home")]
    public class FindInFilesTests
    {
        [AvaloniaFact]
        public void FindsTheTextInTheDiffsFilesAndHandsTheChosenHitToTheListener()
        {
            // TempHome supplies a temporary home folder for the server store and workspace. The
            // using block disposes it when the test ends.
            using (TempHome home = new TempHome())
            {
                RepositorySpec repSpec = Store.CreateRepository(TempHome.SERVER, "repo").GetRepSpec();
                string wkPath = Path.Combine(home.Path, "wk");
                Directory.CreateDirectory(wkPath);
                WorkspaceInfo wkInfo = Workspaces.Create("wk", wkPath, repSpec);

                string[] files = { Path.Combine(wkPath, "a.txt"), Path.Combine(wkPath, "b.txt") };
                File.WriteAllText(files[0], "first line\nthe Needle here\n");
                File.WriteAllText(files[1], "needle\nneedles\n");
                Workspaces.Add(wkInfo, files);
                ChangesetInfo changeset = Workspaces.Checkin(wkInfo, null, "add");

                DiffViewManager manager = new DiffViewManager(wkInfo, null);
                // Each difference is turned into the manager's cached entry for its mount and
                // diff, and the same manager is later passed to the search.
                List<DiffViewEntry> entries = new GetDifferences().ForChangeset(repSpec, changeset)
                    .Select(d => manager.GetCachedDiffViewEntry(d.Mount.Mount, d.Diff)).ToList();

                Listener listener = new Listener();
                FindInFilesResultsPanel results = new FindInFilesResultsPanel(listener);
                new FindInFilesOperation().StartOperation(
                    new Entries(entries),
                    new FindInFilesOptions { Text = "needle", WholeWord = true },
                    manager,
                    results);

                Stopwatch watch = Stopwatch.StartNew();
                // The search finishes through dispatcher work. The loop runs pending jobs every 5
                // ms until the title matches, or gives up after 10 seconds, in which case the
                // assertions below fail.
                while (results.TitleTextBlock.Text != "2 matches in 2 files" && watch.ElapsedMilliseconds < 10000)
                {
                    Dispatcher.UIThread.RunJobs();
                    Thread.Sleep(5);
                }

                List<FindInFileResult> found = results.ResultsList.Items.Cast<FindInFileResult>().ToList();
                Assert.Equal(
                    new[] { "/a.txt 1 4-10", "/b.txt 0 0-6" },
                    found.Select(r => string.Format("{0} {1} {2}-{3}",
                        r.Entry.Path, r.Match.Line, r.Match.StartColumn, r.Match.EndColumn)));

                // Changing the selected index alone is enough to notify the listener; no click is
                // needed.
                results.ResultsList.SelectedIndex = 1;

                Assert.Same(found[1], listener.Selected);
                Assert.Equal(FindResultType.To, listener.Selected.Type);
            }
        }

        /// <summary>
        /// Hands the search all entries. Visible entries are empty and there is no current entry,
        /// so the results come from GetAllEntries.
        /// </summary>
        class Entries : IGetDiffViewEntries
        {
            internal Entries(List<DiffViewEntry> entries) { mEntries = entries; }
            public List<DiffViewEntry> GetAllEntries() { return mEntries; }
            public List<DiffViewEntry> GetVisibleEntries() { return new List<DiffViewEntry>(); }
            public DiffViewEntry GetCurrentEntry() { return null; }
            readonly List<DiffViewEntry> mEntries;
        }

        /// <summary>
        /// Keeps the last result passed to OnSelectSearchResult; the other callbacks do nothing.
        /// </summary>
        class Listener : IFindInFilesListener
        {
            internal FindInFileResult Selected;
            public void OnFindInFilesButton() { }
            public void OnCloseResultsPanel() { }
            public void OnSelectSearchResult(FindInFileResult findResult) { Selected = findResult; }
        }
    }
}
