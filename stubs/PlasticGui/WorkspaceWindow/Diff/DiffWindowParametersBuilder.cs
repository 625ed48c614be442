// Stands in for the GUI library's diff window requests: a changeset, two changesets, two labels, a branch, two branches or a shelve.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class DiffWindowParametersBuilder
    {
        public static DiffWindowParameters Build(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater, IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater, IWorkspaceWindow workspaceWindow,
            ChangesetInfo changeset)
        {
            return Create(wkInfo, repSpec, refreshView, pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceWindow, changeset.ParentId, changeset.ChangesetId,
                Single(Changeset(changeset.ChangesetId)));
        }

        /// <summary>
        /// Two changesets (or labels, below) compare from the older to the newer, whatever the
        /// order they were selected in.
        /// </summary>
        public static DiffWindowParameters Build(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater, IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater, IWorkspaceWindow workspaceWindow,
            ChangesetInfo source, ChangesetInfo destination)
        {
            if (source.ChangesetId > destination.ChangesetId)
                return Build(wkInfo, repSpec, refreshView, pendingChangesUpdater, incomingChangesUpdater,
                    shelvedChangesUpdater, workspaceWindow, destination, source);

            return Create(wkInfo, repSpec, refreshView, pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceWindow, source.ChangesetId, destination.ChangesetId,
                Between(Changeset(source.ChangesetId), Changeset(destination.ChangesetId)));
        }

        public static DiffWindowParameters Build(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater, IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater, IWorkspaceWindow workspaceWindow,
            MarkerInfo source, MarkerInfo destination)
        {
            if (source.Changeset > destination.Changeset)
                return Build(wkInfo, repSpec, refreshView, pendingChangesUpdater, incomingChangesUpdater,
                    shelvedChangesUpdater, workspaceWindow, destination, source);

            return Create(wkInfo, repSpec, refreshView, pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceWindow, source.Changeset, destination.Changeset,
                Between(Label(source.Name), Label(destination.Name)));
        }

        /// <summary>
        /// The branch's own changes: from the changeset it starts from to its head.
        /// </summary>
        public static DiffWindowParameters Build(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater, IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater, IWorkspaceWindow workspaceWindow,
            BranchInfo branch)
        {
            return Create(wkInfo, repSpec, refreshView, pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceWindow,
                RepositoryDifferences.GetBranchBase(repSpec, branch), branch.Changeset,
                Single(Branch(branch.Name)));
        }

        public static DiffWindowParameters Build(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater, IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater, IWorkspaceWindow workspaceWindow,
            BranchInfo source, BranchInfo destination)
        {
            return Create(wkInfo, repSpec, refreshView, pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceWindow, source.Changeset, destination.Changeset,
                Between(Branch(source.Name), Branch(destination.Name)));
        }

        public static DiffWindowParameters BuildForShelve(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater, IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater, IWorkspaceWindow workspaceWindow,
            long shelveId)
        {
            DiffWindowParameters result = Create(wkInfo, repSpec, refreshView, pendingChangesUpdater,
                incomingChangesUpdater, shelvedChangesUpdater, workspaceWindow,
                RepositoryDifferences.GetShelveBase(repSpec, shelveId), shelveId,
                Single(PlasticLocalization.GetString(PlasticLocalization.Name.DiffShelveTitle, shelveId)));
            result.DestinationIsShelve = true;
            return result;
        }

        static DiffWindowParameters Create(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater, IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater, IWorkspaceWindow workspaceWindow,
            long sourceChangesetId, long destinationChangesetId, string title)
        {
            return new DiffWindowParameters
            {
                WkInfo = wkInfo,
                RepSpec = repSpec,
                Title = title,
                SourceChangesetId = sourceChangesetId,
                DestinationChangesetId = destinationChangesetId,
                RefreshView = refreshView,
                PendingChangesUpdater = pendingChangesUpdater,
                IncomingChangesUpdater = incomingChangesUpdater,
                ShelvedChangesUpdater = shelvedChangesUpdater,
                WorkspaceWindow = workspaceWindow
            };
        }

        static string Changeset(long id)
        {
            return PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangesetTitle, id);
        }

        static string Label(string name)
        {
            return PlasticLocalization.GetString(PlasticLocalization.Name.DiffLabelTitle, name);
        }

        static string Branch(string name)
        {
            return PlasticLocalization.GetString(PlasticLocalization.Name.DiffBranchTitle, name);
        }

        static string Single(string what)
        {
            return PlasticLocalization.GetString(PlasticLocalization.Name.DiffWindowTitleSingle, what);
        }

        static string Between(string source, string destination)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffWindowTitleBetween, source, destination);
        }
    }
}
