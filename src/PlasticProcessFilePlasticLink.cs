/*
 * Opens a file link. It parses the link's repository, path, branch and changeset, and looks the
 * branch and changeset up in the background. It then opens or creates a workspace on them and
 * selects the linked path in its items view. Links missing a repository or path, or with a
 * non-numeric changeset, are dropped silently.
 */
using System;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.Gluon.WorkspaceWindow.Views.WorkspaceExplorer;

using Codice.Client.Common.EventTracking;
using PlasticAvalonia.WorkspaceWindow.Views.Items;

namespace PlasticAvalonia
{
    internal static class PlasticProcessFilePlasticLink
    {
        internal static void ProcessLink(string link, LaunchWindow.IWindowHandler launchWindow)
        {
            // A malformed link makes new Uri throw, and that exception reaches the caller.
            Uri uri = new Uri(link);

            RepositorySpec repSpec = PlasticGui.CreateRepSpecFromUri.GetRepSpecFromUri(uri);
            string pathToSelect = IsFilePlasticLink.GetPathFromUri(uri);
            string branch = IsFilePlasticLink.GetBranchFromUri(uri);
            string changeset = IsFilePlasticLink.GetChangesetFromUri(uri);
            // Stays -1 when the link has no changeset; it is used only when changeset text is
            // present.
            long changesetId = -1;

            if (repSpec == null)
                return;

            if(string.IsNullOrEmpty(pathToSelect))
                return;

            // A non-numeric changeset such as "abc" makes the whole link be ignored.
            if (!string.IsNullOrEmpty(changeset))
            {
                if (!long.TryParse(changeset, out changesetId))
                    return;
            }

            TrackFeatureUseEvent.For(repSpec, "click file plastic link");

            BranchInfo branchInfo = null;
            ChangesetInfo changesetInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            // The first delegate does the server lookups; the second runs afterwards, rethrows any
            // lookup error and only then opens the workspace. A missing branch or changeset leaves
            // its info null.
            waiter.Execute(() =>
            {
                if (!string.IsNullOrEmpty(branch))
                    branchInfo = PlasticGui.Plastic.API.GetBranchInfo(repSpec, branch);

                if (!string.IsNullOrEmpty(changeset))
                    changesetInfo = PlasticGui.Plastic.API.GetChangesetInfoFromId(repSpec, changesetId);
            },
            () =>
            {
                if (waiter.Exception != null)
                    throw waiter.Exception;

                PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.OpenOrCreateWorkspace.ForRepositoryOnBranchOrChangeset(
                    repSpec,
                    null,
                    launchWindow,
                    branchInfo,
                    changesetInfo,
                    (plasticWindow, wkInfo) =>
                    {
                        SelectPath(plasticWindow, wkInfo, pathToSelect);
                    });
            });
        }

        /// <summary>
        /// Being async void, this method must catch every exception itself; each one goes to the
        /// common handler.
        /// </summary>
        private static async void SelectPath(
            PlasticWindow plasticWindow, WorkspaceInfo wkInfo, string pathToSelect)
        {
            try
            {
                plasticWindow.WorkspacePanel.WorkspaceView.ShowItemsView();

                if (plasticWindow.WorkspacePanel.WorkspaceView.Sidebar.CurrentView is ItemsView itemsView)
                {
                    // Waits for the items view to finish loading before refreshing it and
                    // selecting the path.
                    await itemsView.WaitForViewToLoadAsync();
                    itemsView.RefreshAndSelect(new System.Collections.Generic.List<string>()
                        { GetFullPathToSelect(wkInfo, pathToSelect) });
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Turns the link's repository-style path into a path under the workspace's client path,
        /// using the platform's directory separator.
        /// </summary>
        private static string GetFullPathToSelect(WorkspaceInfo wkInfo, string pathToSelect)
        {
            return WorkspacePath.GetWorkspacePathFromCmPath(
                wkInfo.ClientPath,
                pathToSelect,
                Path.DirectorySeparatorChar);
        }
    }
    }
