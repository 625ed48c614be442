/*
 * Checks two changeset dialogs that validate input before completing: labelling a changeset, and
 * moving changesets to a branch. Each dialog is opened through its async entry point, and the test
 * fills its fields and clicks OK. An invalid attempt leaves the returned task incomplete and puts
 * a message in the notification label. Once the input is valid, DialogDriver.WaitResult returns
 * the dialog's result.
 */
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets.Dialogs;

namespace PlasticAvalonia.Tests.QueryViews
{
    [Collection("Home")]
    public class ChangesetDialogsTests
    {
        [AvaloniaFact]
        public void LabelChangesetRefusesATakenNameAndReturnsTheLabelOfThatChangeset()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                WorkspaceInfo wkInfo = ExplorerDialogsTests.CreateWorkspaceWithCheckin(driver, "first");
                RepositorySpec repSpec = StandInServer.Workspaces.GetRepositorySpec(wkInfo);
                // Changeset 1 is the checkin made by CreateWorkspaceWithCheckin.
                ChangesetInfo changeset = Plastic.API.GetChangesetInfoFromId(repSpec, 1);
                // BL001 already exists (on changeset 0), so the dialog must refuse that name.
                StandInServer.Repository.CreateLabel(repSpec, "BL001", 0, null);

                Task<ChangesetLabelData> label = LabelChangesetDialog.LabelAsync(
                    repSpec, changeset, driver.Owner);
                LabelChangesetDialog dialog = driver.GetDialog<LabelChangesetDialog>();

                dialog.LabelNameEntry.Text = "BL001";
                DialogDriver.Click(dialog.OkButton);
                // The refusal keeps the dialog open: the task has not completed, and the message
                // names the taken label.
                Assert.False(label.IsCompleted);
                Assert.Contains("BL001", dialog.NotificationLabel.Text);

                dialog.LabelNameEntry.Text = "BL002";
                DialogDriver.Click(dialog.OkButton);
                ChangesetLabelData result = DialogDriver.WaitResult(label);

                Assert.True(result.Result);
                Assert.Equal("BL002", result.Name);
                // The result carries the id of the changeset the dialog was opened for.
                Assert.Equal(1, result.ChangesetId);
            }
        }

        [AvaloniaFact]
        public void MoveChangesetsAsksForAFreeChildBranchNameOrAnExistingBranch()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                WorkspaceInfo wkInfo = ExplorerDialogsTests.CreateWorkspaceWithCheckin(driver, "first");
                RepositorySpec repSpec = StandInServer.Workspaces.GetRepositorySpec(wkInfo);
                ChangesetInfo changeset = Plastic.API.GetChangesetInfoFromId(repSpec, 1);
                // /main/fix exists beforehand, so entering "fix" as the new child branch must be
                // refused.
                StandInServer.Repository.CreateBranch(repSpec, "/main/fix", 0, null);

                Task<MoveChangesetsToBranchResult> move =
                    MoveChangesetsToBranchDialog.MoveChangesetsToBranchAsync(
                        driver.Owner, wkInfo, repSpec, changeset, new GuiHelpEvents());
                MoveChangesetsToBranchDialog dialog = driver.GetDialog<MoveChangesetsToBranchDialog>();

                // Existing-branch mode with no branch picked gives the no-target-branch error.
                Choose(dialog.ExistingBranchToggle);
                DialogDriver.Click(dialog.OkButton);
                Assert.False(move.IsCompleted);
                Assert.Equal(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MoveChangesetsNoTargetBranchError),
                    dialog.NotificationLabel.Text);

                // New-branch mode with "fix" is refused, and the message shows the full name
                // /main/fix.
                Choose(dialog.NewBranchToggle);
                dialog.NewBranchEntry.Text = "fix";
                DialogDriver.Click(dialog.OkButton);
                Assert.False(move.IsCompleted);
                Assert.Contains("/main/fix", dialog.NotificationLabel.Text);

                dialog.NewBranchEntry.Text = "moved";
                DialogDriver.Click(dialog.OkButton);
                MoveChangesetsToBranchResult result = DialogDriver.WaitResult(move);

                Assert.True(result.Result);
                // The new branch's full name is the entered name under /main.
                Assert.Equal("/main/moved", result.TargetBranch.Name);
            }
        }

        /// <summary>
        /// As a user's click on a radio button: it gets checked, then clicked.
        /// </summary>
        static void Choose(Button radioButton)
        {
            ((RadioButton)radioButton).IsChecked = true;
            // The cast throws if the button passed in is not a RadioButton.
            DialogDriver.Click(radioButton);
        }
    }
}
