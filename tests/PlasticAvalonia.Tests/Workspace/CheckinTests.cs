/*
 * Checks a checkin with an empty comment from end to end against a fixture workspace. The
 * empty-comment warning is answered with its checkin-without-comment button.
 * PendingChangesOperations.Checkin then runs on the changed file with the comments panel's text.
 * Its completion callback hands the new changeset id to the test through a TaskCompletionSource.
 * View stands in for the pending changes view, the progress controls and the recent comments
 * source, and it fails the test on any error or warning it is shown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using AppUiFramework.Controls;
using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.Update;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class CheckinTests
    {
        // As the pending changes view's Checkin button does: the empty comment is asked about
        // first, then the checked changes are checked in.
        [AvaloniaFact]
        public void CheckinWithAnEmptyCommentAsksFirstAndThenChecksIn()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("a.txt", "second\n");
                View view = new View(wk.WkInfo);
                // The fixture itself is passed as most of the collaborators, and View as both the
                // pending changes view and the progress controls.
                PendingChangesOperations operations = new PendingChangesOperations(
                    wk.WkInfo, wk, wk, null, view, view, new UpdateReport(wk.Window),
                    wk, wk, wk, null, null);

                Task<bool> ask = EmptyCommentWarning.CanCheckinWithEmptyCommentAsync(
                    wk.Window, view.CommentsPanel, null);
                MessageBox warning = wk.Driver.GetDialog<MessageBox>();
                // The warning's buttons carry their label in Tag; the one pressed is found by the
                // localized checkin-without-comment text.
                DialogDriver.Click(warning.ButtonsPanel.Children.OfType<Button>()
                    .Single(button => (string)button.Tag == PlasticLocalization.GetString(
                        PlasticLocalization.Name.CheckinWithoutCommentButton)));
                // true means the checkin may go ahead without a comment.
                Assert.True(DialogDriver.WaitResult(ask));

                // The checkin reports its result through a callback; the TaskCompletionSource
                // turns that into a task that WaitResult can wait on.
                TaskCompletionSource<long> created = new TaskCompletionSource<long>();
                operations.Checkin(
                    new List<ChangeInfo>
                    {
                        new ChangeInfo { Path = wk.GetPath("a.txt"), ChangeTypes = ChangeTypes.Changed }
                    },
                    new List<ChangeInfo>(), view.CommentsPanel.TextBox.Text, null, null,
                    (repSpec, changesetId) => created.SetResult(changesetId));

                long changesetId = DialogDriver.WaitResult(created.Task);
                // The workspace must now sit on the new changeset, have no controlled changes
                // left, and have reported no messages through the fixture.
                Assert.Equal(changesetId, StandInServer.Workspaces.GetMetadata(wk.WkInfo).ChangesetId);
                Assert.Empty(StandInServer.Workspaces.GetStatus(wk.WkInfo).Where(c => c.IsControlled));
                Assert.Empty(wk.Messages);
            }
        }

        internal class View : IPendingChangesView, IProgressControls, RecentCommentsMenu.IRecentComments
        {
            internal CommentsPanel CommentsPanel { get; private set; }

            internal View(WorkspaceInfo wkInfo)
            {
                // The panel is keyed by the workspace id and uses this View as its recent comments
                // source.
                CommentsPanel = new CommentsPanel(wkInfo.Id, this, "PendingChangesView");
            }

            public void ClearComments() { CommentsPanel.TextBox.Text = string.Empty; }
            public void CleanCheckedElements(List<ChangeInfo> checkedChanges) { }
            public void CleanLinkedTasks() { }
            public void ShowProgress(string message) { }
            public void HideProgress() { }
            /// <summary>
            /// Any error or warning shown during the checkin fails the test.
            /// </summary>
            public void ShowError(string message) { Assert.Fail(message); }
            public void ShowWarning(string message) { Assert.Fail(message); }
            public void SetComments(string comments) { }
        }
    }
}
