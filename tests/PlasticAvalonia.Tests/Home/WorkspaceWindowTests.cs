using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Xunit;

using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.Client.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticAvalonia.Tests.Tools;
using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow;
using PlasticAvalonia.WorkspaceWindow.Sidebar;

namespace PlasticAvalonia.Tests.Home
{
    /// <summary>
    /// The "Home" collection disables parallel runs: these tests change HOME and the static
    /// IsUnitTesting flags, which other tests of the collection share.
    /// </summary>
    [Collection("Home")]
    public class WorkspaceWindowTests : GuiMessage.IGuiMessage
    {
        [AvaloniaFact]
        public void TheWorkspaceWindowOpensWithTheLicenceNoticeAndItsSidebarShowsEveryView()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                PlasticWindow window = OpenWorkspaceWindow(driver, ViewType.ItemsView);

                try
                {
                    Sidebar sidebar = window.WorkspacePanel.WorkspaceView.Sidebar;
                    List<TabStripItem> tabs = sidebar.TabStrip.Items.OfType<TabStripItem>()
                        .Where(tab => tab.IsVisible).ToList();

                    Assert.Equal(ViewType.ItemsView, sidebar.CurrentViewType);
                    // Only visible tabs are counted; hidden tabs are left out of the list.
                    Assert.Equal(11, tabs.Count);

                    HashSet<Panel> shown = new HashSet<Panel>();
                    foreach (TabStripItem tab in tabs)
                    {
                        sidebar.TabStrip.SelectedItem = tab;
                        // The tab switch is completed by queued dispatcher work, so it must run
                        // before the sidebar's state is checked.
                        DialogDriver.RunPendingWork();

                        Assert.Same(tab, sidebar.TabStrip.SelectedItem);
                        // Assert.Single also proves the container holds exactly one view at a
                        // time, the current one.
                        Assert.Same(sidebar.CurrentView, Assert.Single(sidebar.ViewContainer.Children));
                        shown.Add(sidebar.CurrentView);
                    }

                    // the merge request presets share one view
                    Assert.Equal(9, shown.Count);

                    // the stand-in refuses the licence: its notice shows above the views
                    Assert.True(window.WorkspacePanel.WorkspaceView.Children
                        .OfType<WorkspaceLicenseNotification>().Single().IsVisible);
                    // Switching through every view raised no message box or question.
                    Assert.Empty(mMessages);
                }
                finally
                {
                    // Closing in finally keeps a failed assertion from leaving the window open for
                    // later tests.
                    window.Close();
                }
            }
        }

        [AvaloniaFact]
        public void ALineAppendedToTheCommandFileOpensThatWorkspaceOnThatView()
        {
            using (DialogDriver driver = new DialogDriver())
            using (ToolAppDriver app = new ToolAppDriver())
            {
                string wkPath = CreateWorkspace(driver);
                // The file already holds a line before the program starts; only the line appended
                // later names the workspace and view the test expects.
                string commandFile = app.Write("commands.txt", "an old command\n");

                // The writer empties the file before it writes the command; the empty file is read
                // in between and skipped.
                WorkspaceView wkView = StartAndWaitForAWorkspace(app,
                    () =>
                    {
                        File.WriteAllText(commandFile, string.Empty);
                        // The pause keeps the file empty long enough for the program to read it in
                        // that state before the command arrives.
                        System.Threading.Thread.Sleep(500);
                        File.AppendAllText(commandFile, wkPath + " --showview=BranchesView\n");
                    },
                    "--commandfile=" + commandFile);

                Assert.Equal(wkPath, wkView.WkInfo.ClientPath);
                Assert.Equal(ViewType.BranchesView, wkView.Sidebar.CurrentViewType);
            }
        }

        [AvaloniaFact]
        public void ARepositoryLinkOpensTheWorkspaceOnThatRepository()
        {
            using (DialogDriver driver = new DialogDriver())
            using (ToolAppDriver app = new ToolAppDriver())
            {
                string wkPath = CreateWorkspace(driver);

                // The link names the server and repository CreateWorkspace set up, so the
                // workspace found for them is the one just created.
                WorkspaceView wkView = StartAndWaitForAWorkspace(app,
                    () => { }, "plastic://repository?server=local&repository=game");

                Assert.Equal(wkPath, wkView.WkInfo.ClientPath);
            }
        }

        [AvaloniaFact]
        public void TheMergeFlagsOpenTheWorkspaceOnTheMergeView()
        {
            using (DialogDriver driver = new DialogDriver())
            using (ToolAppDriver app = new ToolAppDriver())
            {
                string wkPath = CreateWorkspace(driver);

                // Source and destination are both /main; the test only checks which view the merge
                // flags choose.
                WorkspaceView wkView = StartAndWaitForAWorkspace(app,
                    () => { }, wkPath, "--mergefrom=/main", "--mergeto=/main");

                Assert.Equal(ViewType.MergeView, wkView.Sidebar.CurrentViewType);
            }
        }

        [AvaloniaFact]
        public void AFolderThatIsNoWorkspaceShowsTheMessageNamingIt()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                CreateWorkspace(driver);
                // HOME is an existing folder apart from the temp workspace folder, so it is no
                // workspace.
                string folder = System.Environment.GetEnvironmentVariable("HOME");
                WindowHandler handler = new WindowHandler(
                    null, new GuiHelpEvents(), null, new ClassicDesktopStyleApplicationLifetime(),
                    new OpenedCodeReviewWindows());

                // Each of the four openings below, by plain path, by annotate flags, by merge
                // flags and through the items view, must raise one message naming the folder.
                LaunchWindow.From(new PlasticArguments(new[] { folder }), null, handler,
                    TraceTimer.Span.Empty, PlasticFlavor.X);
                LaunchWindow.From(new PlasticArguments(new[] { "--annotate=cs:1", "--annotatepath=/a.txt", folder }),
                    null, handler, TraceTimer.Span.Empty, PlasticFlavor.X);
                LaunchWindow.From(new PlasticArguments(new[] { "--mergefrom=/main/task", "--mergeto=/main", folder }),
                    null, handler, TraceTimer.Span.Empty, PlasticFlavor.X);
                ((LaunchWindow.IWindowHandler)handler).OpenItemsView(folder, false, null, TraceTimer.Span.Empty);

                Assert.Equal(4, mMessages.Count);
                Assert.All(mMessages, message => Assert.Contains(folder, message));
            }
        }

        // Starts the program with the arguments, runs the action, and returns the first workspace
        // its windows show; the program is shut down again.
        static WorkspaceView StartAndWaitForAWorkspace(ToolAppDriver app, System.Action action, params string[] args)
        {
            // Set before the start and reset in finally, so later tests see the flag cleared
            // again.
            PlasticApp.IsUnitTesting = true;
            ClassicDesktopStyleApplicationLifetime lifetime = app.Start(new PlasticApp(), args);

            try
            {
                action();
                // WorkspacePanel can still be null while a window loads, hence the
                // null-conditional checks.
                DialogDriver.WaitFor(() => app.Opened.OfType<PlasticWindow>()
                    .Any(w => w.WorkspacePanel?.WorkspaceView != null));

                return app.Opened.OfType<PlasticWindow>()
                    .First(w => w.WorkspacePanel?.WorkspaceView != null).WorkspacePanel.WorkspaceView;
            }
            finally
            {
                // The program is shut down even when WaitFor or the action throws.
                ToolAppDriver.Shutdown(lifetime);
                PlasticApp.IsUnitTesting = false;
            }
        }

        PlasticWindow OpenWorkspaceWindow(DialogDriver driver, ViewType viewType)
        {
            string wkPath = CreateWorkspace(driver);

            WindowHandler handler = new WindowHandler(
                null, new GuiHelpEvents(), null, new ClassicDesktopStyleApplicationLifetime(),
                new OpenedCodeReviewWindows());
            PlasticWindow window = (PlasticWindow)((LaunchWindow.IWindowHandler)handler).OpenWorkspace(
                wkPath, viewType, false, TraceTimer.Span.Empty);
            // Runs the window's queued loading work so its views are ready before the caller
            // inspects them.
            DialogDriver.RunPendingWork();
            return window;
        }

        string CreateWorkspace(DialogDriver driver)
        {
            // Must precede any window opening so that every message reaches mMessages rather than
            // a real dialog.
            GuiMessage.Initialize(this);
            WindowHandler.IsUnitTesting = true;
            StandInServer.ClientConfiguration.Configure("local", "alice");
            RepositorySpec repSpec = driver.CreateRepository("game");
            // A fresh GUID-named folder per call keeps workspaces of different tests apart.
            string wkPath = Path.Combine(Path.GetTempPath(), "shell-wk-" + System.Guid.NewGuid().ToString("N"));
            PlasticGui.Plastic.API.CreateWorkspace("game-wk", wkPath, repSpec);
            return wkPath;
        }

        void GuiMessage.IGuiMessage.ShowMessage(
            string title, string message, GuiMessage.GuiMessageType messageType)
        {
            mMessages.Add(message);
        }

        GuiMessage.GuiMessageResponseButton GuiMessage.IGuiMessage.ShowQuestion(
            string title, string message, string positiveButtonText, string neutralButtonText,
            string negativeButtonText, GuiMessage.GuiMessageType messageType)
        {
            mMessages.Add(message);
            // Every question gets the positive answer, so flows asking for confirmation go on.
            return GuiMessage.GuiMessageResponseButton.Positive;
        }

        readonly List<string> mMessages = new List<string>();
    }
}
