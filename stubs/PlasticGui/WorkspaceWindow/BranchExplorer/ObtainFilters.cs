// Stand-in for the GUI library's branch explorer filters from the options' rules: the branches
// the enabled inclusion rules find (all when there are none), less those the exclusion rules find.
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public static class ObtainFilters
    {
        public static FilterCollection FromRules(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, List<Rule> rules)
        {
            FilterCollection result = new FilterCollection();

            if (rules == null)
                return result;

            foreach (Rule rule in rules)
            {
                if (!rule.IsEnabled || string.IsNullOrEmpty(rule.Query))
                    continue;

                if (rule.RuleType == Rule.Type.Inclusion)
                {
                    if (result.IncludedBranchIds == null)
                        result.IncludedBranchIds = new HashSet<long>();

                    result.IncludedBranchIds.UnionWith(FindBranches(repSpec, rule.Query));
                    continue;
                }

                if (rule.RuleType == Rule.Type.Exclusion)
                    result.ExcludedBranchIds.UnionWith(FindBranches(repSpec, rule.Query));
            }

            return result;
        }

        static IEnumerable<long> FindBranches(RepositorySpec repSpec, string conditions)
        {
            List<long> result = new List<long>();

            foreach (IList rows in Plastic.API.FindQuery(
                         repSpec, string.Format("find branch where {0}", conditions)).Result)
            {
                foreach (object row in rows)
                {
                    if (row is BranchInfo branch)
                        result.Add(branch.Id);
                }
            }

            return result;
        }
    }

    public class CustomFilterData
    {
        public List<long> BranchIds { get; set; } = new List<long>();
    }

    public static class CustomBranchExplorer
    {
        public static FilterCollection BuildCustomSelectedBranchesFilter(CustomFilterData data)
        {
            return new FilterCollection { IncludedBranchIds = new HashSet<long>(data.BranchIds) };
        }
    }
}
