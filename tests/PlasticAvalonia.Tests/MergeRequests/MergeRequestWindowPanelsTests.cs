/*
 * Headless Avalonia tests that build a reduced merge request window, drive its panels through
 * clicks and typed text, and then read StandInServer's store to check what was persisted. Each
 * test creates a fixture and a review on the server, then shows a ReviewWindow. Before asserting,
 * it calls DialogDriver.RunPendingWork or WaitFor so that queued UI work has finished.
 * ReviewWindow implements IMergeRequestWindow, so CodeReviewOperations pushes its results into it.
 * The window forwards them to its panels or keeps them in fields that the tests inspect.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using AppUiFramework.Controls.RichTextBox;
using Codice.CM.Client.Differences.CodeReview;
using Codice.CM.Common;
using Codice.Client.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary;
using PlasticGui.WorkspaceWindow.Security;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Header;

namespace PlasticAvalonia.Tests.MergeRequests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another rather than in parallel, which matters
    /// here because every test goes through the static StandInServer and Plastic.API.
    /// </summary>
    [Collection("Home")]
    public class MergeRequestWindowPanelsTests
    {
        /// <summary>
        /// AvaloniaFact runs the test on the headless Avalonia dispatcher, so controls can be
        /// created and shown without a real display.
        /// </summary>
        [AvaloniaFact]
        public void TitleReviewersAndOwnReviewStatusAreChangedOnTheServer()
        {
            // The driver is disposed at the end of the using block, after the window has been
            // closed.
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                // The review starts Open with exactly two reviewers, alice and carol; the expected
                // reviewer lists below start from these two names.
                ReviewInfo review = StandInServer.Reviews.Create(
                    fixture.RepSpec, "Merge task", string.Empty, ObjectType.Branch,
                    fixture.TaskBranch.Id, 1, true, MergeRequestStatus.Open,
                    new List<SEID> { new SEID("alice"), new SEID("carol") });

                // The ReviewWindow constructor already calls LoadReview, and RunPendingWork lets
                // that load reach the panels before the first assert.
                ReviewWindow window = new ReviewWindow(fixture, review);
                window.Show();
                DialogDriver.RunPendingWork();

                Assert.Equal(new[] { "alice", "carol" }, window.ReviewerRows().Select(r => r.Reviewer.Data));
                // The status button is enabled once the load has told the StatusPanel the current
                // reviewer's status.
                Assert.True(window.StatusPanel.Button.IsEnabled);

                // The added reviewer comes from ReviewWindow.AskForUser, which answers dave, so
                // after carol is removed the rows are expected to be alice then dave.
                DialogDriver.Click(window.ReviewersPanel.AddReviewerButton);
                // The Click event is raised on carol's delete button directly; Single also fails
                // the test if carol appears in more than one row.
                window.ReviewerRows().Single(r => r.Reviewer.Data == "carol").DeleteButton
                    .RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
                // Both reviewer changes must settle before the rows are read again.
                DialogDriver.RunPendingWork();

                Assert.Equal(new[] { "alice", "dave" }, window.ReviewerRows().Select(r => r.Reviewer.Data));

                ReviewStatusPopup popup = window.StatusPanel.ReviewStatusPopup;
                // Radio button index 1 is the option that the asserts below expect to be stored as
                // Rejected.
                popup.ButtonGroup.CheckRadioButton(1);
                popup.CommentTextBox.Text = "Please split the class";
                DialogDriver.Click(popup.SaveButton);

                // Load reads the review back from the store, so these asserts check what was
                // persisted and not what the panels show.
                ReviewInfo stored = Load(fixture, review.Id);
                Assert.Equal(CodeReviewStatus.Rejected, stored.Reviewers.Single(r => r.Reviewer.Data == "alice").Status);
                // The review's overall StatusId is expected to become Rejected as well, not only
                // alice's own entry.
                Assert.Equal((int)CodeReviewStatus.Rejected, stored.StatusId);
                // Single requires the saved status comment to be the only review comment in the
                // store at this point.
                Assert.Equal("Please split the class",
                    StandInServer.Store.Load(fixture.RepSpec).ReviewComments.Single().Text);
                // The reviewers are reloaded from the server once the status is saved.
                DialogDriver.WaitFor(() => window.ReviewerRows().Single(r => r.Reviewer.Data == "alice").ReRequestReviewButton.IsVisible);
                Assert.True(window.ReviewerRows().Single(r => r.Reviewer.Data == "alice").ReRequestReviewButton.IsVisible);

                // The title's edit button is found as the first Button whose content is an Image
                // rather than text.
                DialogDriver.Click(window.TitlePanel.GetLogicalDescendants().OfType<Button>().First(
                    b => b.Content is Image));
                // In edit mode the title panel is expected to hold exactly one TextBox, which
                // receives the new title.
                window.TitlePanel.GetLogicalDescendants().OfType<TextBox>().Single().Text = "Merge the task";
                // The save button is matched by its localized caption, so the test follows
                // whatever language PlasticLocalization returns.
                DialogDriver.Click(window.TitlePanel.GetLogicalDescendants().OfType<Button>().Single(
                    b => b.Content as string == PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton)));

                // The new title must reach both the stored review and the window's own Title; the
                // window was handed to TitlePanel in the constructor.
                Assert.Equal("Merge the task", Load(fixture, review.Id).Title);
                Assert.Equal("Merge the task", window.Title);
                window.Close();
            }
        }

        [AvaloniaFact]
        public void AnApprovedMergeRequestIsMergedIntoItsDestinationAndItsBranchHiddenAfterwards()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                // This review has carol as its only reviewer, so her approval alone decides
                // whether merging is allowed.
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                ReviewInfo review = StandInServer.Reviews.Create(
                    fixture.RepSpec, "Merge task", string.Empty, ObjectType.Branch,
                    fixture.TaskBranch.Id, 1, true, MergeRequestStatus.Open,
                    new List<SEID> { new SEID("carol") });

                ReviewWindow window = new ReviewWindow(fixture, review);
                window.Show();
                DialogDriver.RunPendingWork();

                // SetReviewInfo feeds MergeSection.SetApproved from MergeRequestHealth.IsApproved,
                // and with carol still pending the merge button stays disabled.
                Assert.False(window.MergeButton().IsEnabled);

                // Carol's approval is written straight to the server, so LoadReview has to run
                // again before the window can see it.
                StandInServer.Reviews.SetReviewerStatus(
                    fixture.RepSpec, review.Id, "carol", CodeReviewStatus.Approved, null);
                window.Operations.LoadReview();
                DialogDriver.RunPendingWork();

                // Clicking merge ends in ILaunchMergeTo.InWorkspace, which records the source and
                // destination branch names in that order.
                DialogDriver.Click(window.MergeButton());
                Assert.Equal(new[] { "/main/task", "/main" }, window.LaunchedMerge);

                // The merged status is set through Plastic.API rather than the UI, and the reload
                // then sends it to SetMergeInfo.
                Plastic.API.EditMergeRequestStatus(fixture.RepSpec, review.Id, MergeRequestStatus.Merged, 2);
                window.Operations.LoadReview();
                DialogDriver.RunPendingWork();

                // SetMergeInfo shows CompletedPanel only for Merged or Closed, so it becomes
                // visible after this reload.
                Assert.True(window.CompletedPanel.IsVisible);
                DialogDriver.Click(window.CompletedPanel.HideBranchButton);

                // Hiding the branch is checked on the stored task branch, and the panel's button
                // is then expected to disappear.
                Assert.True(StandInServer.Store.Load(fixture.RepSpec).Branches.Single(
                    b => b.Id == fixture.TaskBranch.Id).IsHidden);
                Assert.False(window.CompletedPanel.HideBranchButton.IsVisible);
                window.Close();
            }
        }

        [AvaloniaFact]
        public void TheDescriptionIsWrittenSavedAndShown()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                ReviewInfo review = StandInServer.Reviews.Create(
                    fixture.RepSpec, "Merge task", string.Empty, ObjectType.Branch,
                    fixture.TaskBranch.Id, 1, true, MergeRequestStatus.Open, new List<SEID>());

                ReviewWindow window = new ReviewWindow(fixture, review);
                window.Show();
                DialogDriver.RunPendingWork();

                // DescriptionButton picks the visible button with the header caption, which opens
                // the description editor.
                DialogDriver.Click(DescriptionButton(window, PlasticLocalization.Name.DescriptionPanelHeader));
                RichTextBox editor = window.DescriptionPanel.GetLogicalDescendants().OfType<RichTextBox>().Single();
                // The text carries an @ mention, and the editor is one of the controls built with
                // this window as its user provider.
                editor.Text = "Adds the task. @bob please look";
                // Update saves the text; the asserts below expect it in the review's Comment field
                // and in a visible read-only TextBox.
                DialogDriver.Click(DescriptionButton(window, PlasticLocalization.Name.UpdateButton));

                Assert.Equal("Adds the task. @bob please look", Load(fixture, review.Id).Comment);
                Assert.Contains(window.DescriptionPanel.GetLogicalDescendants().OfType<TextBox>(),
                    t => t.Text == "Adds the task. @bob please look" && t.IsEffectivelyVisible);
                // Users is filled by SetAllAvailableUsers during the load, sorted by name, and
                // alice is expected among them.
                Assert.Contains("alice", window.Users);
                window.Close();
            }
        }

        [AvaloniaFact]
        public void CommentsAreWrittenRepliedEditedDeletedAndTheRequestClosed()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                ReviewInfo review = StandInServer.Reviews.Create(
                    fixture.RepSpec, "Merge task", string.Empty, ObjectType.Branch,
                    fixture.TaskBranch.Id, 1, true, MergeRequestStatus.Open, new List<SEID>());

                ReviewWindow window = new ReviewWindow(fixture, review);
                window.Show();
                DialogDriver.RunPendingWork();

                // A top-level comment is posted from the write panel, which clears its text box
                // once the comment is sent.
                window.WritePanel.CommentTextBox.Text = "Why a new class?";
                DialogDriver.Click(window.WritePanel.CommentButton);

                Assert.Equal(string.Empty, window.WritePanel.CommentTextBox.Text);
                // ShowConversation rebuilds CommentsPanel after the post, so the test waits until
                // a reply panel exists; Single then requires exactly one thread.
                DialogDriver.WaitFor(() => window.CommentsPanel.GetLogicalDescendants().OfType<WriteReplyPanel>().Any());
                WriteReplyPanel replyPanel = window.CommentsPanel.GetLogicalDescendants().OfType<WriteReplyPanel>().Single();
                replyPanel.TextBox.Text = "It keeps the merge apart";
                DialogDriver.Click(replyPanel.ReplyButton);
                // The reply is shown inside a RepliesExpander under the thread, which appears only
                // after the reload.
                DialogDriver.WaitFor(() => window.CommentsPanel.GetLogicalDescendants().OfType<RepliesExpander>().Any());

                EditableCommentPanel reply = window.CommentsPanel.GetLogicalDescendants()
                    .OfType<RepliesExpander>().Single()
                    .GetLogicalDescendants().OfType<EditableCommentPanel>().Single();
                // EnterEditMode swaps the reply's text for a RichTextBox editor, and its Save
                // button is again matched by localized caption.
                reply.EnterEditMode();
                reply.GetLogicalDescendants().OfType<RichTextBox>().Single().Text = "It keeps the merge on its own";
                DialogDriver.Click(reply.GetLogicalDescendants().OfType<Button>().Single(
                    b => b.Content as string == PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton)));

                // The edit is saved in the background, so the test waits on the store until the
                // new text shows up.
                DialogDriver.WaitFor(() => StandInServer.Store.Load(fixture.RepSpec).ReviewComments
                    .Any(c => c.Text == "It keeps the merge on its own"));
                List<StandInServer.ReviewCommentData> stored = StandInServer.Store.Load(fixture.RepSpec).ReviewComments;
                // The reply is the only stored comment with a nonzero ParentId, and that ParentId
                // must equal the top comment's Id.
                Assert.Equal("It keeps the merge on its own", stored.Single(c => c.ParentId != 0).Text);
                Assert.Equal(stored.Single(c => c.ParentId == 0).Id, stored.Single(c => c.ParentId != 0).ParentId);

                CommentActionsButton replyActions = window.CommentsPanel.GetLogicalDescendants()
                    .OfType<RepliesExpander>().Single()
                    .GetLogicalDescendants().OfType<CommentActionsButton>().Single();
                // The delete entry sits in the MenuFlyout of the reply's drop-down actions button
                // and is found by its localized label.
                MenuItem delete = ((MenuFlyout)replyActions.GetLogicalDescendants()
                    .OfType<AppUiFramework.Controls.DropDownButton>().Single().Flyout)
                    .Items.OfType<MenuItem>().Single(
                        m => m.Header as string == PlasticLocalization.GetString(PlasticLocalization.Name.Deletelabel));
                delete.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(MenuItem.ClickEvent));
                DialogDriver.RunPendingWork();

                // After the delete only the top comment remains, and the thread no longer shows a
                // replies expander.
                Assert.Single(StandInServer.Store.Load(fixture.RepSpec).ReviewComments);
                Assert.Empty(window.CommentsPanel.GetLogicalDescendants().OfType<RepliesExpander>());

                // Closing through the split button with text in the box is expected to store that
                // text as a second comment and set the status to Closed.
                window.WritePanel.CommentTextBox.Text = "Done in another branch";
                window.WritePanel.CloseMergeRequestSplitButton.RaiseEvent(
                    new Avalonia.Interactivity.RoutedEventArgs(SplitButton.ClickEvent));
                DialogDriver.RunPendingWork();

                Assert.Equal(MergeRequestStatus.Closed, Load(fixture, review.Id).MergeRequestStatus);
                Assert.Equal(2, StandInServer.Store.Load(fixture.RepSpec).ReviewComments.Count);
                // SetMergeInfo passes the Closed status to the write panel, which then offers the
                // reopen button.
                Assert.True(window.WritePanel.ReopenMergeRequestButton.IsVisible);
                window.Close();
            }
        }

        /// <summary>
        /// Returns the first button in the description panel whose caption matches the localized
        /// text; IsEffectivelyVisible skips a same-captioned button that is hidden by its own or an
        /// ancestor's visibility.
        /// </summary>
        static Button DescriptionButton(ReviewWindow window, PlasticLocalization.Name text)
        {
            return window.DescriptionPanel.GetLogicalDescendants().OfType<Button>().First(
                b => b.Content as string == PlasticLocalization.GetString(text) && b.IsEffectivelyVisible);
        }

        [AvaloniaFact]
        public void LineCommentsAreWrittenOnTheShownRevisionAndThreadedWithTheirReplies()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                ReviewInfo review = StandInServer.Reviews.Create(
                    fixture.RepSpec, "Merge task", string.Empty, ObjectType.Branch,
                    fixture.TaskBranch.Id, 1, true, MergeRequestStatus.Open, new List<SEID>());

                ReviewWindow window = new ReviewWindow(fixture, review);
                window.Show();
                DialogDriver.RunPendingWork();

                // The shown revision of /a.txt is read from the store, and new line comments are
                // expected to attach to its Id.
                RevisionInfo revision = StandInServer.Revisions.Get(
                    StandInServer.Store.Load(fixture.RepSpec), 1, "/a.txt");
                DiffViewEntry entry = new DiffViewEntry(fixture.RepSpec, "/a.txt", null, revision);

                ((IUpdateReviewCommentsOperations)window.Operations).UpdateReviewComments(entry);
                // UpdateReviewComments for a file without comments calls ShowNoCommentsForFile,
                // which sets NoComments to "file".
                DialogDriver.RunPendingWork();
                Assert.Equal("file", window.NoComments);

                ((ICodeReviewIconsBarListener)window.Operations).OnLineClicked(2);
                Assert.Equal(0, window.LineComments.Single().Comment.Id);

                ((IReviewCommentOperations)window.Operations).AddComment(
                    "Why this name?", CodeReviewCommentType.Question, fixture);
                DialogDriver.RunPendingWork();

                CodeReviewCommentInfo question = window.LineComments.Single().Comment;
                Assert.Equal(new[] { 2 }, window.Icons.Lines);
                Assert.Equal(CodeReviewIconType.Question, window.Icons.GetIcons(2).Single().Type);
                Assert.Equal(revision.Id, question.RevisionId);
                Assert.Equal("Why this name?", window.Summary.Questions.Single().QuestionText);
                // The question is counted as pending until it gets a reply.
                Assert.Equal(1, window.PendingQuestions);

                ((IReviewCommentOperations)window.Operations).ReplyComment(
                    question, "It reads better", CodeReviewCommentType.Comment, fixture);
                DialogDriver.RunPendingWork();

                // Threads are listed with their indent level: the question at 0 and the reply
                // under it at 1.
                Assert.Equal(
                    new[] { "0 Why this name?", "1 It reads better" },
                    window.LineComments.Select(c => c.Indent + " " + c.Comment.Comment));
                Assert.Equal("It reads better", window.Summary.Questions.Single().AnswerText);
                // Once answered, the summary holds the answer text and the pending question count
                // drops to zero.
                Assert.Equal(0, window.PendingQuestions);
                // The fixture was passed to AddComment and ReplyComment, and its Error staying
                // null is checked as well.
                Assert.Null(fixture.Error);
                window.Close();
            }
        }

        /// <summary>
        /// Reads the review with the given id from the store; Single throws unless exactly one
        /// review has that id.
        /// </summary>
        static ReviewInfo Load(MergeRequestFixture fixture, long reviewId)
        {
            return StandInServer.Store.Load(fixture.RepSpec).Reviews.Single(r => r.Id == reviewId);
        }

        /// <summary>
        /// Joins the header, reviewers and status panels to the review operations the way the merge
        /// request window does; the user picker answers "dave".
        /// </summary>
        class ReviewWindow : Window, IMergeRequestWindow, MergeSection.ILaunchMergeTo,
            UsersCompletionPopup.IDataProvider
        {
            /// <summary>
            /// The panel fields are public to the tests so they can find controls in them and click
            /// them directly.
            /// </summary>
            internal DescriptionPanel DescriptionPanel;
            internal WriteConversationPanel WritePanel;
            internal StackPanel CommentsPanel = new StackPanel();
            /// <summary>
            /// Holds the same CodeReviewOperations instance as Operations; ShowConversation passes
            /// it to each comment panel it builds.
            /// </summary>
            CodeReviewOperations mOperations;
            /// <summary>
            /// Null until SetAllAvailableUsers runs during a load; afterwards the user names sorted
            /// by ordinal-insensitive default ordering.
            /// </summary>
            internal IList<string> Users;
            internal CodeReviewOperations Operations;
            internal ReviewersPanel ReviewersPanel;
            internal StatusPanel StatusPanel;
            internal TitlePanel TitlePanel;
            internal MergeSection MergeSection;
            internal ConflictsSection ConflictsSection;
            internal CompletedMergeRequestStatusPanel CompletedPanel;
            /// <summary>
            /// Null until a merge is launched, then holds the source and destination branch names.
            /// </summary>
            internal string[] LaunchedMerge;

            /// <summary>
            /// Initialize and LoadReview come last because the IMergeRequestWindow callbacks write
            /// to the panel fields, which must already be assigned.
            /// </summary>
            internal ReviewWindow(MergeRequestFixture fixture, ReviewInfo review)
            {
                // The operations object reports back to this window, and the fixture is handed in
                // as well.
                CodeReviewOperations operations = new CodeReviewOperations(
                    new GuiHelpEvents(), this, fixture, new PlasticGuiMessage(this));

                TitlePanel = new TitlePanel(
                    fixture.RepSpec, review.Id, true, review.Title, operations,
                    null, null, this, new GuiHelpEvents());
                ReviewersPanel = new ReviewersPanel(operations, operations);
                StatusPanel = new StatusPanel(operations);
                MergeSection = new MergeSection(fixture.RepSpec, this);
                ConflictsSection = new ConflictsSection(fixture.RepSpec, this, true);
                CompletedPanel = new CompletedMergeRequestStatusPanel(operations);
                Operations = operations;
                DescriptionPanel = new DescriptionPanel(fixture.RepSpec, review.Id, this, this);
                WritePanel = new WriteConversationPanel(review.MergeRequestStatus, operations, this);
                mOperations = operations;

                // The panels are stacked vertically so that all of them sit in one logical tree
                // that the tests can search.
                StackPanel content = new StackPanel();
                content.Children.Add(TitlePanel);
                content.Children.Add(StatusPanel.Button);
                content.Children.Add(DescriptionPanel);
                content.Children.Add(WritePanel);
                content.Children.Add(CommentsPanel);
                content.Children.Add(ReviewersPanel);
                content.Children.Add(ConflictsSection);
                content.Children.Add(MergeSection);
                content.Children.Add(CompletedPanel);
                Content = content;

                operations.Initialize(fixture.RepSpec, fixture.TaskBranch, review, null);
                operations.LoadReview();
            }

            /// <summary>
            /// Builds a new list from the current logical tree on each call, so it reflects rows
            /// added or removed since the last reload.
            /// </summary>
            internal List<ReviewersPanel.ReviewerPanel> ReviewerRows()
            {
                return ReviewersPanel.GetLogicalDescendants()
                    .OfType<ReviewersPanel.ReviewerPanel>().ToList();
            }

            /// <summary>
            /// In Avalonia CheckBox derives from Button, so check boxes are excluded to reach the
            /// merge button itself.
            /// </summary>
            internal Button MergeButton()
            {
                return MergeSection.GetLogicalDescendants().OfType<Button>().First(b => b is not CheckBox);
            }

            /// <summary>
            /// Approval is derived from the overall review status, the number of reviewers and
            /// whether review is required, and then passed to the merge section.
            /// </summary>
            void IMergeRequestWindow.SetReviewInfo(
                int reviewStatusId, CodeReviewStatus? currentReviewerStatus,
                List<Reviewer> reviewers, bool isReviewRequired)
            {
                ReviewersPanel.SetReviewInfo(currentReviewerStatus, reviewers);
                StatusPanel.SetCurrentReviewerStatus(currentReviewerStatus);
                MergeSection.SetApproved(MergeRequestHealth.IsApproved(
                    (CodeReviewStatus)reviewStatusId, reviewers.Count, isReviewRequired));
            }

            /// <summary>
            /// CompletedPanel shows for Merged or Closed only and stays hidden for Open; the same
            /// status also reaches the write panel and the merge section.
            /// </summary>
            void IMergeRequestWindow.SetMergeInfo(
                bool isMergeRequest, MergeRequestStatus status, BranchInfo reviewedBranch,
                BranchInfo baseBranch, bool hasConflicts, bool isCurrentUserAdmin, bool isBranchHidden)
            {
                CompletedPanel.SetMergeInfo(status, isBranchHidden);
                CompletedPanel.IsVisible =
                    status == MergeRequestStatus.Merged || status == MergeRequestStatus.Closed;
                ConflictsSection.SetConflictsInfo(hasConflicts, reviewedBranch, baseBranch);
                WritePanel.SetMergeRequestStatus(status);
                MergeSection.SetMergeInfo(status, reviewedBranch, baseBranch, hasConflicts, isCurrentUserAdmin);
            }

            void IMergeRequestWindow.SetAllAvailableUsers(SecurityMember[] users)
            {
                // Only the member names are kept, sorted, for the mention popup.
                Users = users.Select(u => u.Name).OrderBy(u => u).ToList();
            }

            /// <summary>
            /// The description is the first comment of the description type and can be null; the
            /// thread list is cleared and rebuilt on every call, with one panel per
            /// ConversationCreated comment.
            /// </summary>
            void IMergeRequestWindow.ShowConversation(List<ConversationComment> comments, ResolvedUser currentUser)
            {
                DescriptionPanel.SetDescription(comments.FirstOrDefault(
                    c => c.CommentType == ConversationComment.Type.MergeRequestDescription));

                CommentsPanel.Children.Clear();
                foreach (ConversationComment comment in comments.Where(
                    c => c.CommentType == ConversationComment.Type.ConversationCreated))
                {
                    CommentsPanel.Children.Add(new ConversationCommentPanel(comment, currentUser, mOperations, this));
                }
            }

            /// <summary>
            /// Serves the mention popup from Users, which is null before the first load.
            /// </summary>
            IList<string> UsersCompletionPopup.IDataProvider.GetUsers()
            {
                return Users;
            }

            /// <summary>
            /// Records the branch names instead of starting a merge, so the test can check which
            /// branches were used.
            /// </summary>
            void MergeSection.ILaunchMergeTo.InWorkspace(BranchInfo srcBranchInfo, BranchInfo dstBranchInfo)
            {
                LaunchedMerge = new[] { srcBranchInfo.Name, dstBranchInfo.Name };
            }

            /// <summary>
            /// Always answers dave, which is why adding a reviewer always adds dave.
            /// </summary>
            UserGroupData IMergeRequestWindow.AskForUser(RepositorySpec repSpec)
            {
                return new UserGroupData { Name = "dave" };
            }

            /// <summary>
            /// Records which no-comments callback ran last: "none", "file", "line" or the given
            /// reason; ShowLineComments resets it to null.
            /// </summary>
            internal string NoComments;
            internal List<CodeReviewCommentIndented> LineComments;
            internal LineIndexedCodeReviewIcons Icons;
            internal CommentSummaryData Summary;
            internal int PendingQuestions;

            /// <summary>
            /// These callbacks only store what they receive, so the tests can assert on it; the
            /// empty ones ignore their input.
            /// </summary>
            void IMergeRequestWindow.ShowNoComments() { NoComments = "none"; }
            void IMergeRequestWindow.ShowNoCommentsForFile() { NoComments = "file"; }
            void IMergeRequestWindow.ShowNoCommentsToShow() { NoComments = "line"; }
            void IMergeRequestWindow.ShowNoCommentsSupported(string reason) { NoComments = reason; }
            void IMergeRequestWindow.ShowIcons(LineIndexedCodeReviewIcons icons) { Icons = icons; }
            void IMergeRequestWindow.SetIconAsSelected(int line) { }
            void IMergeRequestWindow.SelectComment(int line, long commentId) { }
            void IMergeRequestWindow.CleanIcons() { Icons = null; }
            void IMergeRequestWindow.ShowCommentSummary(CommentSummaryData data) { Summary = data; }
            void IMergeRequestWindow.SetPendingComments(int changes, int questions) { PendingQuestions = questions; }
            void IMergeRequestWindow.UpdateCurrentLineComments(List<CodeReviewCommentIndented> comments) { LineComments = comments; }
            /// <summary>
            /// Reporting cancel as false lets operations go ahead even when an unsaved comment
            /// exists.
            /// </summary>
            void IMergeRequestWindow.HandleUnsavedComment(out bool cancel) { cancel = false; }
            void IMergeRequestWindow.ShowIconsBar() { }
            void IMergeRequestWindow.HideIconsBar() { }

            /// <summary>
            /// The line and commentId arguments are ignored; only the comment list is kept, and the
            /// no-comments marker is cleared.
            /// </summary>
            void IMergeRequestWindow.ShowLineComments(
                int line, long commentId, List<CodeReviewCommentIndented> comments, SEID currentSEID)
            {
                NoComments = null;
                LineComments = comments;
            }
        }
    }
}
