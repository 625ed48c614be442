/*
 * Checks the e-mail subscription panel of a merge request. A review on the fixture's task branch
 * is loaded through CodeReviewOperations into a small window, which implements IMergeRequestWindow
 * only far enough to forward the subscription status to the panel. One click on the panel's button
 * then unsubscribes alice, and the test checks both the store and the button label.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;
using PlasticGui.WorkspaceWindow.Security;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation;

namespace PlasticAvalonia.Tests.MergeRequests
{
    [Collection("Home")]
    public class EmailSubscriptionTests
    {
        [AvaloniaFact]
        public void TheAuthorIsSubscribedAndCanUnsubscribe()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                // The review is created while alice is the configured user, with an empty comment
                // and no reviewers.
                ReviewInfo review = StandInServer.Reviews.Create(
                    fixture.RepSpec, "Merge task", string.Empty, ObjectType.Branch,
                    fixture.TaskBranch.Id, 1, true, MergeRequestStatus.Open, new List<SEID>());

                SubscriptionWindow window = new SubscriptionWindow(fixture, review);
                window.Show();
                DialogDriver.RunPendingWork();

                // The first button in the panel is the subscribe/unsubscribe toggle, whose label
                // shows the action it offers.
                Button button = window.Panel.GetLogicalDescendants().OfType<Button>().First();
                // The label offers Unsubscribe, which shows that alice was subscribed once the
                // review loaded.
                Assert.Equal(PlasticLocalization.GetString(PlasticLocalization.Name.Unsubscribe), button.Content);

                DialogDriver.Click(button);
                DialogDriver.RunPendingWork();

                // After the click, the store holds no subscription for alice on this review.
                Assert.Null(StandInServer.Reviews.GetSubscription(fixture.RepSpec, review.Id, "alice"));
                Assert.Equal(PlasticLocalization.GetString(PlasticLocalization.Name.Subscribe), button.Content);
                window.Close();
            }
        }

        /// <summary>
        /// A bare window that hosts the subscription panel. Every IMergeRequestWindow member except
        /// SetSubscriptionStatus does nothing, and AskForUser returns null.
        /// </summary>
        class SubscriptionWindow : Window, IMergeRequestWindow
        {
            internal EmailSubscriptionStatusPanel Panel;

            internal SubscriptionWindow(MergeRequestFixture fixture, ReviewInfo review)
            {
                // The operations report to this window, use the fixture for progress and errors,
                // and show messages owned by this window.
                CodeReviewOperations operations = new CodeReviewOperations(
                    new GuiHelpEvents(), this, fixture, new PlasticGuiMessage(this));

                Panel = new EmailSubscriptionStatusPanel(fixture.RepSpec, operations);
                // Panel is assigned before LoadReview, because SetSubscriptionStatus forwards the
                // status straight to it.
                Content = Panel;

                operations.Initialize(fixture.RepSpec, fixture.TaskBranch, review, null);
                operations.LoadReview();
            }

            void IMergeRequestWindow.SetSubscriptionStatus(SubscriptionStatus status)
            {
                Panel.SetSubscriptionStatus(status);
            }

            void IMergeRequestWindow.SetReviewInfo(
                int reviewStatusId, CodeReviewStatus? currentReviewerStatus,
                List<Reviewer> reviewers, bool isReviewRequired) { }

            void IMergeRequestWindow.SetMergeInfo(
                bool isMergeRequest, MergeRequestStatus status, BranchInfo reviewedBranch,
                BranchInfo baseBranch, bool hasConflicts, bool isCurrentUserAdmin, bool isBranchHidden) { }

            void IMergeRequestWindow.SetAllAvailableUsers(SecurityMember[] users) { }

            void IMergeRequestWindow.ShowConversation(
                List<ConversationComment> comments, ResolvedUser currentUser) { }

            UserGroupData IMergeRequestWindow.AskForUser(RepositorySpec repSpec)
            {
                return null;
            }
        }
    }
}
