using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

using static AppUiFramework.Theme.TraceTimer;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    internal static partial class OpenOrCreateWorkspace
    {
        /// <summary>
        /// A repository link opens a workspace already on the repository, or creates one.
        /// </summary>
        internal static void FromPlasticLink(
            string link,
            LaunchWindow.IWindowHandler launchWindowHandler,
            List<WorkspaceInfo> allWorkspaces)
        {
            Uri uri;
            RepositorySpec repSpec = Uri.TryCreate(link, UriKind.Absolute, out uri) ?
                CreateRepSpecFromUri.GetRepSpecFromUri(uri) : null;

            if (repSpec == null)
            {
                GuiMessage.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.InvalidRepositoryLink, link));
                return;
            }

            WorkspaceInfo wkInfo = GetWorkspaceMatching.RepSpec(allWorkspaces, repSpec);

            if (wkInfo == null)
            {
                launchWindowHandler.CreateAndOpenWorkspace(repSpec, Span.Empty);
                return;
            }

            launchWindowHandler.OpenWorkspace(wkInfo.ClientPath, false, Span.Empty);
        }
    }
}
