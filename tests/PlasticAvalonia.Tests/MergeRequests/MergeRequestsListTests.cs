/*
 * Checks that the merge-requests view narrows one loaded list of reviews by sidebar preset. Two
 * open reviews on the same task branch are created as two different users. A fake view is filled
 * through FillMergeRequestsView with the NeedsMyReview preset, and presets are then switched over
 * the already loaded results with ApplyPresetToCachedData. The nested View stands in for the query
 * text, filter, content panel and list. It keeps whatever list the fill hands it, so the test can
 * read the titles back.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.MergeRequests;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests;

namespace PlasticAvalonia.Tests.MergeRequests
{
    [Collection("Home")]
    public class MergeRequestsListTests
    {
        [AvaloniaFact]
        public void PresetsListTheReviewsWaitingForMyVoteAndTheOnesIOpened()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);

                // Bob is the configured user while the next review is created, and that review
                // lists alice as its only reviewer.
                StandInServer.ClientConfiguration.Configure("local", "bob");
                StandInServer.Reviews.Create(fixture.RepSpec, "by bob", null, ObjectType.Branch,
                    fixture.TaskBranch.Id, 1, true, MergeRequestStatus.Open,
                    new List<SEID> { new SEID("alice") });
                // Alice is the last user configured before the fill. So she is the author of 'by
                // alice' and the user the presets are judged against.
                StandInServer.ClientConfiguration.Configure("local", "alice");
                StandInServer.Reviews.Create(fixture.RepSpec, "by alice", null, ObjectType.Branch,
                    fixture.TaskBranch.Id, 1, true, MergeRequestStatus.Open, new List<SEID>());

                View view = new View();
                FillMergeRequestsView fill = new FillMergeRequestsView(view, view, view);
                FiltersPanel filtersPanel = new FiltersPanel(
                    fixture.WkInfo, fixture.RepSpec,
                    PlasticGui.WorkspaceWindow.Filters.FilterableViewType.MergeRequestsView, null);

                fill.FillView(view, fixture.WkInfo, null, fixture, GuiHelp.ForPlastic(),
                    new GuiHelpEvents(), null, filtersPanel, null, MergeRequestsSidebarPreset.NeedsMyReview);
                // Lets pending work finish before asserting. Reviews changes only when the fill
                // calls View.Fill.
                DialogDriver.RunPendingWork();

                // For alice, NeedsMyReview keeps only bob's review, the one that names her as
                // reviewer.
                Assert.Equal(new[] { "by bob" }, view.Titles());

                // Re-filters the results already held by the fill. OpenedByMe keeps only alice's
                // own review.
                fill.ApplyPresetToCachedData(MergeRequestsSidebarPreset.OpenedByMe, view, filtersPanel);
                Assert.Equal(new[] { "by alice" }, view.Titles());

                // With the None preset no review is dropped, so both come back.
                fill.ApplyPresetToCachedData(MergeRequestsSidebarPreset.None, view, filtersPanel);
                Assert.Equal(2, view.Reviews.Count);
            }
        }

        class View : IGetQueryText, IGetFilter,
            FillMergeRequestsView.IShowContentView, FillMergeRequestsView.IMergeRequestsList
        {
            /// <summary>
            /// Replaced, not added to, on each Fill call. It starts empty.
            /// </summary>
            internal IList<object> Reviews = new List<object>();

            /// <summary>
            /// Every element must be a ReviewInfo, or the cast throws while the array is built.
            /// </summary>
            internal string[] Titles()
            {
                return Reviews.Cast<ReviewInfo>().Select(r => r.Title).ToArray();
            }

            string IGetQueryText.Get() { return "find reviews"; }
            /// <summary>
            /// Empty filter text, so the preset is the only narrowing this test sets up.
            /// </summary>
            Filter IGetFilter.Get() { return new Filter(string.Empty); }
            void IGetFilter.Clear() { }
            void FillMergeRequestsView.IShowContentView.ShowContentPanel() { }
            void FillMergeRequestsView.IShowContentView.ShowEmptyStatePanel(bool areFiltersApplied) { }

            void FillMergeRequestsView.IMergeRequestsList.Fill(
                IList<object> reviews, List<object> reviewsToSelect, Filter filter)
            {
                Reviews = reviews;
            }
        }
    }
}
