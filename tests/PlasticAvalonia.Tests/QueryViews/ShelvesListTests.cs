/*
 * Lists a workspace's shelves through FillShelvesView and checks their order and text filtering,
 * with the test class itself supplying the query text, the current filter and the view callbacks.
 * Two shelves are made from successive edits of one file. The first fill is expected to show them
 * newest first. The test then swaps the filter held in mFilter and calls UpdateView, which reads
 * it back through IGetFilter.Get and should narrow the rows to the matching shelve. The
 * content-panel and filter-panel callbacks do nothing here.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves;

namespace PlasticAvalonia.Tests.QueryViews
{
    [Collection("Home")]
    public class ShelvesListTests :
        IGetQueryText, IGetFilter, FillShelvesView.IShowContentView, FiltersPanel.IFilterableView
    {
        [AvaloniaFact]
        public void ShelvesOfTheWorkspaceAreListedNewestFirstAndNarrowedByTheTextFilter()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                // The path below points at a.txt, the file this workspace holds after its checkin.
                WorkspaceInfo wkInfo = ExplorerDialogsTests.CreateWorkspaceWithCheckin(driver, "first");
                string file = Path.Combine(wkInfo.ClientPath, "a.txt");

                // Each edit is shelved right after it is written, so "try c" is the newer shelve
                // and should be listed first.
                File.WriteAllText(file, "b");
                StandInServer.Workspaces.Shelve(wkInfo, new List<string> { file }, "try b");
                File.WriteAllText(file, "c");
                StandInServer.Workspaces.Shelve(wkInfo, new List<string> { file }, "try c");

                RepositorySpec repSpec = StandInServer.Workspaces.GetRepositorySpec(wkInfo);
                // The test is passed as all three collaborators, so the query text and filter come
                // from the explicit interface members below.
                ShelvesList shelvesList = new ShelvesList(null);
                FillShelvesView fillShelvesView = new FillShelvesView(this, this, this);

                fillShelvesView.FillView(
                    shelvesList,
                    wkInfo,
                    new ProgressControlsForDialogs(new ValidationArea().Progress, new ValidationArea().Label),
                    new FiltersPanel(wkInfo, repSpec, PlasticGui.WorkspaceWindow.Filters.FilterableViewType.Shelves, this),
                    new QueryPanel(wkInfo, null, ViewType.ShelvesView, "find shelves"),
                    null);
                // The fill finishes asynchronously, so queued work must run before the rows are
                // read.
                DialogDriver.RunPendingWork();

                Assert.Equal(new[] { "try c", "try b" }, Comments(shelvesList));

                // Only the field changes here; the new filter takes effect when UpdateView asks
                // IGetFilter.Get for it.
                mFilter = new Filter("try b");
                fillShelvesView.UpdateView(shelvesList);

                Assert.Equal(new[] { "try b" }, Comments(shelvesList));
            }
        }

        /// <summary>
        /// Returns each row's comment in display order, so the asserts check both content and
        /// order.
        /// </summary>
        static IEnumerable<string> Comments(ShelvesList shelvesList)
        {
            return shelvesList.Table.Rows.Select(r => ((ChangesetInfo)r.Model).Comment);
        }

        string IGetQueryText.Get()
        {
            return "find shelves";
        }

        Filter IGetFilter.Get()
        {
            return mFilter;
        }

        void IGetFilter.Clear()
        {
            mFilter = new Filter(string.Empty);
        }

        void FillShelvesView.IShowContentView.ShowContentPanel()
        {
        }

        void FillShelvesView.IShowContentView.ShowEmptyStatePanel(string explanationText, bool showResetFilterButton)
        {
        }

        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
        }

        bool FiltersPanel.IFilterableView.ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter)
        {
            return false;
        }

        /// <summary>
        /// Starts with empty text, so the first fill keeps every shelve.
        /// </summary>
        Filter mFilter = new Filter(string.Empty);
    }
}
