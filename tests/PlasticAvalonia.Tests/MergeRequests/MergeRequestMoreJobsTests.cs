/*
 * Headless Avalonia tests drive the merge request window from start to finish and check the result
 * both in the StandInServer store and in the window's logical tree. Each test builds a
 * MergeRequestFixture inside a DialogDriver, or a WorkspaceFixture on its own. It then creates the
 * request through CreateAsBob, which leaves alice as the client user, and opens a workspace window
 * with OpenWorkspaceWindow. Last, it opens the request with Open. Those three helpers are
 * internal, and MergeRequestReviewJobsTests reuses them in the same order. Each test closes the
 * windows it opened before its fixture is disposed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

using AppUiFramework.Controls.RichTextBox;
using AppUiFramework.Theme;
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticAvalonia.Tests.Merge;
using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Tests.Workspace;
using PlasticAvalonia.WorkspaceWindow.Security;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel;

namespace PlasticAvalonia.Tests.MergeRequests
{
    /// <summary>
    /// Classes in the same xUnit collection never run in parallel, which matters because every test
    /// here changes the static StandInServer data and its client configuration.
    /// </summary>
    [Collection("Home")]
    public class MergeRequestMoreJobsTests
    {
        [AvaloniaFact]
        public void ApprovedInItsWindowTheRequestIsMergedIntoTheWorkspace()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                // The task branch gets a checkin of a.txt, and the workspace then goes back to
                // /main, so the merge later brings "task\n" into a workspace that does not have it
                // yet.
                StandInServer.Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
                File.WriteAllText(Path.Combine(fixture.WkInfo.ClientPath, "a.txt"), "task\n");
                StandInServer.Workspaces.Checkin(fixture.WkInfo, null, "task");
                StandInServer.Workspaces.SwitchToBranch(fixture.WkInfo, "/main");
                ReviewInfo review = CreateAsBob(fixture, "alice");

                PlasticWindow window = OpenWorkspaceWindow(fixture);
                MergeRequestWindow mrWindow = Open(window, fixture, review);
                // CheckBox derives from Button, so checkboxes are excluded to reach the merge
                // button of the MergeSection.
                Button merge = mrWindow.GetLogicalDescendants().OfType<MergeSection>().Single()
                    .GetLogicalDescendants().OfType<Button>().First(b => b is not CheckBox);
                // Before alice saves a review status, the merge button starts disabled.
                Assert.False(merge.IsEnabled);

                // The popup's third option is the one the assertion below shows as the approved
                // title. Saving it is what enables merge.
                mrWindow.ReviewStatusPopup.ButtonGroup.CheckRadioButton(2);
                DialogDriver.Click(mrWindow.ReviewStatusPopup.SaveButton);

                Assert.Equal(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReviewSectionApprovedTitle),
                    mrWindow.GetLogicalDescendants().OfType<ReviewSection>().Single().Title.Text);
                // Headless, the lifetime lists no windows: the merge opens a workspace window of
                // its own on the repository's workspace, as when none is open.
                PlasticWindow mergeWindow = null;
                // The class handler sees every PlasticWindow that opens while the click runs, and
                // disposing it detaches the handler right after. The last window opened is the one
                // kept.
                using (Window.WindowOpenedEvent.AddClassHandler<PlasticWindow>((w, e) => mergeWindow = w))
                    DialogDriver.Click(merge);
                MergeView view = (MergeView)mergeWindow.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                DialogDriver.Click(view.ProcessMergesButton);
                // The wait ends once the process-merges button turns disabled. After that, a.txt
                // in the workspace is read to see the merged content.
                DialogDriver.WaitFor(() => !view.ProcessMergesButton.IsEnabled);

                Assert.Equal("task\n", File.ReadAllText(Path.Combine(fixture.WkInfo.ClientPath, "a.txt")));
                // The merge is checked in by hand, and the refresh then makes the request window
                // reload from the server.
                ChangesetInfo merged = StandInServer.Workspaces.Checkin(fixture.WkInfo, null, "merge task");
                DialogDriver.Click(mrWindow.HeaderPanel.RefreshButton);

                Assert.True(mrWindow.GetLogicalDescendants().OfType<CompletedMergeRequestStatusPanel>().Single().IsVisible);
                // Exactly one timeline entry carries a changeset link, and its text is "cs:"
                // followed by the merge checkin's id, for example "cs:3" when that checkin got
                // changeset 3.
                Assert.Equal("cs:" + merged.ChangesetId, mrWindow.GetLogicalDescendants()
                    .OfType<TimelineCommentPanel>().Single(p => p.ChangesetLinkLabel != null).ChangesetLinkLabel.TextBlock.Text);
                // The window the merge opened is closed first, then the request window, then the
                // workspace window that owns it.
                mergeWindow.Close();
                mrWindow.Close();
                window.Close();
            }
        }

        /// <summary>
        /// A single test walks the comment edit and delete and the four status changes in order,
        /// because each step depends on the state the previous one left.
        /// </summary>
        [AvaloniaFact]
        public void OwnCommentIsEditedAndDeletedAndTheRequestGoesDraftOpenClosedAndReopened()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                ReviewInfo review = CreateAsBob(fixture);
                PlasticWindow window = OpenWorkspaceWindow(fixture);
                MergeRequestWindow mrWindow = Open(window, fixture, review);
                WriteConversationPanel write = mrWindow.GetLogicalDescendants().OfType<WriteConversationPanel>().Single();

                write.CommentTextBox.Text = "Why a new class?";
                DialogDriver.Click(write.CommentButton);
                // The Edit action swaps the comment into an EditCommentPanel, whose rich text box
                // is filled next.
                ClickAction(mrWindow, PlasticLocalization.Name.EditButton);
                ConversationCommentPanel comment = mrWindow.GetLogicalDescendants().OfType<ConversationCommentPanel>().Single();
                comment.GetLogicalDescendants().OfType<EditCommentPanel>().Single()
                    .GetLogicalDescendants().OfType<RichTextBox>().Single().Text = "Why a class?";
                // The Save button is picked by its localized content, because the comment panel
                // holds other buttons too.
                DialogDriver.Click(comment.GetLogicalDescendants().OfType<Button>().Single(
                    b => b.Content as string == PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton)));
                // The edit is checked on a fresh load of the store, not on the window, so it
                // proves the text reached the server.
                Assert.Equal("Why a class?", StandInServer.Store.Load(fixture.RepSpec).ReviewComments.Single().Text);

                ClickAction(mrWindow, PlasticLocalization.Name.Deletelabel);
                // After the delete, the store and the conversation both hold no comment.
                Assert.Empty(StandInServer.Store.Load(fixture.RepSpec).ReviewComments);
                Assert.Empty(mrWindow.GetLogicalDescendants().OfType<ConversationCommentPanel>());

                // The menu item's Click is raised straight away without opening its menu, and
                // RunPendingWork lets the status change finish before the store is read.
                write.ConvertToDraftMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                DialogDriver.RunPendingWork();
                Assert.Equal(MergeRequestStatus.Draft, Load(fixture, review).MergeRequestStatus);
                // Draft goes back to open here; the status is not asserted until after the close
                // that follows.
                write.MarkAsOpenSplitButton.RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));
                DialogDriver.RunPendingWork();
                write.CloseMergeRequestSplitButton.RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));
                DialogDriver.RunPendingWork();
                Assert.Equal(MergeRequestStatus.Closed, Load(fixture, review).MergeRequestStatus);
                DialogDriver.Click(write.ReopenMergeRequestButton);

                Assert.Equal(MergeRequestStatus.Open, Load(fixture, review).MergeRequestStatus);
                // The deleted comment leaves no entry in the timeline. Bob's opening entry is
                // followed by one entry per status change, four in all, in the order shown.
                Assert.Equal(
                    new[] { "bob opened the merge request", "alice marked the merge request as not ready",
                        "alice marked the merge request as ready", "alice blocked the merge request",
                        "alice marked the merge request as not ready" },
                    Timeline(mrWindow));
                mrWindow.Close();
                window.Close();
            }
        }

        /// <summary>
        /// The comment box stays empty throughout, so the close must not enable the comment button.
        /// </summary>
        [AvaloniaFact]
        public void AfterAStatusChangeWithAnEmptyBoxTheCommentButtonStaysDisabled()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                ReviewInfo review = CreateAsBob(fixture);
                PlasticWindow window = OpenWorkspaceWindow(fixture);
                MergeRequestWindow mrWindow = Open(window, fixture, review);
                WriteConversationPanel write = mrWindow.GetLogicalDescendants().OfType<WriteConversationPanel>().Single();

                write.CloseMergeRequestSplitButton.RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));
                // The reopen button turns visible once the close has taken effect, which is the
                // signal that the status change finished.
                DialogDriver.WaitFor(() => write.ReopenMergeRequestButton.IsVisible);

                Assert.False(write.CommentButton.IsEnabled);
                mrWindow.Close();
                window.Close();
            }
        }

        [AvaloniaFact]
        public void ReviewersAreAddedAskedAgainAndRemovedFromTheWindow()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                ReviewInfo review = CreateAsBob(fixture, "carol");
                // Carol's review starts approved, so re-requesting it later has a visible effect:
                // it goes back to Pending.
                StandInServer.Reviews.SetReviewerStatus(fixture.RepSpec, review.Id, "carol", CodeReviewStatus.Approved, null);
                PlasticWindow window = OpenWorkspaceWindow(fixture);
                MergeRequestWindow mrWindow = Open(window, fixture, review);
                ReviewersPanel reviewers = mrWindow.GetLogicalDescendants().OfType<ReviewersPanel>().Single();

                // The answer is posted before the click because the click opens the user picker
                // modally and blocks until it closes. The posted work then runs inside that modal
                // loop.
                AnswerUserPicker(mrWindow, "alice", 0);
                DialogDriver.Click(reviewers.AddReviewerButton);
                DialogDriver.WaitFor(() => Rows(reviewers).Count == 2);
                // The new reviewer is appended after the existing one.
                Assert.Equal(new[] { "carol", "alice" }, Rows(reviewers).Select(r => r.Reviewer.Data));

                // The first row is carol's. Re-requesting her review is confirmed on the server,
                // where her status goes back to Pending.
                DialogDriver.Click(Rows(reviewers).First().ReRequestReviewButton);
                DialogDriver.WaitFor(() => Load(fixture, review).Reviewers.First().Status == CodeReviewStatus.Pending);
                Assert.Equal(CodeReviewStatus.Pending, Load(fixture, review).Reviewers.First().Status);
                DialogDriver.Click(Rows(reviewers).First().DeleteButton);
                // Both conditions are awaited together, so the table and the timeline have both
                // caught up with the delete before the asserts run.
                DialogDriver.WaitFor(() => Rows(reviewers).Count == 1 && Timeline(mrWindow).Count == 5);

                Assert.Equal(new[] { "alice" }, Load(fixture, review).Reviewers.Select(r => r.Reviewer.Data));
                Assert.Equal(new[] { "alice" }, Rows(reviewers).Select(r => r.Reviewer.Data));
                // Alice's two actions appear as the last two entries, after bob's opening and
                // carol's approval.
                Assert.Equal(
                    new[] { "bob opened the merge request", "bob requested a review from carol",
                        "carol set the review status to approved", "alice requested a review from themselves",
                        "alice requested a review from carol" },
                    Timeline(mrWindow));
                mrWindow.Close();
                window.Close();
            }
        }

        [AvaloniaFact]
        public void TheCreateDialogOfABranchWithAnOpenRequestClosesIt()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // A request is created straight through the server, already open on /main/task, so
                // the create dialog finds an existing request for the branch.
                BranchInfo task = StandInServer.Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                ReviewInfo review = StandInServer.Reviews.Create(
                    fixture.RepSpec, "Merge task", string.Empty, ObjectType.Branch, task.Id,
                    Plastic.API.GetBranchInfo(fixture.RepSpec, "/main").Id, true, MergeRequestStatus.Open,
                    new List<SEID>());
                PlasticWindow window = MergeViewJobTests.OpenWorkspace(fixture, ViewType.BranchesView);
                // The fixture closes the workspace window when it is disposed, so only the dialog
                // is closed by hand at the end.
                fixture.CloseOnDispose(window);
                BranchesView view = (BranchesView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                view.Table.RowSelection.Select(new IndexPath(1));

                view.CreateMergeRequest();
                DialogDriver.WaitFor(() => window.OwnedWindows.OfType<CreateMergeRequestDialog>().Any());
                CreateMergeRequestDialog dialog = window.OwnedWindows.OfType<CreateMergeRequestDialog>().Single();
                // Create stays disabled while the panel for the existing open request is shown.
                DialogDriver.WaitFor(() => dialog.ExistingMergeRequestPanel.IsVisible);
                SplitButton create = dialog.GetLogicalDescendants().OfType<SplitButton>().First();
                Assert.False(create.IsEnabled);

                // The confirmation that closing asks for is answered positively through the
                // fixture.
                fixture.QuestionAnswer = GuiMessage.GuiMessageResponseButton.Positive;
                dialog.ExistingMergeRequestPanel.CloseMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                DialogDriver.RunPendingWork();

                Assert.Equal(MergeRequestStatus.Closed, StandInServer.Store.Load(fixture.RepSpec).Reviews.Single().MergeRequestStatus);
                // Once the existing request is closed, the dialog enables its create button again.
                Assert.True(create.IsEnabled);
                dialog.Close();
            }
        }

        [AvaloniaFact]
        public void TheWindowSubscribesTheUserAndSetsAnAttributeOfTheBranch()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                // The attribute type has to exist before the window opens, so the apply dialog can
                // list it at index 0.
                StandInServer.Repository.CreateAttributeType(fixture.RepSpec, "status", null);
                ReviewInfo review = CreateAsBob(fixture);
                PlasticWindow window = OpenWorkspaceWindow(fixture);
                MergeRequestWindow mrWindow = Open(window, fixture, review);

                DialogDriver.Click(mrWindow.GetLogicalDescendants().OfType<EmailSubscriptionStatusPanel>().Single()
                    .GetLogicalDescendants().OfType<Button>().Single(b => b.Content as string ==
                        PlasticLocalization.GetString(PlasticLocalization.Name.Subscribe)));
                // The subscription is recorded for alice, the client user CreateAsBob leaves
                // configured.
                Assert.NotNull(StandInServer.Reviews.GetSubscription(fixture.RepSpec, review.Id, "alice"));

                DialogDriver.Click(mrWindow.GetLogicalDescendants().OfType<RepObjectAttributesPanel>().Single()
                    .GetLogicalDescendants().OfType<Button>().Single(b => b.Content as string ==
                        PlasticLocalization.GetString(PlasticLocalization.Name.AttributeAddButton)));
                DialogDriver.WaitFor(() => mrWindow.OwnedWindows.OfType<ApplyAttributeDialog>().Any());
                ApplyAttributeDialog dialog = mrWindow.OwnedWindows.OfType<ApplyAttributeDialog>().Single();
                // Pending work runs before the combo box is set, so the dialog's attribute list is
                // loaded first.
                DialogDriver.RunPendingWork();
                dialog.AttributesComboBox.SelectedIndex = 0;
                dialog.ValueEntry.Text = "ready";
                DialogDriver.Click(dialog.OkButton);
                DialogDriver.RunPendingWork();

                // The value lands on the request's task branch, and the window's attributes panel
                // shows it too.
                Assert.Equal("ready", Plastic.API.GetAttributeRealizations(fixture.RepSpec, fixture.TaskBranch.Id).Single().Value);
                Assert.Contains(mrWindow.GetLogicalDescendants().OfType<RepObjectAttributesPanel>().Single()
                    .GetLogicalDescendants().OfType<AttributePanel>(), a => a.ValueField.Text == "ready");
                mrWindow.Close();
                window.Close();
            }
        }

        /// <summary>
        /// Single throws unless the conversation has exactly one comment panel and that panel has
        /// exactly one actions button. The menu item whose header matches the localized action name
        /// gets its Click raised without the flyout being opened, and pending work then runs.
        /// </summary>
        static void ClickAction(MergeRequestWindow mrWindow, PlasticLocalization.Name action)
        {
            CommentActionsButton actions = mrWindow.GetLogicalDescendants().OfType<ConversationCommentPanel>().Single()
                .GetLogicalDescendants().OfType<CommentActionsButton>().Single();
            ((MenuFlyout)actions.GetLogicalDescendants().OfType<AppUiFramework.Controls.DropDownButton>().Single().Flyout)
                .Items.OfType<MenuItem>().Single(m => m.Header as string == PlasticLocalization.GetString(action))
                .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            DialogDriver.RunPendingWork();
        }

        // The timeline's sentences, without the time each ends with.
        static List<string> Timeline(MergeRequestWindow mrWindow)
        {
            // The last Run of each label is dropped and the rest are joined with no separator, so
            // the spacing of the sentence comes from the runs themselves.
            return mrWindow.GetLogicalDescendants().OfType<TimelineCommentPanel>()
                .Select(p => string.Concat(p.CommentLabel.Inlines.OfType<Run>().SkipLast(1).Select(r => r.Text)))
                .ToList();
        }

        static List<ReviewersPanel.ReviewerPanel> Rows(ReviewersPanel reviewers)
        {
            return reviewers.GetLogicalDescendants().OfType<ReviewersPanel.ReviewerPanel>().ToList();
        }

        // Picks the user in the user picker the window opens, from inside its modal loop.
        static void AnswerUserPicker(Window owner, string user, int tries)
        {
            // The lookup is posted at Background priority, so it runs once the modal loop is idle.
            // If the dialog is not owned yet, it posts itself again, up to 200 retries, and then
            // gives up without selecting anyone.
            Dispatcher.UIThread.Post(() =>
            {
                SelectUserGroupDialog dialog = owner.OwnedWindows.OfType<SelectUserGroupDialog>().FirstOrDefault();

                if (dialog == null)
                {
                    if (tries < 200)
                        AnswerUserPicker(owner, user, tries + 1);
                    return;
                }

                ((SelectUserGroupPopupItem.IItemActions)dialog.GetLogicalDescendants()
                    .OfType<SelectUserGroupPopup>().Single()).ToggleUser(new SecurityMember(user, false), true);
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// The request is read again from the store on every call, so callers see the server's
        /// current status and reviewers rather than the stale ReviewInfo they hold.
        /// </summary>
        static ReviewInfo Load(MergeRequestFixture fixture, ReviewInfo review)
        {
            return StandInServer.Store.Load(fixture.RepSpec).Reviews.Single(r => r.Id == review.Id);
        }

        /// <summary>
        /// The creator is whichever user the client configuration names at creation time, so the
        /// configuration is set to bob for the create call and set back to alice afterwards. Every
        /// later action in a test is then alice's, as the timelines show.
        /// </summary>
        internal static ReviewInfo CreateAsBob(MergeRequestFixture fixture, params string[] reviewers)
        {
            StandInServer.ClientConfiguration.Configure("local", "bob");
            ReviewInfo result = StandInServer.Reviews.Create(
                fixture.RepSpec, "Merge task", string.Empty, ObjectType.Branch,
                fixture.TaskBranch.Id, 1, true, MergeRequestStatus.Open,
                reviewers.Select(r => new SEID(r)).ToList());
            StandInServer.ClientConfiguration.Configure("local", "alice");
            return result;
        }

        /// <summary>
        /// A WindowHandler is built with a new desktop lifetime and a new registry of opened review
        /// windows. It opens the fixture's workspace in a window of its own, and pending work runs
        /// so the window has loaded before it is returned.
        /// </summary>
        internal static PlasticWindow OpenWorkspaceWindow(MergeRequestFixture fixture)
        {
            WindowHandler handler = new WindowHandler(null, new GuiHelpEvents(), null,
                new ClassicDesktopStyleApplicationLifetime(), new OpenedCodeReviewWindows());
            PlasticWindow result = (PlasticWindow)((LaunchWindow.IWindowHandler)handler)
                .OpenWorkspaceInNewWindow(fixture.WkInfo, TraceTimer.Span.Empty);
            DialogDriver.RunPendingWork();
            return result;
        }

        /// <summary>
        /// The MergeRequestWindow the launcher shows is captured through a class handler, which is
        /// attached only while Show and its pending work run. The result is null if no such window
        /// opened in that time.
        /// </summary>
        internal static MergeRequestWindow Open(PlasticWindow window, MergeRequestFixture fixture, ReviewInfo review)
        {
            ILaunchCodeReviewWindow launcher = MergeRequestWindowLauncher.Create(
                window.WorkspacePanel.WorkspaceView, null, null, null, window,
                new GuiHelpEvents(), new OpenedCodeReviewWindows());
            MergeRequestWindow result = null;
            using (Window.WindowOpenedEvent.AddClassHandler<MergeRequestWindow>((w, e) => result = w))
            {
                launcher.Show(fixture.WkInfo, fixture.RepSpec, review, fixture.TaskBranch, false);
                DialogDriver.RunPendingWork();
            }
            return result;
        }
    }
}
