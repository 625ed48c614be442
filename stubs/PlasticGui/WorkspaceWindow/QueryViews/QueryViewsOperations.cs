// Stand-in for the GUI library's shared work of the query views: users and branches of a query
// result, the working object, and the display filters applied to the rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public static class QueryViewsOperations
    {
        // A query of its own while display filters are set: the filters would hide what the
        // query asks for, so the user is asked to reset them.
        public static bool ShouldResetDisplayFilters(
            string query, string defaultQuery, DisplayFilters filters)
        {
            if (filters == null)
                return false;

            if (filters.DateFilter == null && filters.BranchFilter == null && filters.UserFilter == null)
                return false;

            if (query == defaultQuery)
                return false;

            return query != QueryConstants.BuildQueryFromDateFilter(defaultQuery, filters.DateFilter);
        }

        public static List<ResolvedUser> ResolveUsers(QueryResult queryResult)
        {
            List<ResolvedUser> result = new List<ResolvedUser>();

            for (int i = 0; i < queryResult.RepInfos.Length; i++)
            {
                List<SEID> owners = queryResult.Result[i].Cast<RepObjectInfo>()
                    .Select(o => o.Owner).Where(o => o != null).Distinct().ToList();

                foreach (ResolvedUser user in Plastic.API.GetUserNames(queryResult.RepInfos[i].Server, owners))
                {
                    if (!result.Contains(user))
                        result.Add(user);
                }
            }

            return result;
        }

        public static void UpdateFilterUserNames(
            WorkspaceUIConfiguration config, UserFilter userFilter, List<ResolvedUser> availableUsers)
        {
            if (userFilter != null)
                userFilter.UpdateUserNames(availableUsers);

            foreach (UserFilter savedFilter in config.UserFilters)
                savedFilter.UpdateUserNames(availableUsers);
        }

        public static List<BranchInfo> LoadBranchesFromQueryResult(QueryResult queryResult)
        {
            List<BranchInfo> result = new List<BranchInfo>();

            foreach (RepositoryInfo repInfo in queryResult.RepInfos)
            {
                QueryResult branches = Plastic.API.FindQuery(repInfo.GetRepSpec(), "find branch");
                result.AddRange(branches.Result[0].Cast<BranchInfo>());
                // what the views load is what the cache answers, e.g. a changeset's branch name
                BranchInfoCache.Put(repInfo.GetRepSpec(), branches.Result[0].Cast<BranchInfo>());
            }

            return result;
        }

        // null for a workspace whose metadata is gone
        public static WorkingObjectInfo CalculateWorkingObject(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null || !StandInServer.WorkspaceMetadata.Exists(wkInfo.ClientPath))
                return null;

            return WorkingObjectInfo.Calculate(wkInfo);
        }

        public static bool IsWorkingBranchFilter(BranchFilter branchFilter)
        {
            if (branchFilter == null)
                return false;

            return branchFilter.FilterName == PlasticLocalization.GetString(
                    PlasticLocalization.Name.CurrentBranchFilterName)
                || branchFilter.FilterName == PlasticLocalization.GetString(
                    PlasticLocalization.Name.WorkingBranchFilter);
        }

        // The user and branch filters are applied here; the date filter is part of the query.
        public static List<object> FilterObjects(
            List<object> objects, List<BranchInfo> branches, DisplayFilters filters)
        {
            if (filters == null)
                return new List<object>(objects);

            return objects.Where(o => IsShown(GetRepObject(o), branches, filters)).ToList();
        }

        static bool IsShown(RepObjectInfo repObject, List<BranchInfo> branches, DisplayFilters filters)
        {
            if (filters.UserFilter != null && !filters.UserFilter.Contains(repObject.Owner))
                return false;

            if (filters.BranchFilter == null)
                return true;

            Guid? branchGuid = GetBranchGuid(repObject, branches);

            return branchGuid == null || filters.BranchFilter.Contains(branchGuid.Value);
        }

        static Guid? GetBranchGuid(RepObjectInfo repObject, List<BranchInfo> branches)
        {
            if (repObject is BranchInfo)
                return repObject.GUID;

            long branchId;

            if (repObject is ChangesetInfo)
                branchId = ((ChangesetInfo)repObject).BranchId;
            else if (repObject is MarkerExtendedInfo)
                branchId = ((MarkerExtendedInfo)repObject).BranchId;
            else
                return null;

            if (branches == null)
                return null;

            BranchInfo branch = branches.FirstOrDefault(
                b => b.Id == branchId && b.RepId == repObject.RepId);

            return branch == null ? (Guid?)null : branch.GUID;
        }

        static RepObjectInfo GetRepObject(object row)
        {
            ViewQueryResult.ExtendedRepObjectInfo extended = row as ViewQueryResult.ExtendedRepObjectInfo;
            return extended == null ? (RepObjectInfo)row : extended.RepObjectInfo;
        }
    }
}
