// Stands in for the GUI library's texts of an xlink expansion rule row: each branch with its repository, and whether the user defined it.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class ExpansionRuleInfoView
    {
        public static string GetColumnText(
            ExpansionRuleData rule,
            RepositorySpec sourceRepSpec,
            RepositorySpec targetRepSpec,
            string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.SourceBranchColumn))
                return GetBranchText(rule.SourceBranch, sourceRepSpec);

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.DestinationBranchColumn))
                return GetBranchText(rule.DestinationBranch, targetRepSpec);

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.UserDefinitionColumn))
                return PlasticLocalization.GetString(rule.IsUserDefined ?
                    PlasticLocalization.Name.YesButton : PlasticLocalization.Name.NoButton);

            return string.Empty;
        }

        static string GetBranchText(BranchInfo branch, RepositorySpec repSpec)
        {
            if (branch == null)
                return string.Empty;

            if (repSpec == null)
                return branch.Name;

            return string.Format("{0}@{1}", branch.Name, repSpec);
        }
    }
}
