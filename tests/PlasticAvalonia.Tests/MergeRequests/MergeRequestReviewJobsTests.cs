/*
 * Headless tests cover the review side of a merge request: mentions in the description, line
 * comments and the summary built from them, change requests applied in a checkin, refreshes after
 * new checkins, and navigation from the summary, the conversation and find in files. They reuse
 * the helpers of MergeRequestMoreJobsTests, so the request is created as bob and the window runs
 * as alice. OpenOnChanges checks in a.txt, and b.txt when given, on the task branch. It then opens
 * the Review changes tab on the first file. WriteLineComment and Thread reach a line's thread by
 * clicking the diff's icons bar. Asserts read both the StandInServer store and the text the diff
 * editors show.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.VisualTree;
using AvaloniaEdit;
using Xunit;

using AppUiFramework.Controls;
using AppUiFramework.Controls.RichTextBox;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary;

using DiffAvalonia.CodeReview;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow;
using PlasticAvalonia.WorkspaceWindow.FindInFiles.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Comments;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Summary;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests;

namespace PlasticAvalonia.Tests.MergeRequests
{
    /// <summary>
    /// The tests share the static StandInServer with the other tests of the "Home" collection, and
    /// xUnit runs that collection one test at a time.
    /// </summary>
    [Collection("Home")]
    public class MergeRequestReviewJobsTests
    {
        [AvaloniaFact]
        public void AnAtInTheDescriptionOffersTheServersUsersAndThePickedOneIsSaved()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                // The server's user list is loaded, extended with carol and bob, and saved again
                // before the window opens, so the mention completion can list them.
                StandInServer.ServerData server = StandInServer.Store.LoadServer("local");
                server.Users.AddRange(new[] { "carol", "bob" });
                StandInServer.Store.SaveServer("local", server);
                ReviewInfo review = MergeRequestMoreJobsTests.CreateAsBob(fixture);
                PlasticWindow window = MergeRequestMoreJobsTests.OpenWorkspaceWindow(fixture);
                MergeRequestWindow mrWindow = MergeRequestMoreJobsTests.Open(window, fixture, review);
                // The editor's template, as the program's theme gives it.
                mrWindow.Styles.Add(new StyleInclude(new System.Uri("avares://AvaloniaEdit/"))
                {
                    Source = new System.Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml")
                });
                DescriptionPanel description = mrWindow.GetLogicalDescendants().OfType<DescriptionPanel>().Single();

                // The description panel's single button starts editing and brings up the rich text
                // box.
                DialogDriver.Click(description.GetLogicalDescendants().OfType<Button>().Single());
                RichTextBox editor = description.GetLogicalDescendants().OfType<RichTextBox>().Single();
                editor.TextArea.PerformTextInput("Please look, ");
                editor.TextArea.PerformTextInput("@");
                // Pending work runs after the "@" so the completion is up before "ca" narrows it.
                DialogDriver.RunPendingWork();
                editor.TextArea.PerformTextInput("ca");
                DialogDriver.RunPendingWork();
                // Enter accepts the completion for "ca", which turns the typed "@ca" into "@carol
                // " with a trailing space.
                editor.TextArea.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
                DialogDriver.Click(description.GetLogicalDescendants().OfType<Button>().Single(
                    b => b.Content as string == PlasticLocalization.GetString(PlasticLocalization.Name.UpdateButton)));

                // The saved comment and the text the panel shows afterwards must both hold the
                // completed mention.
                Assert.Equal("Please look, @carol ", StandInServer.Store.Load(fixture.RepSpec).Reviews.Single().Comment);
                Assert.Equal("Please look, @carol ",
                    description.GetLogicalDescendants().OfType<TextBox>().Single().Text);
                mrWindow.Close();
                window.Close();
            }
        }

        [AvaloniaFact]
        public void AQuestionAndAChangeRequestFillTheSummaryAndAnsweringAndDiscardingThemEndsTheWarning()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                MergeRequestWindow mrWindow = OpenOnChanges(fixture, "a\nb\n", out PlasticWindow window);
                ReviewChangesPanel changes = mrWindow.ReviewChangesPanel;

                // Segment 1 is the question type and segment 0 the change request type, as the
                // asserts that follow show: "why b?" lands in the question list and "rename a" in
                // the change list.
                WriteLineComment(changes, 1, 1, "why b?");
                WriteLineComment(changes, 0, 0, "rename a");

                SummaryContentPanel summary = changes.SummaryContentView;
                Assert.Equal("rename a", ((CommentSummaryData.Change)summary.ChangeListView.Table.Rows[0].Model).ChangeText);
                CommentSummaryData.Question question = (CommentSummaryData.Question)summary.QuestionListView.Table.Rows[0].Model;
                // A question without an answer gives an empty AnswerText, so the join yields "why
                // b? " with its trailing space.
                Assert.Equal("why b? ", question.QuestionText + " " + question.AnswerText);
                // With one pending change request and one unanswered question, both counts in the
                // warning are 1.
                Assert.Equal(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReviewStatusPendingCommentsWarning, 1, 1), Warning(mrWindow));

                DialogDriver.Click(Thread(changes, 0).DiscardButton);
                ReviewCommentView asked = Thread(changes, 1);
                // The reply button is clicked once before the editor text is set and once after.
                // The answer the summary shows next is the text set between the two clicks.
                DialogDriver.Click(asked.ReplySaveButton);
                asked.GetLogicalDescendants().OfType<TextEditor>().First().Text = "it is needed";
                DialogDriver.Click(asked.ReplySaveButton);

                question = (CommentSummaryData.Question)summary.QuestionListView.Table.Rows[0].Model;
                Assert.Equal("why b? it is needed", question.QuestionText + " " + question.AnswerText);
                // Once the change is discarded and the question answered, choosing reviewed shows
                // no warning.
                Assert.Null(Warning(mrWindow));
                mrWindow.Close();
                window.Close();
            }
        }

        [AvaloniaFact]
        public void AChangeRequestPickedForACheckinInThePendingChangesViewShowsAppliedInTheSummary()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                MergeRequestWindow mrWindow = OpenOnChanges(fixture, "a\nb\n", out PlasticWindow window);
                WriteLineComment(mrWindow.ReviewChangesPanel, 0, 0, "rename a");

                // The first line of a.txt changes, which is what the "rename a" request asked for,
                // so the checkin can resolve it.
                File.WriteAllText(Path.Combine(fixture.WkInfo.ClientPath, "a.txt"), "x\nb\n");
                window.WorkspacePanel.WorkspaceView.ShowView(ViewType.PendingChangesView);
                PendingChangesView pending = (PendingChangesView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                // The wait lasts until the view lists the change and shows the button for
                // requested changes.
                DialogDriver.WaitFor(() => pending.Tree.Rows.Count > 0 && pending.ChangesRequestedInReviewButton.IsVisible);
                MenuFlyout menu = (MenuFlyout)pending.ChangesRequestedInReviewButton.Flyout;
                // The flyout is shown at its button before its only item is raised, as an open
                // menu would be.
                menu.ShowAt(pending.ChangesRequestedInReviewButton);
                menu.Items.OfType<MenuItem>().Single().RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                pending.CheckinSplitButton.RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));
                // The wait ends once the comments box is empty after the checkin.
                DialogDriver.WaitFor(() => pending.CommentsText.Text == string.Empty);
                DialogDriver.Click(mrWindow.HeaderPanel.RefreshButton);

                CommentSummaryData.Change change = (CommentSummaryData.Change)
                    mrWindow.ReviewChangesPanel.SummaryContentView.ChangeListView.Table.Rows[0].Model;
                Assert.Equal(CommentSummaryData.Change.Status.Applied, change.ChangeStatus);
                // The request counts as applied in the changeset the workspace now stands on,
                // which is the one the checkin just made.
                Assert.Equal(StandInServer.Workspaces.GetMetadata(fixture.WkInfo).ChangesetId, change.AppliedInChangesetId);
                Assert.Null(Warning(mrWindow));
                mrWindow.Close();
                window.Close();
            }
        }

        [AvaloniaFact]
        public void ARefreshAfterACheckinShowsTheNewRevisionAndTheCommentOpensTheNewerRevisionsPanel()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                MergeRequestWindow mrWindow = OpenOnChanges(fixture, "a\nb\n", out PlasticWindow window);
                ReviewChangesPanel changes = mrWindow.ReviewChangesPanel;
                changes.FilesPanel.DiffModeButtonGroup.SelectedSegment = 1;
                DialogDriver.RunPendingWork();
                WriteLineComment(changes, 1, 2, "why b?");

                File.WriteAllText(Path.Combine(fixture.WkInfo.ClientPath, "a.txt"), "a\nb\nc\n");
                // The checkin goes to the task branch, which the workspace is still on after
                // OpenOnChanges, and the refresh then shows a.txt at the new revision.
                StandInServer.Workspaces.Checkin(fixture.WkInfo, null, "c");
                DialogDriver.Click(mrWindow.HeaderPanel.RefreshButton);
                DialogDriver.WaitFor(() => ShownText(changes) == "a\nb\nc\n");

                SummaryContentPanel summary = changes.SummaryContentView;
                // The expand button is found by its localized tooltip.
                DialogDriver.Click(summary.GetLogicalDescendants().OfType<Button>().First(b => ToolTip.GetTip(b) as string ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.SummaryExpandTooltip)));
                // The comment row is selected first and then double-tapped, with a null source.
                summary.CommentListView.Table.RowSelection.Select(0);
                summary.CommentListView.GetVisualDescendants().OfType<TreeDataGridRow>().Single()
                    .RaiseEvent(new TappedEventArgs(InputElement.DoubleTappedEvent, null));
                // All three conditions must hold at once. The diff goes back to the revision that
                // was commented, the panel for newer revisions appears, and exactly one comment
                // thread is shown.
                DialogDriver.WaitFor(() => ShownText(changes) == "a\nb\n" &&
                    changes.GetLogicalDescendants().OfType<DiffNewerRevisionsInBranchPanel>().Any(p => p.IsEffectivelyVisible) &&
                    changes.ReviewCommentsContentView.ReviewCommentsView.CommentsPanel.Children.Count == 1);

                DiffNewerRevisionsInBranchPanel newer = changes.GetLogicalDescendants().OfType<DiffNewerRevisionsInBranchPanel>().Single();
                Assert.True(newer.IsEffectivelyVisible);
                Assert.Equal("a\nb\n", ShownText(changes));
                Assert.Equal("why b?", ((ReviewCommentView)changes.ReviewCommentsContentView.ReviewCommentsView
                    .CommentsPanel.Children.Single()).GetLogicalDescendants().OfType<TextEditor>().First().Text);

                // The second segment of the newer-revisions panel switches the diff to the
                // branch's latest revision, "a\nb\nc\n".
                newer.GetLogicalDescendants().OfType<ButtonGroup>().Single().SelectedSegment = 1;
                DialogDriver.WaitFor(() => ShownText(changes) == "a\nb\nc\n");
                mrWindow.Close();
                window.Close();
            }
        }

        [AvaloniaFact]
        public void DoubleClickingACommentOfTheSummaryShowsItsThreadFromItsOwnFileOrAnother()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                MergeRequestWindow mrWindow = OpenOnChanges(fixture, "a\nb\n", out PlasticWindow window, "c\n");
                ReviewChangesPanel changes = mrWindow.ReviewChangesPanel;
                WriteLineComment(changes, 0, 2, "about a");
                WriteLineComment(changes, 1, 2, "about b");
                SummaryContentPanel summary = changes.SummaryContentView;
                DialogDriver.Click(summary.GetLogicalDescendants().OfType<Button>().First(b => ToolTip.GetTip(b) as string ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.SummaryExpandTooltip)));

                // Here the thread is opened while its own file, a.txt, is already shown.
                OpenFromSummary(summary, "about a");
                DialogDriver.WaitFor(() => ShownComment(changes) == "about a");

                // Selecting b.txt first means the second double tap has to switch the diff back to
                // a.txt.
                changes.FilesPanel.DiffTreeView.SelectedIndex = 1;
                DialogDriver.WaitFor(() => ShownText(changes) == "c\n");
                OpenFromSummary(summary, "about b");
                DialogDriver.WaitFor(() => ShownComment(changes) == "about b");
                mrWindow.Close();
                window.Close();
            }
        }

        [AvaloniaFact]
        public void ALineCommentOfTheConversationNamesItsFileAndItsLinkOpensTheFilesDiffAtTheComment()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                MergeRequestWindow mrWindow = OpenOnChanges(fixture, "a\nb\n", out PlasticWindow window, "c\n");
                ReviewChangesPanel changes = mrWindow.ReviewChangesPanel;
                WriteLineComment(changes, 1, 2, "about b");
                changes.FilesPanel.DiffTreeView.SelectedIndex = 1;
                DialogDriver.WaitFor(() => ShownText(changes) == "c\n");
                // Tab 0 is the conversation. The comment written on the changes tab appears there
                // as a FileChangeCommentPanel.
                mrWindow.TabStripPanel.TabStrip.SelectedIndex = 0;
                DialogDriver.RunPendingWork();

                FileChangeCommentPanel comment = mrWindow.GetLogicalDescendants().OfType<FileChangeCommentPanel>().Single();
                Button link = ((Panel)comment.Expander.Header).Children.OfType<Button>().First();
                Assert.Equal("Line 2: /a.txt", ((TextBlock)link.Content).Text);
                DialogDriver.Click(link);

                DialogDriver.WaitFor(() => ShownText(changes) == "a\nb\n" && ShownComment(changes) == "about b");
                // The link switches back to the changes tab, index 1, with a.txt and the comment
                // shown.
                Assert.Equal(1, mrWindow.TabStripPanel.TabStrip.SelectedIndex);
                mrWindow.Close();
                window.Close();
            }
        }

        static void OpenFromSummary(SummaryContentPanel summary, string text)
        {
            // The row is found by the text of its comment. If the text is missing, IndexOf gives
            // -1 and the selection index becomes -1.
            summary.CommentListView.Table.RowSelection.SelectedIndex = new IndexPath(summary.CommentListView.Table.Rows
                .Select(r => ((CommentSummaryData.Comment)r.Model).CommentText).ToList().IndexOf(text));
            // The double tap is raised on the first realized row, whichever row is selected. The
            // callers' waits check that the selected comment is the one that opened.
            summary.CommentListView.GetVisualDescendants().OfType<TreeDataGridRow>().First()
                .RaiseEvent(new TappedEventArgs(InputElement.DoubleTappedEvent, null));
        }

        static string ShownComment(ReviewChangesPanel changes)
        {
            // This returns the text of the first editor in the first thread shown, or null when no
            // thread is shown.
            return changes.ReviewCommentsContentView.ReviewCommentsView.CommentsPanel.Children.OfType<ReviewCommentView>()
                .Select(v => v.GetLogicalDescendants().OfType<TextEditor>().First().Text).FirstOrDefault();
        }

        [AvaloniaFact]
        public void ACheckinOnTheBranchInThePendingChangesViewJoinsTheOpenRequestsChangesets()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                StandInServer.Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
                string file = Path.Combine(fixture.WkInfo.ClientPath, "a.txt");
                File.WriteAllText(file, "a\nb\n");
                StandInServer.Workspaces.Checkin(fixture.WkInfo, null, "b");
                // The request is created as the current client user with no reviewers, after the
                // task branch already has one checkin, so it starts with a single changeset.
                StandInServer.Reviews.Create(
                    fixture.RepSpec, "Merge task", string.Empty, ObjectType.Branch,
                    fixture.TaskBranch.Id, 1, true, MergeRequestStatus.Open, new List<SEID>());
                PlasticWindow window = MergeRequestMoreJobsTests.OpenWorkspaceWindow(fixture);
                WorkspaceView workspace = window.WorkspacePanel.WorkspaceView;
                workspace.ShowView(ViewType.CodeReviewsView);
                DialogDriver.RunPendingWork();
                MergeRequestsView requests = (MergeRequestsView)workspace.Sidebar.CurrentView;
                requests.Table.RowSelection.Select(0);
                // The request is opened from the merge requests view through its table, not
                // through the launcher that Open uses.
                MergeRequestWindow mrWindow = MergeRequestJobsTests.OpenSelected(requests.Table);
                mrWindow.ShowReviewChangesTab();
                DialogDriver.RunPendingWork();
                mrWindow.ReviewChangesPanel.FilesPanel.DiffTreeView.SelectedIndex = 0;
                DialogDriver.RunPendingWork();
                ListBox changesets = mrWindow.ReviewChangesPanel.FilesPanel.ReviewBranchPanel
                    .ReviewChangesetByChangesetModePanel.ChangesetsList;
                Assert.Single(changesets.Items);

                File.WriteAllText(file, "a\nb\nc\n");
                workspace.ShowView(ViewType.PendingChangesView);
                PendingChangesView pending = (PendingChangesView)workspace.Sidebar.CurrentView;
                // The wait lets the view finish its update and list the change before the checkin
                // is raised.
                DialogDriver.WaitFor(() => !pending.PendingChangesArea.IsUpdating && pending.Tree.Rows.Count > 0);
                pending.CommentsText.Text = "c";
                pending.CheckinSplitButton.RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));

                // The open request window picks up the new checkin on its own, with no refresh
                // clicked, as a second changeset whose comment is "c".
                DialogDriver.WaitFor(() => changesets.ItemCount == 2);
                Assert.Equal("c", ((ChangesetInfo)changesets.Items[1]).Comment);
                mrWindow.Close();
                window.Close();
            }
        }

        [AvaloniaFact]
        public void AHitOfFindInFilesOpensItsFilesDiffWithTheTextSelected()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                // The needle is only in b.txt, the second file, while the diff starts on a.txt.
                MergeRequestWindow mrWindow = OpenOnChanges(
                    fixture, "a\nb\n", out PlasticWindow window, "b\nthe needle\n");
                ReviewChangesPanel changes = mrWindow.ReviewChangesPanel;
                Assert.Equal("a\nb\n", ShownText(changes));

                DialogDriver.Click(changes.FilesPanel.FindInFilesButton);
                DialogDriver.WaitFor(() => mrWindow.OwnedWindows.OfType<FindInFilesDialog>().Any());
                FindInFilesDialog dialog = mrWindow.OwnedWindows.OfType<FindInFilesDialog>().Single();
                dialog.TextEntry.Text = "needle";
                DialogDriver.Click(dialog.FindButton);
                // Selecting the single result switches the diff to b.txt.
                DialogDriver.WaitFor(() => changes.FindInFilesResultsPanel.ResultsList.ItemCount == 1);
                changes.FindInFilesResultsPanel.ResultsList.SelectedIndex = 0;
                DialogDriver.RunPendingWork();

                TextEditor editor = changes.DiffViewer.ContentControl.Editor;
                Assert.Equal("b\nthe needle\n", editor.Text);
                Assert.Equal("needle", editor.SelectedText);
                // The selection starts on the editor's second line, line numbers there being
                // one-based, which holds "the needle".
                Assert.Equal(2, editor.Document.GetLineByOffset(editor.SelectionStart).LineNumber);
                mrWindow.Close();
                window.Close();
            }
        }

        static string ShownText(ReviewChangesPanel changes)
        {
            // The last TextEditor in logical order supplies the text, so the result follows
            // whatever that editor shows.
            return changes.DiffViewer.GetLogicalDescendants().OfType<TextEditor>().Last().Text;
        }

        // A request of bob's task branch, where a.txt got the given text (and b.txt, when given, was
        // added), open on its changes.
        static MergeRequestWindow OpenOnChanges(
            MergeRequestFixture fixture, string text, out PlasticWindow window, string bText = null)
        {
            // The workspace is left on /main/task. Later checkins in the calling tests therefore
            // add to the request's branch.
            StandInServer.Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
            File.WriteAllText(Path.Combine(fixture.WkInfo.ClientPath, "a.txt"), text);

            if (bText != null)
            {
                string b = Path.Combine(fixture.WkInfo.ClientPath, "b.txt");
                File.WriteAllText(b, bText);
                // b.txt is added before the checkin, so the single "change a" changeset includes
                // it.
                StandInServer.Workspaces.Add(fixture.WkInfo, new[] { b });
            }

            StandInServer.Workspaces.Checkin(fixture.WkInfo, null, "change a");
            ReviewInfo review = MergeRequestMoreJobsTests.CreateAsBob(fixture);
            window = MergeRequestMoreJobsTests.OpenWorkspaceWindow(fixture);
            MergeRequestWindow result = MergeRequestMoreJobsTests.Open(window, fixture, review);
            result.ShowReviewChangesTab();
            DialogDriver.RunPendingWork();
            // The first file of the diff tree, a.txt, is selected, so the callers start with its
            // diff shown.
            result.ReviewChangesPanel.FilesPanel.DiffTreeView.SelectedIndex = 0;
            DialogDriver.RunPendingWork();
            return result;
        }

        // Clicks the line in the icons bar and saves a new comment of the type's segment there.
        static void WriteLineComment(ReviewChangesPanel changes, int line, int segment, string text)
        {
            // The line is zero-based for the icons bar. The click opens a new comment there, and
            // Thread then clicks the same line again to get its view.
            changes.DiffViewer.GetVisualDescendants().OfType<CodeReviewIconsBar>().Last().Logic.Click(line);
            DialogDriver.RunPendingWork();
            ReviewCommentView comment = Thread(changes, line);
            // Segment 0 makes a change request, 1 a question and 2 a plain comment, as the summary
            // asserts in these tests show.
            comment.ChangeCommentTypePanel.ButtonGroup.SelectedSegment = segment;
            comment.GetLogicalDescendants().OfType<TextEditor>().First().Text = text;
            DialogDriver.Click(comment.ReplySaveButton);
        }

        // The first comment shown for the line, as a click on its icon shows it.
        static ReviewCommentView Thread(ReviewChangesPanel changes, int line)
        {
            // The cast throws if the first child of the comments panel is not a ReviewCommentView.
            changes.DiffViewer.GetVisualDescendants().OfType<CodeReviewIconsBar>().Last().Logic.Click(line);
            DialogDriver.RunPendingWork();
            return (ReviewCommentView)changes.ReviewCommentsContentView.ReviewCommentsView.CommentsPanel.Children.First();
        }

        // The status popup's warning when the user picks "reviewed"; null when it shows none.
        static string Warning(MergeRequestWindow mrWindow)
        {
            // Option 0 is checked first so that checking option 2 is always a change of choice,
            // and the warning is worked out again for it.
            mrWindow.ReviewStatusPopup.ButtonGroup.CheckRadioButton(0);
            mrWindow.ReviewStatusPopup.ButtonGroup.CheckRadioButton(2);
            // The warning's message is the panel's last TextBlock.
            return mrWindow.ReviewStatusPopup.WarningPanel.IsVisible ?
                mrWindow.ReviewStatusPopup.WarningPanel.GetLogicalDescendants().OfType<TextBlock>().Last().Text : null;
        }
    }
}
