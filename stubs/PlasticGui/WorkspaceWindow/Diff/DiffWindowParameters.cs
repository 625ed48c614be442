// Stands in for the GUI library's diff window request: what two trees of a repository to compare, and who to tell afterwards.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class DiffWindowParameters
    {
        public WorkspaceInfo WkInfo { get; set; }
        public RepositorySpec RepSpec { get; set; }
        public string Title { get; set; }

        public long SourceChangesetId { get; set; }
        public long DestinationChangesetId { get; set; }
        public bool DestinationIsShelve { get; set; }

        public IRefreshView RefreshView { get; set; }
        public IPendingChangesUpdater PendingChangesUpdater { get; set; }
        public IIncomingChangesUpdater IncomingChangesUpdater { get; set; }
        public IShelvedChangesUpdater ShelvedChangesUpdater { get; set; }
        public IWorkspaceWindow WorkspaceWindow { get; set; }
    }
}
