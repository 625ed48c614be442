/*
 * Checks shelving from the pending changes view with an empty comment. The empty-comment warning
 * is answered with its shelve-without-comment button, then PendingChangesOperations.Shelve shelves
 * one changed file. The test waits on a TaskCompletionSource filled by the shelve callback. It
 * then checks that the store holds a shelve with that id, the file keeps its written content, and
 * no message was raised.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Xunit;

using AppUiFramework.Controls;
using Codice.Client.Commands;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.Update;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class ShelveTests
    {
        // As the pending changes view's Shelve button does: the empty comment is asked about
        // first (with the shelve's own texts), then the checked changes are shelved.
        [AvaloniaFact]
        public void ShelveWithAnEmptyCommentAsksFirstAndKeepsTheChangesInTheWorkspace()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("a.txt", "shelved\n");
                // CheckinTests.View serves as both view arguments and supplies the comments panel,
                // whose text box is empty.
                CheckinTests.View view = new CheckinTests.View(wk.WkInfo);
                PendingChangesOperations operations = new PendingChangesOperations(
                    wk.WkInfo, wk, wk, null, view, view, new UpdateReport(wk.Window),
                    wk, wk, wk, null, null);

                Task<bool> ask = EmptyCommentWarning.CanShelveWithEmptyCommentAsync(
                    wk.Window, view.CommentsPanel, null);
                MessageBox warning = wk.Driver.GetDialog<MessageBox>();
                // The warning's button is matched by a Tag equal to the localized
                // shelve-without-comment text; Single requires exactly one such button.
                DialogDriver.Click(warning.ButtonsPanel.Children.OfType<Button>()
                    .Single(button => (string)button.Tag == PlasticLocalization.GetString(
                        PlasticLocalization.Name.ShelveWithoutCommentButton)));
                Assert.True(DialogDriver.WaitResult(ask));

                // Shelve reports its result through a callback, so the TaskCompletionSource turns
                // that callback into a task carrying the new shelve id.
                TaskCompletionSource<long> created = new TaskCompletionSource<long>();
                operations.Shelve(
                    new List<ChangeInfo>
                    {
                        new ChangeInfo { Path = wk.GetPath("a.txt"), ChangeTypes = ChangeTypes.Changed }
                    },
                    new List<ChangeInfo>(), view.CommentsPanel.TextBox.Text, null, null, null,
                    (repSpec, shelveId) => created.SetResult(shelveId));

                long shelveId = DialogDriver.WaitResult(created.Task);
                Assert.Contains(StandInServer.Store.Load(wk.RepSpec).Shelves,
                    shelve => shelve.ChangesetId == shelveId);
                // The file still holds its local content, so shelving left the change in the
                // workspace.
                Assert.Equal("shelved\n", wk.ReadFile("a.txt"));
                Assert.Empty(wk.Messages);
            }
        }
    }
}
