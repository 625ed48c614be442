/*
 * Runs LaunchWindow.From through a first run and several later launches, with the test class
 * itself as the window handler. Each handler member that matters appends a short string to mCalls,
 * so after each launch the test checks which window the launcher chose. The steps depend on order:
 * client configuration is reset, the welcome dialog saves a server, a workspace is created and
 * saved as last opened, and only then do the plain and --showview launches open it. The "Home"
 * collection keeps these tests from running in parallel with others that share client
 * configuration.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Xunit;

using AppUiFramework;
using AppUiFramework.Theme;
using Codice.CM.Common;
using Codice.Client.Common;
using PlasticGui;

using PlasticAvalonia.Configuration;
using PlasticAvalonia.Tests.Ui;

namespace PlasticAvalonia.Tests.Home
{
    [Collection("Home")]
    public class LaunchWindowTests : LaunchWindow.IWindowHandler
    {
        [AvaloniaFact]
        public void ANewUserConfiguresTheClientThenHomeOpensAndLaterTheLastWorkspaceOnTheAskedView()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                // Reset first so the launch finds no saved client setup and opens the welcome
                // dialog; the Single() below needs exactly one such dialog open.
                ClientConfig.Reset();
                LaunchWindow.From(new PlasticArguments(new string[0]), null, this,
                    TraceTimer.Span.Empty, PlasticFlavor.X);

                LaunchPlasticOrGluonWindow welcome = OpenDialogs().OfType<LaunchPlasticOrGluonWindow>().Single();
                welcome.ServerEntry.Text = "local";
                DialogDriver.Click(welcome.ContinueButton);

                // An exact match proves the launch made no handler call before Continue and that
                // Continue made exactly one, to home.
                Assert.Equal(new[] { "home" }, mCalls);
                Assert.Equal("local", ClientConfig.Get().GetDefaultServer());
                Assert.True(StandInServer.Store.ServerExists("local"));

                LaunchWindow.From(new PlasticArguments(new string[0]), null, this,
                    TraceTimer.Span.Empty, PlasticFlavor.X);
                // With the default server now saved, a plain launch skips the welcome dialog and
                // goes straight home.
                Assert.Equal("home", mCalls.Last());

                LaunchWindow.From(new PlasticArguments(new[] { "--createworkspace" }), null, this,
                    TraceTimer.Span.Empty, PlasticFlavor.X);
                Assert.Equal("create workspace", mCalls.Last());

                RepositorySpec repSpec = StandInServer.Store.CreateRepository("local", "game").GetRepSpec();
                // A Guid in "N" format (32 hex digits, no hyphens) keeps each run's workspace
                // folder distinct.
                string wkPath = Path.Combine(Path.GetTempPath(), "launch-wk-" + System.Guid.NewGuid().ToString("N"));
                PlasticGui.Plastic.API.CreateWorkspace("game-wk", wkPath, repSpec);
                // Saving the last opened workspace is what turns the next plain launch from home
                // into opening this path.
                PlasticGui.Plastic.ConfigAPI.SaveLastOpenedWorkspace(wkPath);

                LaunchWindow.From(new PlasticArguments(new string[0]), null, this,
                    TraceTimer.Span.Empty, PlasticFlavor.X);
                Assert.Equal("open " + wkPath, mCalls.Last());

                LaunchWindow.From(new PlasticArguments(new[] { "--showview=BranchesView" }), null, this,
                    TraceTimer.Span.Empty, PlasticFlavor.X);
                // The view is appended through ViewType's ToString, so the expected text ends with
                // the enum member name.
                Assert.Equal("open " + wkPath + " BranchesView", mCalls.Last());
            }
        }

        /// <summary>
        /// Reads a non-public static property by reflection; if it is renamed, GetProperty returns
        /// null and GetValue throws.
        /// </summary>
        static IEnumerable<PlasticDialog> OpenDialogs()
        {
            return (IEnumerable<PlasticDialog>)typeof(PlasticDialog)
                .GetProperty("OpenDialogs", BindingFlags.Static | BindingFlags.NonPublic)
                .GetValue(null);
        }

        Window LaunchWindow.IWindowHandler.OpenHome(TraceTimer.Span launchTimer)
        {
            mCalls.Add("home");
            return null;
        }

        Window LaunchWindow.IWindowHandler.OpenWorkspace(
            string wkPath, ViewType viewToShow, bool shouldCloseOtherWorkspaceWindows, TraceTimer.Span launchTimer)
        {
            mCalls.Add("open " + wkPath + " " + viewToShow);
            return null;
        }

        Window LaunchWindow.IWindowHandler.OpenWorkspace(
            string wkPath, bool shouldCloseOtherWorkspaceWindows, TraceTimer.Span launchWorkspaceTimer)
        {
            mCalls.Add("open " + wkPath);
            return null;
        }

        /// <summary>
        /// The remaining handler members record nothing, so a launch that reaches one of them
        /// leaves mCalls unchanged and the Last() checks fail.
        /// </summary>
        void LaunchWindow.IWindowHandler.OpenCreateWorkspaceDialog(TraceTimer.Span launchTimer) { mCalls.Add("create workspace"); }
        void LaunchWindow.IWindowHandler.CreateAndOpenWorkspace(RepositorySpec repSpec, TraceTimer.Span launchTimer) { }
        Window LaunchWindow.IWindowHandler.OpenWorkspaceInNewWindow(WorkspaceInfo wkInfo, TraceTimer.Span launchWorkspaceTimer) { return null; }
        IEnumerable<Window> LaunchWindow.IWindowHandler.GetExistingWindows(TraceTimer.Span launchWorkspaceTimer) { return null; }
        Window LaunchWindow.IWindowHandler.OpenItemsView(string wkPath, bool shouldCloseOtherWorkspaceWindows, List<string> pathsToSelect, TraceTimer.Span launchWorkspaceTimer) { return null; }
        Window LaunchWindow.IWindowHandler.OpenAnnotate(string wkPath, string revisionSpec, string cmPath, TraceTimer.Span launchWorkspaceTimer) { return null; }
        void LaunchWindow.IWindowHandler.Merge(string srcBranch, string dstBranch, string wkPath, TraceTimer.Span launchWorkspaceTimer) { }
        bool LaunchWindow.IWindowHandler.IsWindowOpened(Window window) { return false; }

        readonly List<string> mCalls = new List<string>();
    }
}
