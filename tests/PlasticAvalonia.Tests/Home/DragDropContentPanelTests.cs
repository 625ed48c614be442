/*
 * Drives a DragDropContentPanel with a new temporary folder. Dragging shows the folder path, and
 * dropping opens the create-workspace dialog filled in from that folder. Creating the workspace
 * calls back IOpenWorkspace. The test class is the panel's IOpenWorkspace, recording every opened
 * workspace in mOpened, and its IProgressControls, failing the test on any error shown. Dragging
 * and dropping the same folder a second time names the existing workspace and opens it again.
 */
using System.Collections.Generic;
using System.IO;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.CM.Common;
using PlasticGui;

using PlasticAvalonia.Home.Repositories;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs;
using PlasticAvalonia.Tests.Ui;

namespace PlasticAvalonia.Tests.Home
{
    [Collection("Home")]
    public class DragDropContentPanelTests : IOpenWorkspace, IProgressControls
    {
        [AvaloniaFact]
        public void ADroppedFolderBecomesAWorkspaceNamedAfterItAndDroppingItAgainOpensIt()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                StandInServer.ClientConfiguration.Configure("local", "alice");
                Codice.Client.Common.ClientConfig.Reset();
                driver.CreateRepository("game");
                // A GUID in the folder name gives every run its own folder.
                string folder = Path.Combine(Path.GetTempPath(), "dropped-" + System.Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);

                DragDropContentPanel panel = new DragDropContentPanel(driver.Owner, this, this, false);

                panel.OnDragEnter(folder);
                Assert.Contains(folder, panel.MessageText);

                panel.OnDrop(folder, false, null);
                CreateWorkspaceDialog dialog = driver.GetDialog<CreateWorkspaceDialog>();
                DialogDriver.RunPendingWork();
                // The name comes from the folder's last path segment, and the path is the folder
                // itself.
                Assert.Equal(Path.GetFileName(folder), dialog.WorkspaceNameEntry.Text);
                Assert.Equal(folder, dialog.WorkspacePathEntry.Text);
                DialogDriver.Click(dialog.CreateButton);
                DialogDriver.RunPendingWork();

                WorkspaceInfo created = Assert.Single(mOpened);
                Assert.Equal(folder, created.ClientPath);

                panel.OnDragEnter(folder);
                // Once the folder is a workspace, the drag message names that workspace.
                Assert.Contains(created.Name, panel.MessageText);
                panel.OnDrop(folder, false, null);
                // The second drop adds a second entry for the same workspace.
                Assert.Equal(2, mOpened.Count);
                Assert.Equal(created.Name, mOpened[1].Name);
            }
        }

        void IOpenWorkspace.OpenWorkspace(WorkspaceInfo wkInfo) { mOpened.Add(wkInfo); }
        void IOpenWorkspace.OpenWorkspace(WorkspaceInfo wkInfo, ViewType viewToShow) { mOpened.Add(wkInfo); }
        void IOpenWorkspace.OpenWorkspaceAndUpdate(WorkspaceInfo wkInfo) { mOpened.Add(wkInfo); }
        void IOpenWorkspace.LaunchWorkspaceWindow(string wkPath, bool shouldCloseOtherWorkspaceWindows) { }
        void IOpenWorkspace.ShowWorkspacesView() { }
        void IOpenWorkspace.ShowRepositoriesView() { }

        void IProgressControls.ShowProgress(string message) { }
        void IProgressControls.HideProgress() { }
        /// <summary>
        /// Any error the panel shows fails the test with its message.
        /// </summary>
        void IProgressControls.ShowError(string message) { Assert.Fail(message); }
        void IProgressControls.ShowWarning(string message) { }

        /// <summary>
        /// Every workspace the panel asked to open, in call order.
        /// </summary>
        readonly List<WorkspaceInfo> mOpened = new List<WorkspaceInfo>();
    }
}
