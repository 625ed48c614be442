/*
 * Tests the asynchronous changelist operations against a fixture workspace: moving a changed file
 * into a new changelist, and refusing a new changelist named "Default". Each test starts an
 * operation that opens CreateChangelistDialog, fills in the name, presses a button and then reads
 * the workspace metadata kept by StandInServer.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.Client.Commands;
using PlasticGui;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class ChangelistTests
    {
        [AvaloniaFact]
        public void MoveToNewChangelistCreatesItAndMovesTheChangesIntoIt()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                // a.txt is modified so the change passed below exists in the workspace.
                wk.WriteFile("a.txt", "changed\n");
                RefreshCounter view = new RefreshCounter();

                AsyncChangelistOperations.MoveToNewChangelist(wk.WkInfo, wk.Window, view,
                    new List<ChangeInfo>
                    {
                        new ChangeInfo { Path = wk.GetPath("a.txt"), ChangeTypes = ChangeTypes.Changed }
                    });
                CreateChangelistDialog dialog = wk.Driver.GetDialog<CreateChangelistDialog>();
                dialog.ChangelistNameEntry.Text = "docs";
                DialogDriver.Click(dialog.OkButton);
                // Lets the creation and the move finish after the dialog closes.
                DialogDriver.RunPendingWork();

                StandInServer.ChangelistData docs = StandInServer.Workspaces.GetMetadata(wk.WkInfo)
                    .Changelists.Single();
                Assert.Equal("docs", docs.Name);
                // Changelist paths are kept relative to the workspace root with a leading slash.
                Assert.Equal(new[] { "/a.txt" }, docs.Paths);
                // The passed view must be refreshed at least once after the move.
                Assert.True(view.Refreshes > 0);
            }
        }

        [AvaloniaFact]
        public void ANewChangelistNamedAsTheDefaultOneIsRefused()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                AsyncChangelistOperations.CreateNew(wk.WkInfo, wk.Window, new RefreshCounter());
                CreateChangelistDialog dialog = wk.Driver.GetDialog<CreateChangelistDialog>();
                dialog.ChangelistNameEntry.Text = "Default";
                DialogDriver.Click(dialog.OkButton);

                // The refused name keeps the dialog open and saves no changelist. Cancel then
                // closes it.
                Assert.True(dialog.IsVisible);
                Assert.Empty(StandInServer.Workspaces.GetMetadata(wk.WkInfo).Changelists);
                DialogDriver.Click(dialog.CancelButton);
            }
        }

        class RefreshCounter : IRefreshableView
        {
            /// <summary>
            /// Number of Refresh calls received.
            /// </summary>
            internal int Refreshes;

            public void Refresh()
            {
                Refreshes++;
            }
        }
    }
}
