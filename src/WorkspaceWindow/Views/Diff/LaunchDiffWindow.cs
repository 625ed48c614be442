using System;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// Opens the diffs of the changeset a diff link names, against a workspace on its repository
    /// when there is one; a link naming no changeset opens nothing.
    /// </summary>
    internal static class LaunchDiffWindow
    {
        internal static DiffWindow FromArgs(PlasticArguments args, DiffWindowLauncher diffWindowLauncher)
        {
            Uri link = PlasticLink.Parse(args.DiffPlasticLink);
            RepositorySpec repSpec = CreateRepSpecFromUri.GetRepSpecFromUri(link);
            long changesetId;

            if (repSpec == null ||
                !long.TryParse(PlasticLink.GetParameter(link, "changeset"), out changesetId))
                return null;

            WorkspaceInfo wkInfo = GetWorkspaceMatching.RepSpec(
                Plastic.API.GetAllWorkspaces(), repSpec);

            return diffWindowLauncher.LaunchChangesetDiffs(wkInfo, repSpec, changesetId);
        }
    }
}
