// Stand-in for the GUI library's merge request health: whether the reviewed branch can be
// merged cleanly and is approved.
namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public static class MergeRequestHealth
    {
        public enum Status
        {
            None,
            Healthy,
            Unhealthy,
            Outdated,
            HasConflicts
        }
    }
}
