/*
 * Checks that a tool in the user's externaltools.conf appears in the external tools submenu only
 * when its target matches, and that clicking it runs the command. The test class is itself the
 * menu's operations. It reports the ChangeInPendingChanges target and the workspace, and launches
 * tools on mSelectedPath, so both fields must be set before the menu is built.
 */
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Xunit;

using Codice.Client.BaseCommands.Config;
using Codice.CM.Common;
using Codice.Utils;
using PlasticGui.WorkspaceWindow.ExternalTools;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.ExternalTools;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class ExternalToolsMenuTests : IExternalToolsMenuOperations
    {
        [AvaloniaFact]
        public void AConfiguredToolRunsOnTheSelectedChange()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                mWkInfo = wk.WkInfo;
                mSelectedPath = wk.GetPath("touched.txt");
                // The Branches tool does not match the reported target and must stay out of the
                // submenu. The touch tool gets the selected path as @object, and that file
                // appearing is what shows the tool ran.
                File.WriteAllLines(UserConfigFolder.GetConfigFile("externaltools.conf"), new[]
                {
                    "# target | name | command | arguments",
                    "Branches | Branch report | true",
                    "ChangeInPendingChanges | Touch it | touch | @object"
                });

                ExternalToolsMenu menu = new ExternalToolsMenu(GlobalConfig.Instance, this);
                MenuItem submenu = menu.GetExternalToolsSubmenuItem();
                // Fills the submenu from the config; the submenu is visible only when some tool
                // matches.
                menu.UpdateMenuItems();

                Assert.True(submenu.IsVisible);
                MenuItem touch = submenu.Items.OfType<MenuItem>().Single();
                Assert.Equal("Touch it", touch.Header);

                touch.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

                // The tool runs as a process of its own.
                for (int i = 0; i < 50 && !File.Exists(mSelectedPath); i++)
                    DialogDriver.RunPendingWork();

                Assert.True(File.Exists(mSelectedPath));
            }
        }

        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool)
        {
            // Runs the tool on the selected path, with the workspace root as the last argument.
            LaunchExternalToolOperation.Run(tool, mSelectedPath, string.Empty, mWkInfo.ClientPath);
        }

        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            return ExternalTool.ExternalToolTarget.ChangeInPendingChanges;
        }

        WorkspaceInfo mWkInfo;
        string mSelectedPath;
    }
}
