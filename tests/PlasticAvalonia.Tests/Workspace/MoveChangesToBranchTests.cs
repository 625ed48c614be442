/*
 * Verifies that the move-changes-to-branch dialog refuses a new branch name that already exists
 * and accepts a fresh one. The dialog is opened asynchronously and its controls are found through
 * the logical tree. The returned task must still be pending after a rejected OK and must complete
 * with the chosen branch after an accepted one.
 */
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.PendingChanges;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class MoveChangesToBranchTests
    {
        [AvaloniaFact]
        public void ANewBranchForThePendingChangesMustNotExistYet()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                // /main/fix is created up front so that typing "fix" under /main collides with it.
                StandInServer.Repository.CreateBranch(wk.RepSpec, "/main/fix", 1, "taken");
                BranchInfo main = Plastic.API.GetWorkingBranch(wk.WkInfo);

                Task<MoveChangesToBranchResult> move = MoveChangesToBranchDialog.MoveChangesToBranchAsync(
                    wk.Window, wk.WkInfo, wk.RepSpec, main, new GuiHelpEvents());
                MoveChangesToBranchDialog dialog = wk.Driver.GetDialog<MoveChangesToBranchDialog>();
                // The name box is told apart from other text boxes by being enabled and holding
                // the localized suggested name.
                TextBox newBranchName = dialog.GetLogicalDescendants().OfType<TextBox>()
                    .First(textBox => textBox.IsEnabled && textBox.Text == PlasticLocalization.GetString(
                        PlasticLocalization.Name.MoveChangesToBranchNameSuggestion));
                Button ok = dialog.GetLogicalDescendants().OfType<Button>().Single(b => b.IsDefault);

                newBranchName.Text = "fix";
                DialogDriver.Click(ok);
                // A taken name keeps the dialog open, so the task has not completed.
                Assert.False(move.IsCompleted);

                newBranchName.Text = "task";
                DialogDriver.Click(ok);
                MoveChangesToBranchResult result = DialogDriver.WaitResult(move);

                Assert.True(result.Result);
                Assert.Equal(MoveChangesMode.CheckinChanges, result.MoveChangesMode);
                // "task" under the working branch /main gives /main/task, moved with the
                // CheckinChanges mode.
                Assert.Equal("/main/task", result.TargetBranch.Name);
            }
        }
    }
}
