/*
 * Opens the pending-changes options dialog, turns off private files and the tree view, saves, and
 * checks two outcomes. The view passed in must be refreshed exactly once. The options read back
 * from plasticgui.conf must reflect the change. The class itself acts as the IRefreshableView and
 * counts refreshes in a field.
 */
using System.Threading.Tasks;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.Client.Commands;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class PendingChangesOptionsTests : IRefreshableView
    {
        [AvaloniaFact]
        public void SavedOptionsAreKeptAndTheViewRefreshed()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                Task change = PendingChangesOptionsDialog.ChangeOptionsAsync(wk.Window, this);
                PendingChangesOptionsDialog dialog = wk.Driver.GetDialog<PendingChangesOptionsDialog>();

                // Private files start checked in the fixture's configuration, so unchecking them
                // is a real change.
                Assert.True(dialog.ShowPrivateFilesCheckBox.IsChecked);
                dialog.ShowPrivateFilesCheckBox.IsChecked = false;
                dialog.ViewAsATreeCheckBox.IsChecked = false;
                DialogDriver.Click(dialog.SaveButton);
                // ContinueWith turns the plain Task into a Task<bool> so that WaitResult, which
                // needs a result, can wait on it.
                DialogDriver.WaitResult(change.ContinueWith(t => true));

                Assert.Equal(1, mRefreshes);

                // The config file is set before loading so that a fresh PendingChangesOptions
                // reads what the dialog saved.
                PlasticGuiConfig.SetConfigFile("plasticgui.conf");
                PendingChangesOptions saved = new PendingChangesOptions();
                saved.LoadPendingChangesOptions();
                Assert.False(saved.ViewAsATree);
                // Bit tests: the Private flag must be cleared while Changed stays set, so
                // unchecking one option leaves the other flags alone.
                Assert.Equal(WorkspaceStatusOptions.None,
                    saved.WorkspaceStatusOptions & WorkspaceStatusOptions.Private);
                Assert.NotEqual(WorkspaceStatusOptions.None,
                    saved.WorkspaceStatusOptions & WorkspaceStatusOptions.Changed);
            }
        }

        void IRefreshableView.Refresh()
        {
            mRefreshes++;
        }

        int mRefreshes;
    }
}
