/*
 * Checks the details attributes panel of a branch. It starts showing its empty-state message. Its
 * apply dialog refuses OK until an attribute type is picked. Then it stores the value on the
 * server and lists it. The branch and the attribute type are created directly on the server. The
 * result is read back both through Plastic.API and from the panel's AttributePanel child.
 */
using System.Linq;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.CM.Common;
using PlasticGui;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes;

namespace PlasticAvalonia.Tests.QueryViews
{
    [Collection("Home")]
    public class AttributesPanelTests
    {
        [AvaloniaFact]
        public void ValueAppliedFromTheDetailsAttributesIsSetOnTheBranchAndListed()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                RepositorySpec repSpec = driver.CreateRepository("code");
                StandInServer.Repository.CreateBranch(repSpec, "/main/task", 0, null);
                AttributeInfo status = StandInServer.Repository.CreateAttributeType(repSpec, "status", null);
                BranchInfo task = Plastic.API.GetBranchInfo(repSpec, "/main/task");

                RepObjectAttributesPanel panel = new RepObjectAttributesPanel(
                    repSpec, null, driver.Owner, true, true);
                driver.Owner.Content = panel;
                panel.UpdateInfo(task.Id);
                DialogDriver.RunPendingWork();

                // No attribute is set on the new branch yet.
                Assert.True(panel.EmptyStateMessage.IsVisible);

                panel.AttributesList.AddAttribute();
                ApplyAttributeDialog dialog = driver.GetDialog<ApplyAttributeDialog>();
                DialogDriver.RunPendingWork();

                // A value with no attribute chosen keeps the dialog open and shows the
                // no-attribute error.
                dialog.ValueEntry.Text = "done";
                DialogDriver.Click(dialog.OkButton);
                Assert.Equal(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ApplyAttributeNoAttributeError),
                    dialog.NotificationLabel.Text);

                // Index 0 is expected to be status, the type the test created, as the checks below
                // confirm.
                dialog.AttributesComboBox.SelectedIndex = 0;
                DialogDriver.Click(dialog.OkButton);
                DialogDriver.RunPendingWork();

                // Single requires exactly one attribute realization on the branch.
                AttributeRealizationInfo applied =
                    Plastic.API.GetAttributeRealizations(repSpec, task.Id).Single();
                Assert.Equal(status.Id, applied.AttributeId);
                Assert.Equal("done", applied.Value);

                // The list's content is cast to a Panel. Exactly one AttributePanel child must
                // show the new name and value.
                AttributePanel shown = ((Avalonia.Controls.Panel)panel.AttributesList.Content)
                    .Children.OfType<AttributePanel>().Single();
                Assert.Equal("status", shown.NameField.Text);
                Assert.Equal("done", shown.ValueField.Text);
                Assert.False(panel.EmptyStateMessage.IsVisible);
            }
        }
    }
}
