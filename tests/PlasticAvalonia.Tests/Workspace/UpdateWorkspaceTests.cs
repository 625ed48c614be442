/*
 * Checks that the Update button on the incoming-changes notice brings the workspace to the head
 * changeset while keeping a local change that conflicts with it. The test builds a head that adds
 * b.txt and changes a.txt. It moves the workspace back one changeset and edits a.txt locally. It
 * then shows the notice by hand through IUpdateIncomingChanges, clicks Update, and inspects files,
 * metadata and the update report.
 */
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using AppUiFramework.Controls.Notifications;
using PlasticGui.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.WorkspaceWindow.Update;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Topbar;
using PlasticAvalonia.WorkspaceWindow.Views.Update;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class UpdateWorkspaceTests
    {
        [AvaloniaFact]
        public void UpdateFromTheIncomingChangesNoticeBringsTheHeadAndReportsKeptChanges()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("a.txt", "second\n");
                wk.WriteFile("b.txt", "new\n");
                StandInServer.Workspaces.Add(wk.WkInfo, new[] { wk.GetPath("b.txt") });
                // Switching to head - 1 assumes consecutive changeset ids and leaves the workspace
                // one changeset behind head, so incoming changes exist.
                long head = StandInServer.Workspaces.Checkin(wk.WkInfo, null, "second").ChangesetId;
                StandInServer.Workspaces.SwitchToChangeset(wk.WkInfo, head - 1);
                wk.WriteFile("a.txt", "local\n");

                IncomingChangesNotificationPanel panel = new IncomingChangesNotificationPanel(
                    new WindowNotificationControl(wk.Window));
                panel.Initialize(null, new UpdateWorkspaceOperation(
                    wk.WkInfo, wk, wk, null, new UpdateReport(wk.Window), wk, wk, wk, null));
                panel.SetWorkspace(wk.WkInfo);
                ((IUpdateIncomingChanges)panel).Show(
                    wk.WkInfo, "New changes", "Update", string.Empty, Severity.Info, Action.Update);

                // The button is found by the "Update" label that was passed to Show.
                DialogDriver.Click(panel.GetLogicalDescendants().OfType<Button>()
                    .Single(button => (string)button.Content == "Update"));
                UpdateReportDialog report = wk.Driver.GetDialog<UpdateReportDialog>();

                // b.txt arrives from head, a.txt keeps its local content, the workspace is on
                // head, and the report's single line names /a.txt.
                Assert.Equal("new\n", wk.ReadFile("b.txt"));
                Assert.Equal("local\n", wk.ReadFile("a.txt"));
                Assert.Equal(head, StandInServer.Workspaces.GetMetadata(wk.WkInfo).ChangesetId);
                Assert.Contains("/a.txt", report.ReportList.Items.Cast<string>().Single());
                DialogDriver.Click(report.CloseButton);
            }
        }
    }
}
