/*
 * Picks the single window to show at startup from the command-line arguments and the configuration
 * state. From first times a check of whether configuration is needed. It then walks a fixed
 * cascade in which the first matching condition opens its window and returns, and the workspace
 * itself opens by default. The order of the checks is the precedence between conflicting
 * arguments. IWindowHandler performs the actual window operations, which keeps this decision logic
 * apart from window creation.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.WebApi;

using Avalonia.Controls;

using PlasticGui;

using AppUiFramework.Theme;

using PlasticAvalonia.Configuration;
using PlasticAvalonia.Preferences;

namespace PlasticAvalonia
{
    internal static class LaunchWindow
    {
        internal static void From(
            PlasticArguments plasticArgs,
            IPlasticWebRestApi restApi,
            IWindowHandler windowHandler,
            TraceTimer.Span launchTimer,
            PlasticFlavor flavor = PlasticFlavor.Plastic)
        {
            // Captured by the timed lambda so the check's result can be read after the Add call.
            bool needConfiguration = false;

            launchTimer.Add("Check if Plastic needs config", () =>
            {
                needConfiguration = ConfigurationChecker.NeedConfiguration();
            });

            // When the Plastic flavor is unconfigured and the setting is on, the chooser window
            // replaces everything else. Other flavors fall through to the home screen below.
            if (needConfiguration && flavor.IsPlastic() &&
                PlasticGuiConfig.Get().Configuration.ShouldShowLaunchPlasticOrGluonWindow)
            {
                new LaunchPlasticOrGluonWindow(windowHandler).Show();
                return;
            }

            // An explicit request for configuration forces the home screen even when already
            // configured, ahead of any workspace or view argument.
            if (needConfiguration ||
                plasticArgs.AskForConfiguration)
            {
                windowHandler.OpenHome(launchTimer);
                return;
            }

            // A workspace given on the command line takes precedence over the current workspace
            // stored in configuration.
            string wkPath = plasticArgs.HasWorkspace ?
                plasticArgs.WorkspacePath
                : PlasticGui.Configuration.GetCurrentWorkspace.PathFromConfig();

            // With no workspace to open, every view below would lack a path, so only preferences or
            // workspace creation can open; otherwise the home screen is shown.
            if (string.IsNullOrEmpty(wkPath))
            {
                if (plasticArgs.Preferences)
                    PreferencesWindow.ShowWindow(restApi, flavor);
                else if (plasticArgs.CreateWorkspace)
                    windowHandler.OpenCreateWorkspaceDialog(launchTimer);
                else
                    windowHandler.OpenHome(launchTimer);
                return;
            }

            // Annotate outranks every other option once a workspace path exists.
            if (plasticArgs.HasToLaunchAnnotate())
            {
                windowHandler.OpenAnnotate(wkPath,
                    plasticArgs.Annotate, plasticArgs.AnnotatePath, launchTimer);
                return;
            }

            if (plasticArgs.ShowView)
            {
                windowHandler.OpenWorkspace(
                    wkPath, plasticArgs.ViewToShow, false, launchTimer);
                return;
            }

            // Preferences are reached here only when neither annotate nor a specific view was
            // requested.
            if (plasticArgs.Preferences)
            {
                PreferencesWindow.ShowWindow(restApi, flavor);
                return;
            }

            if (plasticArgs.CreateWorkspace)
            {
                windowHandler.OpenCreateWorkspaceDialog(launchTimer);
                return;
            }

            // The branch explorer argument itself is passed as the workspace path, in place of
            // wkPath.
            if (!string.IsNullOrEmpty(plasticArgs.BranchExplorer))
            {
                windowHandler.OpenWorkspace(plasticArgs.BranchExplorer,
                    ViewType.BranchExplorerView, false, launchTimer);
                return;
            }

            // Merge is the last explicit option checked.
            if (plasticArgs.HasToShowMerge())
            {
                windowHandler.Merge(
                    plasticArgs.MergeFrom, plasticArgs.MergeTo, wkPath, launchTimer);
                return;
            }

            // Default case when no option matched: open the workspace without closing other
            // workspace windows.
            windowHandler.OpenWorkspace(wkPath, false, launchTimer);
        }

        /// <summary>
        /// Window operations used by the launch cascade and by the repository window lookup.
        /// IsWindowOpened lets callers check whether a window they hold is still open before they
        /// reuse it.
        /// </summary>
        internal interface IWindowHandler
        {
            Window OpenHome(TraceTimer.Span launchTimer);

            void OpenCreateWorkspaceDialog(TraceTimer.Span launchTimer);

            void CreateAndOpenWorkspace(RepositorySpec repSpec, TraceTimer.Span launchTimer);

            Window OpenWorkspace(
                string wkPath, ViewType viewToShow, bool shouldCloseOtherWorkspaceWindows,
                TraceTimer.Span launchTimer);

            Window OpenWorkspace(
                string wkPath, bool shouldCloseOtherWorkspaceWindows,
                TraceTimer.Span launchWorkspaceTimer);

            Window OpenWorkspaceInNewWindow(WorkspaceInfo wkInfo,
                TraceTimer.Span launchWorkspaceTimer);

            IEnumerable<Window> GetExistingWindows(TraceTimer.Span launchWorkspaceTimer);

            Window OpenItemsView(
                string wkPath, bool shouldCloseOtherWorkspaceWindows,
                List<string> pathsToSelect,
                TraceTimer.Span launchWorkspaceTimer);

            Window OpenAnnotate(
                string wkPath, string revisionSpec, string cmPath,
                TraceTimer.Span launchWorkspaceTimer);

            void Merge(string srcBranch, string dstBranch, string wkPath,
                TraceTimer.Span launchWorkspaceTimer);

            bool IsWindowOpened(Window window);
        }
    }
}
