/*
 * Opens top-level windows that host a DiffView for the given diff parameters. Every creation path
 * goes through Diff, which constructs the window and shows it. The constructor registers the
 * window with IRegisterDiffWindows and unregisters it when it closes. The Launch and DiffBranches
 * helpers build the parameters from a changeset, a branch or two branches, and show the window
 * without an owner.
 */
using Avalonia.Controls;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// A window with the differences of a changeset, a branch, a label, a shelve or two of them;
    /// the workspace window that opened it is told so that it can close it.
    /// </summary>
    internal class DiffWindow : Window
    {
        internal DiffView DiffView { get { return mDiffView; } }

        /// <summary>
        /// Private, so windows are made only through Diff.
        /// </summary>
        DiffWindow(DiffWindowParameters parameters, IRegisterDiffWindows registerDiffWindows)
        {
            mRegisterDiffWindows = registerDiffWindows;

            Title = parameters.Title;
            Width = 1200;
            Height = 750;

            mDiffView = new DiffView(parameters);
            Content = mDiffView;

            // With no register, the window is shown but never registered or unregistered.
            if (mRegisterDiffWindows != null)
            {
                mRegisterDiffWindows.RegisterDiffWindow(this);
                // Unregistering on Closed keeps the register from holding windows that are gone.
                Closed += (sender, e) => mRegisterDiffWindows.UnregisterDiffWindow(this);
            }
        }

        internal static DiffWindow Diff(
            DiffWindowParameters parameters,
            IRegisterDiffWindows registerDiffWindows,
            Window owner)
        {
            DiffWindow result = new DiffWindow(parameters, registerDiffWindows);

            // With an owner the window is tied to it; without one it stands alone.
            if (owner != null)
                result.Show(owner);
            else
                result.Show();

            return result;
        }

        internal static DiffWindow LaunchChangesetDiffs(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            long changesetId)
        {
            // Read on the calling thread before the window is created, so if this call throws, no
            // window is made.
            ChangesetInfo changeset = Plastic.API.GetChangesetInfoFromId(repSpec, changesetId);

            // A null owner: the window is not owned by the caller's window.
            return Diff(DiffWindowParametersBuilder.Build(
                wkInfo, repSpec, refreshView, pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceWindow, changeset),
                registerDiffWindows, null);
        }

        internal static DiffWindow LaunchBranchDiffs(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            BranchInfo branch)
        {
            // Built straight from the branch info, with no extra lookup.
            return Diff(DiffWindowParametersBuilder.Build(
                wkInfo, repSpec, refreshView, pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceWindow, branch),
                registerDiffWindows, null);
        }

        internal static DiffWindow DiffBranches(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IProgressControls progressControls,
            BranchInfo sourceBranch,
            BranchInfo destinationBranch)
        {
            // The first branch is the source and the second the destination of the comparison.
            return Diff(DiffWindowParametersBuilder.Build(
                wkInfo, repSpec, refreshView, pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceWindow, sourceBranch, destinationBranch),
                registerDiffWindows, null);
        }

        readonly DiffView mDiffView;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
    }
}
