/*
 * Tests the add-rule dialog, which builds an expansion rule from a branch of the source repository
 * and a branch of the target repository. Create is pressed three times. With no branch picked it
 * shows the source-missing message; with only the source picked it shows the destination-missing
 * message; with both picked it completes with the chosen pair, marked as user defined. PickBranch
 * chooses each branch through the branches explorer dialog that the choose buttons open.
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

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class AddRuleDialogTests
    {
        [AvaloniaFact]
        public void AddRuleAsksForBothBranchesAndReturnsTheChosenPair()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                RepositorySpec source = driver.CreateRepository("app");
                RepositorySpec target = driver.CreateRepository("lib");
                // /main/task is branched from the head of the target's main branch, so the target
                // offers two branches.
                long root = Plastic.API.GetMainBranch(target).Changeset;
                StandInServer.Repository.CreateBranch(target, "/main/task", root, null);

                Task<ExpansionRuleData> create = AddRuleDialog.CreateRuleAsync(
                    source, target, driver.Owner, new GuiHelpEvents());
                AddRuleDialog dialog = driver.GetDialog<AddRuleDialog>();

                DialogDriver.Click(dialog.CreateButton);
                Assert.False(create.IsCompleted);
                Assert.Contains(dialog.GetLogicalDescendants().OfType<TextBox>(), t => t.Text ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.AddRuleDialogSourceBranchMissing));

                // Row 0 of the source repository is expected to be /main. Row 1 of the target is
                // expected to be /main/task, as the final asserts check.
                PickBranch(dialog, dialog.ChooseSourceBranchButton, 0);
                DialogDriver.Click(dialog.CreateButton);
                Assert.False(create.IsCompleted);
                Assert.Contains(dialog.GetLogicalDescendants().OfType<TextBox>(), t => t.Text ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.AddRuleDialogDestinationBranchMissing));

                PickBranch(dialog, dialog.ChooseDestinationBranchButton, 1);
                DialogDriver.Click(dialog.CreateButton);
                ExpansionRuleData rule = DialogDriver.WaitResult(create);

                Assert.Equal("/main", rule.SourceBranch.Name);
                Assert.Equal("/main/task", rule.DestinationBranch.Name);
                Assert.True(rule.IsUserDefined);
            }
        }

        static void PickBranch(AddRuleDialog dialog, Button chooseButton, int row)
        {
            DialogDriver.Click(chooseButton);
            // Waits until the explorer is open as a window owned by the add-rule dialog, then lets
            // its table load before a row is selected.
            DialogDriver.WaitFor(() => dialog.OwnedWindows.OfType<BranchesExplorerDialog>().Any());
            BranchesExplorerDialog explorer = dialog.OwnedWindows.OfType<BranchesExplorerDialog>().Single();
            DialogDriver.RunPendingWork();

            explorer.Table.RowSelection.Select(new IndexPath(row));
            DialogDriver.Click(explorer.OkButton);
            // Waits for the explorer to close, so the next Create click meets the add-rule dialog
            // alone.
            DialogDriver.WaitFor(() => !dialog.OwnedWindows.Any());
        }
    }
}
