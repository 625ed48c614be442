/*
 * Tests SwitchController built the way the branches view builds it, with the fixture filling most
 * roles. With the switch action set to stash, pending changes are shelved on leaving /main and
 * brought back on return. Cancelling the continue-with-pending-changes question leaves branch and
 * file untouched and shows the pending changes. Continuing a switch where a file has a local
 * change and was also changed on the target keeps the local content and reports it. Dialog answers
 * are queued on the fixture before the call that opens the dialog.
 */
using System.Collections;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Open;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.Update;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class SwitchTests
    {
        [AvaloniaFact]
        public void SwitchShelvesThePendingChangesAndBringsThemBackOnReturn()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                // The task branch is created from changeset 1; the main branch is read back from
                // the store so both can be switch targets.
                BranchInfo task = StandInServer.Repository.CreateBranch(wk.RepSpec, "/main/task", 1, "task");
                BranchInfo main = StandInServer.Repository.GetBranch(StandInServer.Store.Load(wk.RepSpec), "/main");
                // Saving Stash as the pending-changes action makes the switch ask through the
                // shelve dialog instead of the continue question.
                ClientConfigData config = ClientConfig.Get().GetClientConfigData();
                config.SetPendingChangesOnSwitchAction(UserAction.Stash);
                ClientConfig.Get().Save(config);

                SwitchController controller = BuildAsBranchesViewDoes(wk);
                wk.WriteFile("a.txt", "changed\n");

                // The answer is queued first because the dialog opens inside the switch call.
                wk.AnswerNextDialog<ShelvePendingChangesDialog>("Switch");
                Switch(controller, wk, task);

                Assert.Equal("/main/task", StandInServer.Workspaces.GetMetadata(wk.WkInfo).BranchName);
                // The local edit went into a shelve, so the file is back to its committed content
                // on the task branch.
                Assert.Equal("first\n", wk.ReadFile("a.txt"));

                // Returning to /main applies the shelve and restores the local edit.
                Switch(controller, wk, main);
                Assert.Equal("changed\n", wk.ReadFile("a.txt"));
            }
        }

        [AvaloniaFact]
        public void CancelOnTheContinueQuestionLeavesTheWorkspaceWhereItWas()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                BranchInfo task = StandInServer.Repository.CreateBranch(wk.RepSpec, "/main/task", 1, "task");
                SwitchController controller = BuildAsBranchesViewDoes(wk);
                wk.WriteFile("a.txt", "changed\n");

                wk.AnswerNextDialog<ConfirmContinueWithPendingChangesDialog>("Cancel and view pending changes");
                // No completion callback is passed because after Cancel the test checks state
                // directly once pending work has run.
                controller.SwitchToBranch(wk.RepSpec, task, null, null, SwitchController.RefreshOptions.None);
                DialogDriver.RunPendingWork();

                Assert.True(wk.PendingChangesShown);
                Assert.Equal("/main", StandInServer.Workspaces.GetMetadata(wk.WkInfo).BranchName);
                Assert.Equal("changed\n", wk.ReadFile("a.txt"));
            }
        }

        [AvaloniaFact]
        public void ItemsThatKeepTheirChangesOnASwitchAreReported()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                BranchInfo task = StandInServer.Repository.CreateBranch(wk.RepSpec, "/main/task", 1, "task");
                BranchInfo main = StandInServer.Repository.GetBranch(StandInServer.Store.Load(wk.RepSpec), "/main");
                SwitchController controller = BuildAsBranchesViewDoes(wk);

                Switch(controller, wk, task);
                wk.WriteFile("a.txt", "on task\n");
                StandInServer.Workspaces.Checkin(wk.WkInfo, null, "task change");
                Switch(controller, wk, main);
                wk.WriteFile("a.txt", "local\n");

                wk.AnswerNextDialog<ConfirmContinueWithPendingChangesDialog>("Continue");
                controller.SwitchToBranch(wk.RepSpec, task, null, null, SwitchController.RefreshOptions.None);
                UpdateReportDialog report = wk.Driver.GetDialog<UpdateReportDialog>();

                Assert.Equal("local\n", wk.ReadFile("a.txt"));
                // The report holds one line, and it names /a.txt.
                Assert.Contains("/a.txt", report.ReportList.Items.Cast<string>().Single());
                DialogDriver.Click(report.CloseButton);
            }
        }

        /// <summary>
        /// Switches and waits for the completion callback's report lines; an empty list and no
        /// fixture messages mean the switch went through cleanly.
        /// </summary>
        static void Switch(SwitchController controller, WorkspaceFixture wk, BranchInfo branch)
        {
            TaskCompletionSource<IList> done = new TaskCompletionSource<IList>();
            controller.SwitchToBranch(wk.RepSpec, branch, null,
                lines => done.SetResult(lines), SwitchController.RefreshOptions.PendingChanges);
            DialogDriver.RunPendingWork();
            Assert.Empty(wk.Messages);
            Assert.Empty(DialogDriver.WaitResult(done.Task));
        }

        /// <summary>
        /// The fixture stands in for every collaborator passed as wk, and the last argument is
        /// null.
        /// </summary>
        static SwitchController BuildAsBranchesViewDoes(WorkspaceFixture wk)
        {
            return new SwitchController(
                wk.WkInfo,
                wk,
                new UpdateReport(wk.Window),
                new ApplyShelveReport(wk.Window),
                new ContinueWithPendingChangesQuestionerBuilder(wk.Window, wk),
                new ShelvePendingChangesQuestionerBuilder(wk.Window),
                new ApplyShelveWithConflictsQuestionerBuilder(wk.Window),
                wk, wk, wk, wk, null);
        }
    }
}
