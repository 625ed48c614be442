/*
 * Checks creating a branch from a changeset through CreateBranchDialog in manual mode. OK starts
 * disabled while StbCheckButton starts checked. A name already taken under /main is refused, with
 * the full name shown in the message. A free name completes the task, and the result carries the
 * name, comment, changeset and switch choice.
 */
using System.Threading.Tasks;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.Client.BaseCommands.Config;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;

namespace PlasticAvalonia.Tests.QueryViews
{
    [Collection("Home")]
    public class CreateBranchDialogTests
    {
        [AvaloniaFact]
        public void BranchFromAChangesetIsAChildOfItsBranchWithAFreeNameAndCanBeSwitchedTo()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                WorkspaceInfo wkInfo = ExplorerDialogsTests.CreateWorkspaceWithCheckin(driver, "first");
                RepositorySpec repSpec = StandInServer.Workspaces.GetRepositorySpec(wkInfo);
                ChangesetInfo changeset = Plastic.API.GetChangesetInfoFromId(repSpec, 1);
                StandInServer.Repository.CreateBranch(repSpec, "/main/task", 0, null);

                Task<BranchCreationData> create = CreateBranchDialog.CreateBranchFromChangesetAsync(
                    GlobalConfig.Instance, repSpec, changeset, driver.Owner, true);
                CreateBranchDialog dialog = driver.GetDialog<CreateBranchDialog>();
                // Lets pending work run before the selected tab's content is read.
                DialogDriver.RunPendingWork();

                // The cast throws unless the manual-mode panel is the selected tab's content.
                CreateBranchManualModePanel manualPanel =
                    (CreateBranchManualModePanel)dialog.SelectedTabItemContent;

                Assert.False(dialog.OkButton.IsEnabled);
                Assert.True(dialog.StbCheckButton.IsChecked);

                // The pending work after typing lets the dialog react to the new name before OK is
                // clicked.
                manualPanel.BranchNameEntry.Text = "task";
                DialogDriver.RunPendingWork();
                DialogDriver.Click(dialog.OkButton);
                Assert.False(create.IsCompleted);
                Assert.Contains("/main/task", dialog.NotificationLabel.Text);

                manualPanel.BranchNameEntry.Text = "fix";
                manualPanel.CommentsEntry.Text = "the fix";
                DialogDriver.Click(dialog.OkButton);
                BranchCreationData result = DialogDriver.WaitResult(create);

                Assert.True(result.Result);
                // The new branch is a child of /main, the branch that changeset 1 is on.
                Assert.Equal("/main/fix", result.FullBranchName);
                Assert.Equal("the fix", result.Comment);
                Assert.Equal(1, result.ChangesetId);
                Assert.True(result.SwitchToBranch);
            }
        }
    }
}
