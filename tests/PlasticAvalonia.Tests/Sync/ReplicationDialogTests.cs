/*
 * Drives the push dialog through its validation. Two repositories are created on the configured
 * server. The dialog first refuses to replicate without a destination server, and then without a
 * destination repository. During both refusals the task returned by PushBranchAsync stays
 * incomplete. Once both fields are filled, the task completes with the source, the destination and
 * the branch.
 */
using System.Threading.Tasks;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Replication;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Replication;

namespace PlasticAvalonia.Tests.Sync
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, never in parallel with each other.
    /// </summary>
    [Collection("Home")]
    public class ReplicationDialogTests
    {
        [AvaloniaFact]
        public void PushAsksForTheDestinationAndReturnsBothSpecs()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                RepositorySpec repSpec = driver.CreateRepository("code");
                // The second repository exists only so that it can be named as a valid destination
                // later.
                driver.CreateRepository("mirror");
                BranchInfo main = StandInServer.Repository.GetBranch(StandInServer.Store.Load(repSpec), "/main");

                // The call returns the task at once, while the dialog is open. The task completes
                // only when the dialog accepts the push.
                Task<BranchReplicationData> push = ReplicationDialog.PushBranchAsync(
                    driver.Owner, null, repSpec, main, new GuiHelpEvents());
                ReplicationDialog dialog = driver.GetDialog<ReplicationDialog>();
                // Lets queued UI work run so that the dialog's fields are loaded before the first
                // click.
                DialogDriver.RunPendingWork();

                DialogDriver.Click(dialog.ReplicateButton);
                Assert.Equal(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReplicationEmptyServer),
                    dialog.NotificationLabel.Text);

                // Copying the source server fills the server field, so the repository name is the
                // only thing left missing.
                dialog.DestinationServerEntry.Text = dialog.SourceServerEntry.Text;
                DialogDriver.Click(dialog.ReplicateButton);
                Assert.Equal(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReplicationEmptyRepository),
                    dialog.NotificationLabel.Text);
                // A refused click leaves the dialog open, so the push is still pending.
                Assert.False(push.IsCompleted);

                dialog.DestinationRepositoryEntry.Text = "mirror";
                DialogDriver.Click(dialog.ReplicateButton);
                // Blocks until the dialog has accepted and the task has a result.
                BranchReplicationData data = DialogDriver.WaitResult(push);

                Assert.True(data.Result);
                Assert.Equal("code", data.SourceRepSpec.Name);
                Assert.Equal("mirror", data.DestinationRepSpec.Name);
                Assert.Equal("/main", data.BranchInfo.Name);
            }
        }
    }
}
