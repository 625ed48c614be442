/*
 * Tests the home panel's repository and workspace operations by clicking its buttons and filling
 * in the dialogs they open. NewHome configures the client and creates the "local" server. It also
 * routes GuiMessage to this class and hosts a HomePanel in the driver's owner window. The class
 * implements the callback interfaces the panel calls: opened workspaces and deleted workspaces and
 * repositories are collected in lists. Messages are dropped, and every question is answered
 * Positive.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.CM.Common;
using Codice.Client.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Repositories.RepositoryOperations;
using PlasticGui.WorkspaceWindow.Home.Workspaces.WorkspaceOperations;

using PlasticAvalonia.Home;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs;
using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Tests.Home
{
    [Collection("Home")]
    public class HomePanelTests : IOpenWorkspace, IDeleteWorkspacesListener, IDeleteRepositoriesListener,
        GuiMessage.IGuiMessage
    {
        [AvaloniaFact]
        public void ANewUserCreatesARepositoryAndAWorkspaceOnItThatOpens()
        {
            using (DialogDriver driver = NewHome(out RepositoriesWithWorkspacesPanel home))
            {
                DialogDriver.Click(home.NewRepositoryButton);
                InputTextDialog repDialog = driver.GetDialog<InputTextDialog>();
                repDialog.NameEntry.Text = "game";
                DialogDriver.Click(repDialog.OkButton);

                // The new repository is listed as soon as OK is clicked.
                Assert.Equal(new[] { "game" }, Repositories(home));

                home.RepositoriesList.SelectedIndex = 0;
                DialogDriver.Click(home.NewWorkspaceButton);
                CreateWorkspaceDialog wkDialog = driver.GetDialog<CreateWorkspaceDialog>();
                DialogDriver.RunPendingWork();
                wkDialog.WorkspaceNameEntry.Text = "game-wk";
                DialogDriver.RunPendingWork();

                // The path follows the typed name: with "game-wk" it ends in wkspaces joined to
                // game-wk with the platform's separator.
                Assert.EndsWith(Path.Combine("wkspaces", "game-wk"), wkDialog.WorkspacePathEntry.Text);

                DialogDriver.Click(wkDialog.CreateButton);
                DialogDriver.RunPendingWork();

                Assert.Equal("game-wk", Assert.Single(mOpened).Name);
                Assert.Equal("game", PlasticGui.Plastic.API.GetRepositorySpec(mOpened[0]).Name);
                Assert.Equal("game-wk", Assert.Single(home.WorkspacesList.Items.OfType<WorkspaceInfo>()).Name);
            }
        }

        [AvaloniaFact]
        public void RenameAndDeleteARepositoryAndAWorkspace()
        {
            using (DialogDriver driver = NewHome(out RepositoriesWithWorkspacesPanel home))
            {
                RepositorySpec repSpec = driver.CreateRepository("old");
                // Created through the API and not the UI, so the panel is refreshed and pending
                // work is run before its lists are used.
                PlasticGui.Plastic.API.CreateWorkspace(
                    "wk", Path.Combine(Path.GetTempPath(), "home-wk-" + System.Guid.NewGuid()), repSpec);
                home.RefreshCurrentView();
                DialogDriver.RunPendingWork();

                home.WorkspacesList.SelectedIndex = 0;
                DialogDriver.Click(home.RenameWorkspaceButton);
                InputTextDialog renameWk = driver.GetDialog<InputTextDialog>();
                renameWk.NameEntry.Text = "wk2";
                DialogDriver.Click(renameWk.OkButton);

                Assert.Equal("wk2", PlasticGui.Plastic.API.GetAllWorkspaces().Single().Name);

                home.WorkspacesList.SelectedIndex = 0;
                // No dialog is driven for this delete; any question asked through GuiMessage is
                // answered Positive by this class.
                DialogDriver.Click(home.DeleteWorkspaceButton);

                Assert.Empty(PlasticGui.Plastic.API.GetAllWorkspaces());
                Assert.Equal("wk2", Assert.Single(mDeletedWorkspaces).Name);

                home.RepositoriesList.SelectedIndex = 0;
                DialogDriver.Click(home.RenameRepositoryButton);
                InputTextDialog renameRep = driver.GetDialog<InputTextDialog>();
                renameRep.NameEntry.Text = "new";
                DialogDriver.Click(renameRep.OkButton);

                Assert.Equal(new[] { "new" }, Repositories(home));

                home.RepositoriesList.SelectedIndex = 0;
                DialogDriver.Click(home.DeleteRepositoryButton);
                DeleteRepositoryDialog deleteRep = driver.GetDialog<DeleteRepositoryDialog>();
                // A partial name such as "ne" keeps OK disabled; only the full name "new" enables
                // it.
                deleteRep.RepNameEntry.Text = "ne";
                DialogDriver.RunPendingWork();
                Assert.False(deleteRep.OKButton.IsEnabled);
                deleteRep.RepNameEntry.Text = "new";
                DialogDriver.RunPendingWork();
                DialogDriver.Click(deleteRep.OKButton);
                DialogDriver.RunPendingWork();

                Assert.Empty(Repositories(home));
                Assert.Equal("new", Assert.Single(mDeletedRepositories).Name);
            }
        }

        [AvaloniaFact]
        public void RenamingARepositoryToATakenNameIsRefusedShortly()
        {
            using (DialogDriver driver = NewHome(out RepositoriesWithWorkspacesPanel home))
            {
                driver.CreateRepository("alpha");
                driver.CreateRepository("beta");
                home.RefreshCurrentView();
                DialogDriver.RunPendingWork();

                // Index 1 is "beta", since the final assertion expects the order alpha, beta.
                home.RepositoriesList.SelectedIndex = 1;
                DialogDriver.Click(home.RenameRepositoryButton);
                InputTextDialog rename = driver.GetDialog<InputTextDialog>();
                rename.NameEntry.Text = "alpha";
                DialogDriver.Click(rename.OkButton);

                // The refusal is shown inside the rename dialog, and both repositories keep their
                // names.
                Assert.Equal("The repository alpha already exists.", rename.NotificationLabel.Text);
                Assert.Equal(new[] { "alpha", "beta" }, Repositories(home));
            }
        }

        /// <summary>
        /// The caller disposes the returned driver. home is set to the panel's sidebar, which holds
        /// the buttons and lists the tests use.
        /// </summary>
        DialogDriver NewHome(out RepositoriesWithWorkspacesPanel home)
        {
            DialogDriver driver = new DialogDriver();
            StandInServer.ClientConfiguration.Configure("local", "alice");
            StandInServer.Store.CreateServer("local");
            GuiMessage.Initialize(this);

            // This class is passed three times, for the callback interfaces it implements; every
            // other collaborator is null.
            HomePanel homePanel = new HomePanel(
                driver.Owner, null, this, null, null, null, null, this, this, PlasticFlavor.Work, null);
            driver.Owner.Content = homePanel;
            home = homePanel.Sidebar;
            DialogDriver.RunPendingWork();
            return driver;
        }

        static string[] Repositories(RepositoriesWithWorkspacesPanel home)
        {
            // Repository names in the order the list shows them.
            return home.RepositoriesList.Items.OfType<RepositoryInfo>().Select(r => r.Name).ToArray();
        }

        void IOpenWorkspace.OpenWorkspace(WorkspaceInfo wkInfo) { mOpened.Add(wkInfo); }
        void IOpenWorkspace.OpenWorkspace(WorkspaceInfo wkInfo, ViewType viewToShow) { mOpened.Add(wkInfo); }
        void IOpenWorkspace.OpenWorkspaceAndUpdate(WorkspaceInfo wkInfo) { mOpened.Add(wkInfo); }
        void IOpenWorkspace.LaunchWorkspaceWindow(string wkPath, bool shouldCloseOtherWorkspaceWindows) { }
        void IOpenWorkspace.ShowWorkspacesView() { }
        void IOpenWorkspace.ShowRepositoriesView() { }

        void IDeleteWorkspacesListener.OnDeleteWorkspaces(IList<WorkspaceInfo> wkInfos)
        {
            // Collects every reported workspace, so a test can check that exactly one was deleted.
            mDeletedWorkspaces.AddRange(wkInfos);
        }

        void IDeleteRepositoriesListener.OnDeleteRepositories(IList<RepositoryInfo> repInfos)
        {
            mDeletedRepositories.AddRange(repInfos);
        }

        /// <summary>
        /// Messages are swallowed so that no message box blocks the test.
        /// </summary>
        void GuiMessage.IGuiMessage.ShowMessage(
            string title, string message, GuiMessage.GuiMessageType messageType)
        {
        }

        GuiMessage.GuiMessageResponseButton GuiMessage.IGuiMessage.ShowQuestion(
            string title, string message, string positiveButtonText, string neutralButtonText,
            string negativeButtonText, GuiMessage.GuiMessageType messageType)
        {
            return GuiMessage.GuiMessageResponseButton.Positive;
        }

        /// <summary>
        /// Workspaces passed to any of the three open methods, in call order.
        /// </summary>
        readonly List<WorkspaceInfo> mOpened = new List<WorkspaceInfo>();
        readonly List<WorkspaceInfo> mDeletedWorkspaces = new List<WorkspaceInfo>();
        readonly List<RepositoryInfo> mDeletedRepositories = new List<RepositoryInfo>();
    }
}
