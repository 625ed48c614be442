/*
 * Finds a Plastic window whose workspace is on a given repository, or opens one.
 * ForExistingWorkspace tries the parent window first, then scans the handler's open windows, and
 * finally searches every known workspace and opens the match in a new window.
 * IsPlasticWindowOnRepository does the matching for both window checks. The out workspace ends up
 * null whenever null is returned.
 */
using System.Collections.Generic;

using Codice.CM.Common;

using Avalonia.Controls;

using PlasticGui;

using AppUiFramework.Theme;

namespace PlasticAvalonia
{
    internal static class GetPlasticWindowOnRepository
    {
        internal static PlasticWindow ForExistingWorkspace(
            RepositorySpec repSpec,
            LaunchWindow.IWindowHandler launchWindowHandler,
            out WorkspaceInfo wkInfo,
            PlasticWindow parentPlasticWindow = null)
        {
            // The parent window is reused only if the handler still reports it open. Because of
            // short-circuiting, wkInfo is left unassigned here when it is closed, and the later
            // calls assign it.
            if (launchWindowHandler.IsWindowOpened(parentPlasticWindow) &&
                IsPlasticWindowOnRepository(repSpec, parentPlasticWindow, out wkInfo))
                return parentPlasticWindow;

            PlasticWindow existingPlasticWindow =
                GetExistingPlasticWindow(repSpec, launchWindowHandler, out wkInfo);

            if (existingPlasticWindow != null)
                return existingPlasticWindow;

            // Only reached when no open window matches, so the null wkInfo from the scan is
            // replaced.
            wkInfo = PlasticGui.WorkspaceWindow.Home.Workspaces.
                GetWorkspaceMatching.RepSpec(
                    PlasticGui.Plastic.API.GetAllWorkspaces(), repSpec);

            // No workspace on this repository, so the caller gets a null window and a null
            // workspace.
            if (wkInfo == null)
                return null;

            return (PlasticWindow)launchWindowHandler.OpenWorkspaceInNewWindow(
                wkInfo, TraceTimer.Span.Empty);
        }

        static PlasticWindow GetExistingPlasticWindow(
            RepositorySpec repSpec,
            LaunchWindow.IWindowHandler launchWindowHandler,
            out WorkspaceInfo wkInfo)
        {
            IEnumerable<Window> windows =
                launchWindowHandler.GetExistingWindows(
                    TraceTimer.Span.Empty);

            foreach (Window window in windows)
            {
                // A non-Plastic window becomes null through `as`, and the null-conditional chain
                // then yields no workspace. Each pass overwrites wkInfo, so only the matching
                // window's value survives the return.
                if (IsPlasticWindowOnRepository(repSpec, window as PlasticWindow, out wkInfo))
                    return (PlasticWindow)window;
            }

            // Reset because the last non-matching window may have left its workspace in wkInfo.
            wkInfo = null;
            return null;
        }

        static bool IsPlasticWindowOnRepository(
            RepositorySpec repSpec,
            PlasticWindow plasticWindow,
            out WorkspaceInfo wkInfo)
        {
            wkInfo = plasticWindow?.WorkspacePanel?.WorkspaceView?.WkInfo;

            if (wkInfo == null)
                return false;

            // Temporary workspaces never match, even when they are on the same repository.
            if (wkInfo.IsTemporary)
                return false;

            return repSpec.Equals(PlasticGui.Plastic.API.GetRepositorySpec(wkInfo));
        }
    }
}
