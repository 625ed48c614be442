// Stands in for the GUI library's texts of a merge explanation: a contributor's role and its changeset.
using Codice.Client.BaseCommands.BranchExplorer;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeExplanationTextBuilder
    {
        public static string GetChangesetLabel(PlasticLocalization.Name role, long changesetId)
        {
            return string.Format("{0} (cs:{1})", PlasticLocalization.GetString(role), changesetId);
        }

        public static bool HasSingleRole(ContributorRole role)
        {
            return role == ContributorRole.Base || role == ContributorRole.Destination ||
                role == ContributorRole.Incoming;
        }

        // The source of the merge is what comes in to the destination.
        public static string GetContributorCaption(ContributorRole role)
        {
            switch (role)
            {
                case ContributorRole.Base:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.BaseLabel);
                case ContributorRole.Destination:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DestinationLabel);
                case ContributorRole.Incoming:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.SourceLabel);
                default:
                    return string.Empty;
            }
        }
    }
}
