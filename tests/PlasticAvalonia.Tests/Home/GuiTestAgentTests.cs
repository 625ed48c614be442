/*
 * Starts the program on its home window. A test agent then runs on a thread-pool task and works
 * through the Testeable wrappers. It creates a workspace, renames a repository, deletes the
 * workspace after reading its alert, and deletes a repository. Meanwhile the test thread pumps the
 * dispatcher in WaitFor, so that work the agent posts to the UI thread gets run. Each agent step
 * waits with SpinWait.SpinUntil, up to TIMEOUT_MS. An exception on the agent thread is rethrown on
 * the test thread only after the window is closed and the static settings are reset.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Xunit;

using AppUiFramework;
using AppUiFramework.Testing;
using AppUiFramework.Theme;
using Codice.CM.Common;
using Codice.Client.Common;
using GuiTest.Interfaces.Plastic;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs;
using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Tests.Home
{
    [Collection("Home")]
    public class GuiTestAgentTests
    {
        /// <summary>
        /// The program starts on its home, as on a first run; the agent, on its own thread as a GUI
        /// test agent is, drives the windows through the test hooks.
        /// </summary>
        [AvaloniaFact]
        public void TheAgentCreatesAWorkspaceRenamesAndDeletesARepositoryAndReadsAnAlert()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                // Not disposed: the window handler keeps looking windows up in it after the test.
                ClassicDesktopStyleApplicationLifetime lifetime = new ClassicDesktopStyleApplicationLifetime();
                // GuiMessage and WindowHandler.IsUnitTesting are static, so both are set before
                // the home opens and reset once the agent has finished.
                ClientConfig.Configure("local", "alice");
                driver.CreateRepository("art");
                driver.CreateRepository("game");
                GuiMessage.Initialize(new PlasticGuiMessage(null));
                WindowHandler.IsUnitTesting = true;

                LaunchWindow.IWindowHandler windowHandler = new WindowHandler(null,
                    GuiHelpEvents.InitFromFile(SaveGuiHelpEvents.GetPlasticFilePath()), null, lifetime,
                    new OpenedCodeReviewWindows());
                PlasticWindow window = (PlasticWindow)windowHandler.OpenHome(TraceTimer.Span.Empty);

                // The agent runs off the UI thread, so it can block in SpinUntil while the test
                // thread keeps the dispatcher running.
                Task agent = Task.Run(() => RunAgent(window));
                WaitFor(() => agent.IsCompleted);
                window.Close();
                WindowHandler.IsUnitTesting = false;
                GuiMessage.Initialize(null);

                // Rethrows any assertion failure from the agent thread, after the cleanup above
                // has run.
                agent.GetAwaiter().GetResult();
            }
        }

        static void RunAgent(PlasticWindow window)
        {
            ITesteableWindowHandler windowHandler = new TesteableWindowHandler();
            ITesteableWorkspaceWindow workspaceWindow = new TesteableWorkspaceWindow(window);
            TesteableHelper helper = new TesteableHelper();
            RepositoriesWithWorkspacesPanel home = window.HomePanel.Sidebar;

            helper.ClickButton(home.NewWorkspaceButton);

            ITesteableCreateWorkspaceDialog createWorkspace = new TesteableCreateWorkspaceDialog(
                TesteableHelper.GetActiveTypedObject<CreateWorkspaceDialog>());
            // The combo box fills asynchronously. "art" is the preselected repository, so "game"
            // has to be picked through the explorer dialog.
            SpinWait.SpinUntil(createWorkspace.IsRepositoryComboBoxFilled, TIMEOUT_MS);
            Assert.Equal("art", createWorkspace.GetSelectedRepositoryComboBoxText());
            createWorkspace.ChangeWorkspaceNameEntry("game-wk");
            createWorkspace.ClickChooseButton();

            ITesteableRepositoryExplorerDialog explorer = workspaceWindow.GetTesteableRepositoryExplorerDialog();
            SpinWait.SpinUntil(() => explorer.GetRepositoriesCount() == 2, TIMEOUT_MS);
            explorer.SelectRepository("game");
            explorer.ClickOkButton();
            // Waits until the explorer's choice has reached the combo box before clicking create.
            SpinWait.SpinUntil(() => createWorkspace.GetSelectedRepositoryComboBoxText() == "game", TIMEOUT_MS);
            createWorkspace.ClickCreateButton();

            // A workspace window title that starts with "game-wk - " shows the new workspace
            // opened.
            Assert.True(SpinWait.SpinUntil(
                () => workspaceWindow.GetWindowTitle().StartsWith("game-wk - "), TIMEOUT_MS));
            WorkspaceInfo wkInfo = PlasticGui.Plastic.API.GetAllWorkspaces().Single();
            Assert.Equal("game", PlasticGui.Plastic.API.GetRepositorySpec(wkInfo).Name);
            // No unexpected message has been shown up to this point.
            Assert.Empty(windowHandler.GetUnexpectedDisplayedMessages());

            helper.ClickButton(window.Topbar.HomeButton);
            Select(home.RepositoriesList, "game");
            helper.ClickButton(home.RenameRepositoryButton);
            ITesteableRenameRepositoryDialog rename = new TesteableRenameRepositoryDialog(
                TesteableHelper.GetActiveTypedObject<InputTextDialog>());
            rename.ChangeRepositoryNameEntry("game2");
            rename.ClickRenameButton();
            Select(home.RepositoriesList, "game2");

            // The confirmation is a modal box the click waits on, so the click is not waited for.
            Select(home.WorkspacesList, "game-wk");
            Dispatcher.UIThread.Post(() => home.DeleteWorkspaceButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)));
            ITesteablePlasticAlert alert = workspaceWindow.GetTesteablePlasticAlert("game-wk");
            // The alert's text, which names the workspace, appears in the handler's displayed
            // messages.
            Assert.Contains("game-wk", windowHandler.GetUnexpectedDisplayedMessages());
            alert.ClickDeleteButton();
            Assert.True(SpinWait.SpinUntil(() => PlasticGui.Plastic.API.GetAllWorkspaces().Count == 0, TIMEOUT_MS));

            Select(home.RepositoriesList, "game2");
            helper.ClickButton(home.DeleteRepositoryButton);
            ITesteableDeleteRepositoryDialog delete = new TesteableDeleteRepositoryDialog(
                TesteableHelper.GetActiveTypedObject<DeleteRepositoryDialog>());
            // A name that is not the repository's keeps OK disabled; only the exact name "game2"
            // enables it.
            delete.EnterText("game");
            Assert.False(delete.IsOkButtonEnabled());
            delete.EnterText("game2");
            delete.ClickOkButton();
            // After the delete, only "art" is left on the "local" server.
            Assert.True(SpinWait.SpinUntil(() => PlasticGui.Plastic.API.GetAllRepositories("local").Count == 1, TIMEOUT_MS));
            Assert.Equal("art", PlasticGui.Plastic.API.GetAllRepositories("local")[0].Name);
        }

        /// <summary>
        /// Waits for the list to show the named entry and selects it.
        /// </summary>
        static void Select(ListBox list, string name)
        {
            object item = null;
            SpinWait.SpinUntil(() =>
            {
                // The items are read on the UI thread through GUIActionRunner on every poll of the
                // condition.
                GUIActionRunner.RunGuiAction(() => item = list.Items.FirstOrDefault(i => Name(i) == name));
                return item != null;
            }, TIMEOUT_MS);

            // If the entry never appeared, item is still null when it is assigned.
            GUIActionRunner.RunGuiAction(() => list.SelectedItem = item);
        }

        static string Name(object item)
        {
            // Lists hold either RepositoryInfo or WorkspaceInfo; any other item fails the cast.
            return item is RepositoryInfo repInfo ? repInfo.Name : ((WorkspaceInfo)item).Name;
        }

        /// <summary>
        /// Runs the dispatcher's jobs on the calling thread every 5 ms until the condition holds or
        /// 60000 ms pass, then returns without failing.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < TIMEOUT_MS * 4)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Each agent step waits up to 15000 ms; WaitFor allows four times this, 60000 ms, for the
        /// whole agent.
        /// </summary>
        const int TIMEOUT_MS = 15000;
    }
}
