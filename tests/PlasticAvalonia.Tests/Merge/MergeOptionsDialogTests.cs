/*
 * Drives the merge options dialog headlessly through its Save button. It chooses the source
 * contributor and a manual ancestor, and checks that an ancestor of 5 leaves the dialog open while
 * 0 closes it. It then checks that the contributor, strategy and ancestor were written into the
 * parameters object passed to the dialog.
 */
using System.Threading.Tasks;

using Avalonia.Headless.XUnit;

using Xunit;

using Codice.CM.Common;
using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Merge.Dialogs.Options;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticAvalonia.Tests.Merge
{
    /// <summary>
    /// Being in the Home collection makes xUnit run this class one test at a time alongside the
    /// other Home classes, never in parallel with them.
    /// </summary>
    [Collection("Home")]
    public class MergeOptionsDialogTests
    {
        [AvaloniaFact]
        public void SavesTheSourceContributorAndAnAncestorThatExists()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeDialogParameters parameters = new MergeDialogParameters(
                    driver.CreateRepository("repo"), EnumMergeType.Merge);

                // The dialog is looked up only after this call has opened it, and the task is read
                // later once Save has closed it.
                Task<bool> result = MergeOptionsDialog.MergeOptionsAsync(driver.Owner, parameters);
                MergeOptionsDialog dialog = driver.GetDialog<MergeOptionsDialog>();

                dialog.MergeFromSourceRadioButton.IsChecked = true;
                dialog.ManualAncestorRadioButton.IsChecked = true;
                dialog.AncestorTextBox.Text = "5";
                DialogDriver.Click(dialog.SaveButton);
                // The dialog is still visible, so Save did not accept 5 as the ancestor.
                Assert.True(dialog.IsVisible);

                dialog.AncestorTextBox.Text = "0";
                DialogDriver.Click(dialog.SaveButton);

                // The task's result is true only after the second Save, once 0 has been entered.
                Assert.True(DialogDriver.WaitResult(result));
                Assert.Equal(MergeContributorType.Source, parameters.Options.Contributor);
                // The manual ancestor is reflected in the parameters as the UBaseMerge strategy.
                Assert.Equal(MergeStrategy.UBaseMerge, parameters.Strategy);
                Assert.Equal(0, parameters.AncestorSpec.csNumber);
            }
        }
    }
}
