// Stands in for the GUI library's texts of a merge explanation: a contributor's role and its changeset.
namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeExplanationTextBuilder
    {
        public static string GetChangesetLabel(PlasticLocalization.Name role, long changesetId)
        {
            return string.Format("{0} (cs:{1})", PlasticLocalization.GetString(role), changesetId);
        }
    }
}
