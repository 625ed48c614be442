/*
 * Builds a function that, each time it is called, collects the current GUI and client settings
 * plus a window's screen resolution into one extra-info string for a ping event. Each part comes
 * from a GetPingEventExtraInfo helper, and the parts are joined in a fixed order, starting with
 * the resolution.
 */
using PlasticGui;

namespace PlasticAvalonia
{
    internal static class BuildGetEventExtraInfoFunction
    {
        internal static System.Func<string> ForPingEvent(
            System.Func<Avalonia.Controls.Window> getWindow)
        {
            return () =>
            {
                // Configuration is read on each call rather than when the function is built, so
                // later settings changes are reflected.
                PlasticGuiConfigData guiConfig = PlasticGuiConfig.Get().Configuration;
                Codice.Client.Common.ClientConfigData clientConfig = Codice.Client.Common.ClientConfig.Get().GetClientConfigData();

                return GetScreenResolution(getWindow)
                    + GetPingEventExtraInfo.GetTheme(PlasticGuiConfig.GetConfigFile())
                    + GetPingEventExtraInfo.GetChangelistsEnabled(guiConfig)
                    + GetPingEventExtraInfo.GetHelpDisabled(guiConfig)
                    + GetPingEventExtraInfo.GetPendingChangesTreeViewModeEnabled(guiConfig)
                    + GetPingEventExtraInfo.GetBranchesTreeViewModeEnabled(guiConfig)
                    + GetPingEventExtraInfo.GetPendingChangesGroupInCategoriesDisabled(guiConfig)
                    + GetPingEventExtraInfo.GetSwitchBehaviorWithChangedItems(clientConfig)
                    + GetPingEventExtraInfo.GetBranchExplorerDisplayOptions(
                        PlasticGui.Configuration.GetCurrentWorkspace.InfoFromConfig());
            };
        }

        static string GetScreenResolution(System.Func<Avalonia.Controls.Window> getWindow)
        {
            // Stays null when getWindow returns null, which makes the resolution part empty.
            string resolution = null;

            AppUiFramework.GUIActionRunner.RunGuiAction(() =>
            {
                var window = getWindow.Invoke();

                if (window == null)
                    return;

                resolution = AppUiFramework.ScreenResolution.Get(window);
            });

            if (resolution == null)
                return string.Empty;

            // For a resolution string R, the part is ":screenresolution=R".
            return string.Format(":screenresolution={0}", resolution);
        }
    }
}
