using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Xunit;

using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.Client.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow;
using PlasticAvalonia.WorkspaceWindow.Sidebar;

namespace PlasticAvalonia.Tests.Home
{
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
                    Assert.Equal(11, tabs.Count);

                    HashSet<Panel> shown = new HashSet<Panel>();
                    foreach (TabStripItem tab in tabs)
                    {
                        sidebar.TabStrip.SelectedItem = tab;
                        DialogDriver.RunPendingWork();

                        Assert.Same(tab, sidebar.TabStrip.SelectedItem);
                        Assert.Same(sidebar.CurrentView, Assert.Single(sidebar.ViewContainer.Children));
                        shown.Add(sidebar.CurrentView);
                    }

                    // the merge request presets share one view
                    Assert.Equal(9, shown.Count);

                    // the stand-in refuses the licence: its notice shows above the views
                    Assert.True(window.WorkspacePanel.WorkspaceView.Children
                        .OfType<WorkspaceLicenseNotification>().Single().IsVisible);
                    Assert.Empty(mMessages);
                }
                finally
                {
                    window.Close();
                }
            }
        }

        PlasticWindow OpenWorkspaceWindow(DialogDriver driver, ViewType viewType)
        {
            GuiMessage.Initialize(this);
            WindowHandler.IsUnitTesting = true;
            StandInServer.ClientConfiguration.Configure("local", "alice");
            RepositorySpec repSpec = driver.CreateRepository("game");
            string wkPath = Path.Combine(Path.GetTempPath(), "shell-wk-" + System.Guid.NewGuid().ToString("N"));
            PlasticGui.Plastic.API.CreateWorkspace("game-wk", wkPath, repSpec);

            WindowHandler handler = new WindowHandler(
                null, new GuiHelpEvents(), null, null, new OpenedCodeReviewWindows());
            PlasticWindow window = (PlasticWindow)((LaunchWindow.IWindowHandler)handler).OpenWorkspace(
                wkPath, viewType, false, TraceTimer.Span.Empty);
            DialogDriver.RunPendingWork();
            return window;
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
            return GuiMessage.GuiMessageResponseButton.Positive;
        }

        readonly List<string> mMessages = new List<string>();
    }
}
