/*
 * Drives merge request flows from start to finish in a headless Avalonia UI. Each test builds a
 * MergeRequestFixture from a DialogDriver and seeds branches, checkins and reviews through
 * StandInServer. It then opens a workspace window with OpenWorkspaceWindow, switches the sidebar
 * to the code reviews view and acts on the controls it finds there. OpenSelected presses Ctrl+O on
 * a table and returns the MergeRequestWindow that opens in response. After each UI action, the
 * tests call DialogDriver.RunPendingWork or poll with DialogDriver.WaitFor before checking the
 * result. The Home collection keeps these tests from running in parallel with the rest of that
 * xUnit collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using AvaloniaEdit;
using Xunit;

using AppUiFramework.Theme;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;

using DiffAvalonia.CodeReview;
using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Comments;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests;

namespace PlasticAvalonia.Tests.MergeRequests
{
    [Collection("Home")]
    public class MergeRequestJobsTests
    {
        [AvaloniaFact]
        public void TheSidebarListsAMergeRequestAndOpensItsWindowOnItsChanges()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                StandInServer.Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
                File.WriteAllText(Path.Combine(fixture.WkInfo.ClientPath, "a.txt"), "a\nb\n");
                StandInServer.Workspaces.Checkin(fixture.WkInfo, null, "change a");
                StandInServer.Reviews.Create(
                    fixture.RepSpec, "Merge task", string.Empty, ObjectType.Branch,
                    fixture.TaskBranch.Id, 1, true, MergeRequestStatus.Open,
                    new List<SEID> { new SEID("alice") });

                PlasticWindow window = OpenWorkspaceWindow(fixture);
                window.WorkspacePanel.WorkspaceView.ShowView(ViewType.CodeReviewsView);
                DialogDriver.RunPendingWork();
                MergeRequestsView view = (MergeRequestsView)
                    window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                // Counts through the MergeRequestsList behind the view, not through the table's
                // rows.
                Assert.Equal(1, ((MergeRequestsList)view.GetFilterableTable()).GetUnfilteredCount());

                view.Table.RowSelection.Select(0);
                // OpenSelected acts on the current selection, so the row must be selected first.
                MergeRequestWindow mrWindow = OpenSelected(view.Table);
                Assert.Equal("Merge task", mrWindow.Title);

                // Single fails the test unless the window holds exactly one
                // WriteConversationPanel, and the same applies to the comment panel checked after
                // posting.
                WriteConversationPanel write = mrWindow.GetLogicalDescendants().OfType<WriteConversationPanel>().Single();
                write.CommentTextBox.Text = "Looks fine";
                DialogDriver.Click(write.CommentButton);
                Assert.Single(mrWindow.GetLogicalDescendants().OfType<ConversationCommentPanel>());

                mrWindow.ShowReviewChangesTab();
                DialogDriver.RunPendingWork();
                ReviewChangesPanel changes = mrWindow.ReviewChangesPanel;
                Assert.Equal(new[] { "/a.txt" }, changes.FilesPanel.DiffTreeView.GetDiffs().Select(d => d.Diff.Path));

                // The tree must have built exactly one row, for /a.txt, before index 0 is
                // selected.
                Assert.Single(changes.FilesPanel.DiffTreeView.GetRealizedContainers());
                changes.FilesPanel.DiffTreeView.SelectedIndex = 0;
                DialogDriver.RunPendingWork();
                Assert.Contains(changes.DiffViewer.GetLogicalDescendants().OfType<TextEditor>(), e => e.Text == "a\nb\n");

                changes.DiffViewer.GetVisualDescendants().OfType<CodeReviewIconsBar>().Last().Logic.Click(1);
                DialogDriver.RunPendingWork();
                ReviewCommentView comment = (ReviewCommentView)
                    changes.ReviewCommentsContentView.ReviewCommentsView.CommentsPanel.Children.Single();
                comment.GetLogicalDescendants().OfType<TextEditor>().First().Text = "why b?";
                DialogDriver.Click(comment.ReplySaveButton);
                // Single needs exactly one stored comment with a Location. The conversation
                // comment posted earlier is expected not to count.
                StandInServer.ReviewCommentData stored =
                    StandInServer.Store.Load(fixture.RepSpec).ReviewComments.Single(c => c.Location != null);
                // Text "why b?" joined by a space with Location 1 gives "why b? 1", which checks
                // both fields in one assertion.
                Assert.Equal("why b? 1", stored.Text + " " + stored.Location);
                mrWindow.Close();
                window.Close();
            }
        }

        [AvaloniaFact]
        public void TheDetailsPaneOfASelectedMergeRequestNamesItsOwner()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                // The review comes from MergeRequestMoreJobsTests.CreateAsBob, and the details
                // header is then expected to show bob as its owner.
                ReviewInfo review = MergeRequestMoreJobsTests.CreateAsBob(fixture);
                PlasticWindow window = OpenWorkspaceWindow(fixture);
                window.WorkspacePanel.WorkspaceView.ShowView(ViewType.CodeReviewsView);
                DialogDriver.RunPendingWork();
                MergeRequestsView view = (MergeRequestsView)
                    window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;

                view.Table.RowSelection.Select(0);
                QueryViews.QueryViewsJobsTests.ClickToggle(view.DetailsToggleButton);
                // The header fills in after the toggle, and Owner returns null while no header
                // panel exists, so the test polls until the text is non-empty.
                DialogDriver.WaitFor(() => !string.IsNullOrEmpty(Owner(view)));

                Assert.Equal("bob", Owner(view));

                // a refresh with a filter typed keeps the selected row
                view.FilterEntry.Text = "Merge";
                // "Merge" matches the title, so the row survives the filter and can be reselected.
                view.FilterEntry.ApplyFilter();
                view.Table.RowSelection.Select(0);
                // Renaming on the server and then refreshing shows whether the refresh keeps the
                // selection. The WaitFor confirms the new title reached row 0, and the
                // null-conditional Id turns a lost selection into a failed equality rather than an
                // exception.
                StandInServer.Reviews.UpdateTitle(fixture.RepSpec, review.Id, "Merge task again");
                ((IRefreshableView)view).Refresh();
                DialogDriver.WaitFor(() => ((ReviewInfo)view.Table.Rows[0].Model).Title == "Merge task again");
                Assert.Equal(review.Id, ((ReviewInfo)view.Table.RowSelection.SelectedItem)?.Id);
                window.Close();
            }
        }

        [AvaloniaFact]
        public void AMergeRequestCreatedFromTheWorkspaceIsListedInTheOpenMergeRequestsView()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                PlasticWindow window = OpenWorkspaceWindow(fixture);
                window.WorkspacePanel.WorkspaceView.ShowView(ViewType.CodeReviewsView);
                DialogDriver.RunPendingWork();
                MergeRequestsView view = (MergeRequestsView)
                    window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                // The view must start empty, so the single row awaited after creation can only be
                // the new merge request.
                Assert.Equal(0, ((MergeRequestsList)view.GetFilterableTable()).GetUnfilteredCount());

                MergeRequestCreationData data = new MergeRequestCreationData
                {
                    SourceBranch = fixture.TaskBranch,
                    DestinationBranch = StandInServer.Repository.GetBranch(
                        StandInServer.Store.Load(fixture.RepSpec), "/main"),
                    Title = "Merge task",
                    Reviewers = new List<SEID>()
                };
                // NoWindowLauncher is passed as the window launcher, so creating the merge request
                // opens no code review window, and the test only waits for the list to reach one
                // row.
                CreateMergeRequest.Run(fixture.WkInfo, fixture.RepSpec, data,
                    window.WorkspacePanel.WorkspaceView, fixture, new NoWindowLauncher());

                DialogDriver.WaitFor(() =>
                    ((MergeRequestsList)view.GetFilterableTable()).GetUnfilteredCount() == 1);
                window.Close();
            }
        }

        /// <summary>
        /// Implements ILaunchCodeReviewWindow with an empty Show, so every launch request is
        /// dropped.
        /// </summary>
        class NoWindowLauncher : ILaunchCodeReviewWindow
        {
            void ILaunchCodeReviewWindow.Show(
                WorkspaceInfo wkInfo, RepositorySpec repSpec, ReviewInfo reviewInfo,
                RepObjectInfo repObjectInfo, bool bShowReviewChangesTab)
            {
            }
        }

        [AvaloniaFact]
        public void WithMergeRequestsOffTheCodeReviewsViewListsAReviewAndOpensIt()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                StandInServer.Reviews.Create(fixture.RepSpec, "Review task", string.Empty, ObjectType.Branch,
                    fixture.TaskBranch.Id, 1, false, MergeRequestStatus.None, new List<SEID>());
                // PlasticGuiConfig.Get() returns a configuration that outlives the test. The
                // finally block sets MergeRequestEnabled back to true even if an assertion fails,
                // so later tests see merge requests enabled.
                PlasticGuiConfig.Get().Configuration.MergeRequestEnabled = false;

                try
                {
                    PlasticWindow window = OpenWorkspaceWindow(fixture);
                    window.WorkspacePanel.WorkspaceView.ShowView(ViewType.CodeReviewsView);
                    DialogDriver.RunPendingWork();
                    // With merge requests off, the sidebar shows a CodeReviewsView, not a
                    // MergeRequestsView, yet OpenSelected still yields a MergeRequestWindow.
                    CodeReviewsView view = (CodeReviewsView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                    Assert.Equal(1, view.Table.Rows.Count);

                    view.Table.RowSelection.Select(0);
                    MergeRequestWindow mrWindow = OpenSelected(view.Table);
                    Assert.Equal("Review task", mrWindow.Title);
                    mrWindow.Close();
                    window.Close();
                }
                finally
                {
                    PlasticGuiConfig.Get().Configuration.MergeRequestEnabled = true;
                }
            }
        }

        /// <summary>
        /// Opens the workspace through a WindowHandler built with a new desktop lifetime and a
        /// fresh OpenedCodeReviewWindows, leaving its other collaborators null. It calls
        /// OpenWorkspaceInNewWindow through the LaunchWindow.IWindowHandler interface and runs
        /// pending work, so the window is populated before it is returned.
        /// </summary>
        static PlasticWindow OpenWorkspaceWindow(MergeRequestFixture fixture)
        {
            WindowHandler handler = new WindowHandler(null, new GuiHelpEvents(), null,
                new ClassicDesktopStyleApplicationLifetime(), new OpenedCodeReviewWindows());
            PlasticWindow result = (PlasticWindow)((LaunchWindow.IWindowHandler)handler)
                .OpenWorkspaceInNewWindow(fixture.WkInfo, TraceTimer.Span.Empty);
            DialogDriver.RunPendingWork();
            return result;
        }

        /// <summary>
        /// Reads the owner text from the details header panel. SingleOrDefault gives null when no
        /// header exists yet and throws when there is more than one.
        /// </summary>
        static string Owner(MergeRequestsView view)
        {
            return view.DetailsView.GetLogicalDescendants().OfType<MergeRequestDetailsHeaderPanel>()
                .Select(h => h.OwnerTextBlock.Text).SingleOrDefault();
        }

        /// <summary>
        /// A class handler on WindowOpenedEvent records any MergeRequestWindow that opens while the
        /// Ctrl+O key-down is handled and its pending work runs. Disposing the subscription at the
        /// end of the using block removes the handler, so windows opened afterwards are not
        /// captured. The result is null if no window opened.
        /// </summary>
        internal static MergeRequestWindow OpenSelected(TreeDataGrid table)
        {
            MergeRequestWindow result = null;
            using (Window.WindowOpenedEvent.AddClassHandler<MergeRequestWindow>((w, e) => result = w))
            {
                table.RaiseEvent(new KeyEventArgs
                {
                    RoutedEvent = InputElement.KeyDownEvent, Key = Key.O, KeyModifiers = KeyModifiers.Control
                });
                DialogDriver.RunPendingWork();
            }
            return result;
        }
    }
}
