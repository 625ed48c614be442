/*
 * Turns an outside request for a changeset, branch, label or shelve into a DiffWindow. Each launch
 * method asks the window handler for the current pending, incoming and shelved changes updaters
 * and the workspace window at call time. It packs them, together with the object read from the
 * repository, into DiffWindowParameters and hands them to Launch. Launch opens the window and then
 * lets the handler make it the main window. A label launch resolves the label's changeset first
 * and then follows the changeset path.
 */
using Avalonia.Controls;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// Opens the diff windows asked for from outside the workspace views (a diff link, the
    /// command line): they take the active workspace window's updaters, and the first one
    /// opened while no window is open becomes the application's main window.
    /// </summary>
    internal class DiffWindowLauncher
    {
        /// <summary>
        /// What the launcher needs from the application: the getters are called once per launch, so
        /// each window gets whatever updaters are current when it is opened.
        /// </summary>
        internal interface IWindowHandler
        {
            /// <summary>
            /// Called after every launch with the new window; the handler decides whether it
            /// becomes the main window.
            /// </summary>
            void SetMainWindowIfNotSet(Window window);
            IPendingChangesUpdater GetPendingChangesUpdater();
            IIncomingChangesUpdater GetIncomingChangesUpdater();
            IShelvedChangesUpdater GetShelvedChangesUpdater();
            IWorkspaceWindow GetWorkspaceWindow();
        }

        internal DiffWindowLauncher(IWindowHandler windowHandler)
        {
            mWindowHandler = windowHandler;
        }

        /// <summary>
        /// The changeset info is read from the repository synchronously, before the window opens,
        /// so a failing lookup throws out of this call and no window is opened.
        /// </summary>
        internal DiffWindow LaunchChangesetDiffs(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, long changesetId)
        {
            return Launch(DiffWindowParametersBuilder.Build(
                wkInfo, repSpec, null,
                mWindowHandler.GetPendingChangesUpdater(),
                mWindowHandler.GetIncomingChangesUpdater(),
                mWindowHandler.GetShelvedChangesUpdater(),
                mWindowHandler.GetWorkspaceWindow(),
                Plastic.API.GetChangesetInfoFromId(repSpec, changesetId)));
        }

        /// <summary>
        /// Same path as the changeset launch, but the repository object is the branch info looked
        /// up by its name.
        /// </summary>
        internal DiffWindow LaunchBranchDiffs(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, string branchName)
        {
            return Launch(DiffWindowParametersBuilder.Build(
                wkInfo, repSpec, null,
                mWindowHandler.GetPendingChangesUpdater(),
                mWindowHandler.GetIncomingChangesUpdater(),
                mWindowHandler.GetShelvedChangesUpdater(),
                mWindowHandler.GetWorkspaceWindow(),
                Plastic.API.GetBranchInfo(repSpec, branchName)));
        }

        /// <summary>
        /// A label's changes are those of the changeset it marks.
        /// </summary>
        internal DiffWindow LaunchLabelDiffs(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, long labelId)
        {
            return LaunchChangesetDiffs(
                wkInfo, repSpec, Plastic.API.GetMarkerInfo(repSpec, labelId).Changeset);
        }

        /// <summary>
        /// Shelves go through BuildForShelve with only their id; no repository object is read here.
        /// </summary>
        internal DiffWindow LaunchShelveDiffs(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, long shelveId)
        {
            return Launch(DiffWindowParametersBuilder.BuildForShelve(
                wkInfo, repSpec, null,
                mWindowHandler.GetPendingChangesUpdater(),
                mWindowHandler.GetIncomingChangesUpdater(),
                mWindowHandler.GetShelvedChangesUpdater(),
                mWindowHandler.GetWorkspaceWindow(),
                shelveId));
        }

        /// <summary>
        /// Shared tail of every launch: the window is built first, so the handler always receives
        /// an existing window.
        /// </summary>
        DiffWindow Launch(DiffWindowParameters parameters)
        {
            DiffWindow result = DiffWindow.Diff(parameters, null, null);
            mWindowHandler.SetMainWindowIfNotSet(result);
            return result;
        }

        /// <summary>
        /// Set once in the constructor; every launch reads its updaters and workspace window
        /// through it.
        /// </summary>
        readonly IWindowHandler mWindowHandler;
    }
}
