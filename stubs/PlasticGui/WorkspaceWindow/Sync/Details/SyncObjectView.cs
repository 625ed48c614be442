// Stand-in for the GUI library's texts of the sync view tree's columns (name, comment, creation
// date, owner, GUID) for each kind of row.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Sync.Details
{
    public static class SyncObjectView
    {
        public static string GetColumnText(SyncReplicationSource source, string columnName)
        {
            return IsNameColumn(columnName) ? source.Repository.ToString() : string.Empty;
        }

        public static string GetColumnText(SyncReplicationTarget target, string columnName)
        {
            return IsNameColumn(columnName) ? target.Repository.ToString() : string.Empty;
        }

        public static string GetColumnText(Status status, string columnName)
        {
            return IsNameColumn(columnName) ? status.Message : string.Empty;
        }

        public static string GetColumnText(PendingBranch pendingBranch, string columnName, string server)
        {
            return GetBranchColumnText(pendingBranch.Branch, columnName, server);
        }

        public static string GetColumnText(ExcludedBranch excludedBranch, string columnName, string server)
        {
            return GetBranchColumnText(excludedBranch.Branch, columnName, server);
        }

        static string GetBranchColumnText(BranchInfo branch, string columnName, string server)
        {
            if (IsNameColumn(columnName))
                return branch.Name;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblComment))
                return branch.Comment ?? string.Empty;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblCreationDate))
                return branch.LocalTimeStamp.ToString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblOwner))
                return branch.Owner == null ? string.Empty : branch.Owner.Data;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblGuid))
                return branch.GUID.ToString();

            return string.Empty;
        }

        static bool IsNameColumn(string columnName)
        {
            return columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblBranchName);
        }
    }
}
