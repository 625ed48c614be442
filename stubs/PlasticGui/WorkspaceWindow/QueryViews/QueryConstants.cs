// Stand-in for the GUI library's default queries of the query views and the date clause the
// display date filter adds to them.
using System;
using System.Globalization;

using Codice.Client.BaseCommands.LayoutFilters;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public static class QueryConstants
    {
        public static string GetChangesetsQuery()
        {
            return BuildQueryFromDateFilter("find changeset", DateFilter.OneMonthAgo);
        }

        // Changesets of hidden branches are told apart by the view's fill, not by the query, so
        // the query stays the default one that the display filters recognise.
        public static string BuildChangesetsQuery(DateFilter dateFilter, bool bShowHiddenChangesets)
        {
            return BuildQueryFromDateFilter("find changeset", dateFilter);
        }

        public static string BuildHiddenBranchesQuery()
        {
            return "find branch where hidden = 'true'";
        }

        // A review's last activity is its modification date.
        public static string BuildQueryFromLastActivityFilter(string findQuery, DateFilter dateFilter)
        {
            return BuildQueryFromDateFilter(findQuery, dateFilter, "modifieddate");
        }

        public static string BuildQueryFromDateFilter(string findQuery, DateFilter dateFilter)
        {
            return BuildQueryFromDateFilter(findQuery, dateFilter, "date");
        }

        static string BuildQueryFromDateFilter(string findQuery, DateFilter dateFilter, string field)
        {
            DateTime? sinceDate = dateFilter == null ? null : dateFilter.GetSinceDate();

            if (sinceDate == null)
                return findQuery;

            string condition = string.Format(
                "{0} >= '{1}'", field, sinceDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));

            return findQuery.IndexOf(" where ", StringComparison.OrdinalIgnoreCase) >= 0
                ? findQuery + " and " + condition
                : findQuery + " where " + condition;
        }
    }
}
