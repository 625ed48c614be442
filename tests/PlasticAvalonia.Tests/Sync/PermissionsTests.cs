/*
 * Sets permissions for a user on a branch through PermissionsDialog, checks what was stored, and
 * reopens the dialog to see it show them again. A second user is added to the dialog, which then
 * shows a single permission panel. Two of its checkboxes are ticked by index, and after OK the
 * stored entry is expected to allow read and deny checkin. The reopened dialog must show the first
 * four boxes in the same states, and it is then closed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Security;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Security;

namespace PlasticAvalonia.Tests.Sync
{
    [Collection("Home")]
    public class PermissionsTests
    {
        [AvaloniaFact]
        public void PermissionsAllowedAndDeniedToAUserOnABranchAreKeptAndShownAgain()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                StandInServer.ClientConfiguration.Configure("local", "alice");
                RepositorySpec repSpec = driver.CreateRepository("code");
                BranchInfo task = StandInServer.Repository.CreateBranch(
                    repSpec, "/main/task", Plastic.API.GetMainBranch(repSpec).Changeset, null);

                // ShowPermissions returns a task that ends when the dialog closes; pending work
                // runs so the dialog has loaded before it is used.
                Task shown = PermissionsDialog.ShowPermissions(
                    repSpec, task, "local", new GuiHelpEvents(), driver.Owner, new PlasticGuiMessage(driver.Owner));
                PermissionsDialog dialog = driver.GetDialog<PermissionsDialog>();
                DialogDriver.RunPendingWork();

                ((SelectUserGroupPopup.IListener)dialog).OnUserToggled(new SEID("bob"), true);
                // After the one user is added there is a single panel; boxes 0 and 3 are expected
                // to map to allowing read and denying checkin.
                List<CheckBox> checkBoxes = CheckBoxes(dialog.Panels.Single());
                checkBoxes[0].IsChecked = true;
                checkBoxes[3].IsChecked = true;
                DialogDriver.Click(dialog.OkButton);
                // Clicking OK closes the dialog; the continuation turns the plain task's
                // completion into a value to wait on.
                DialogDriver.WaitResult(shown.ContinueWith(t => true));

                // The permissions are read back for the branch's object spec, and a single entry
                // for the added user is expected.
                PermissionEntry entry = PermissionsOperations.GetPermissions(repSpec, "br:/main/task").Single();
                Assert.Equal("bob", entry.Member.Name);
                Assert.Equal(new[] { "read" }, entry.Allowed);
                Assert.Equal(new[] { "checkin" }, entry.Denied);

                // Reopening loads the saved permissions, so boxes 0 and 3 should come back ticked
                // and boxes 1 and 2 clear.
                shown = PermissionsDialog.ShowPermissions(
                    repSpec, task, "local", new GuiHelpEvents(), driver.Owner, new PlasticGuiMessage(driver.Owner));
                dialog = driver.GetDialog<PermissionsDialog>();
                DialogDriver.RunPendingWork();

                Assert.Equal(
                    new bool?[] { true, false, false, true },
                    CheckBoxes(dialog.Panels.Single()).Take(4).Select(c => c.IsChecked));
                dialog.Close();
            }
        }

        /// <summary>
        /// Lists the panel's checkboxes in logical-tree order, which the indices used above depend
        /// on.
        /// </summary>
        static List<CheckBox> CheckBoxes(PermissionPanel panel)
        {
            return panel.GetLogicalDescendants().OfType<CheckBox>().ToList();
        }
    }
}
