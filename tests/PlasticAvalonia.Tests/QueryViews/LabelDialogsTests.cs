/*
 * Drives the create-label dialog on a workspace with one checkin. Create is clicked three times:
 * with an empty name and with a name already taken, the label task stays pending and an error
 * shows; with a free name and a comment, the task completes with the typed values, changeset 1 and
 * the workspace's repository spec.
 */
using System.Threading.Tasks;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews.Labels;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels.Dialogs;

namespace PlasticAvalonia.Tests.QueryViews
{
    /// <summary>
    /// Classes in the "Home" collection share an xUnit collection, so their tests do not run in
    /// parallel with each other.
    /// </summary>
    [Collection("Home")]
    public class LabelDialogsTests
    {
        [AvaloniaFact]
        public void CreateLabelStartsOnTheWorkspaceChangesetAndRefusesAnEmptyOrTakenName()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                WorkspaceInfo wkInfo = ExplorerDialogsTests.CreateWorkspaceWithCheckin(driver, "first");
                RepositorySpec repSpec = StandInServer.Workspaces.GetRepositorySpec(wkInfo);
                // BL001 exists before the dialog opens, so the second click must be refused for a
                // taken name; it sits on changeset 0, not on the changeset the dialog proposes.
                StandInServer.Repository.CreateLabel(repSpec, "BL001", 0, null);

                Task<LabelCreationData> create = CreateLabelDialog.CreateLabelAsync(
                    wkInfo, driver.Owner, new GuiHelpEvents());
                CreateLabelDialog dialog = driver.GetDialog<CreateLabelDialog>();

                // The field is expected to start on the workspace's changeset, which is 1 after
                // the single checkin.
                Assert.Equal("1", dialog.ChangesetEntry.Text);

                DialogDriver.Click(dialog.CreateButton);
                // A refused click leaves the task unfinished.
                Assert.False(create.IsCompleted);
                Assert.Equal(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EmptyNameError),
                    dialog.NotificationLabel.Text);

                dialog.LabelNameEntry.Text = "BL001";
                DialogDriver.Click(dialog.CreateButton);
                Assert.False(create.IsCompleted);
                // Only the label's name is looked for, not the full localized message.
                Assert.Contains("BL001", dialog.NotificationLabel.Text);

                dialog.LabelNameEntry.Text = "BL002";
                dialog.CommentsTextView.Text = "second baseline";
                DialogDriver.Click(dialog.CreateButton);
                LabelCreationData result = DialogDriver.WaitResult(create);

                Assert.True(result.Result);
                Assert.Equal("BL002", result.Name);
                Assert.Equal("second baseline", result.Comment);
                Assert.Equal(1, result.ChangesetId);
                Assert.Equal(repSpec, result.RepSpec);
            }
        }
    }
}
