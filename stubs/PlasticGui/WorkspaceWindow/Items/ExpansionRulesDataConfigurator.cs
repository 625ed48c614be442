// Stands in for the GUI library's branch expansion rules of an xlink being created or edited:
// at most one rule per source branch, the default one from the workspace's branch to the target
// changeset's branch, and the rules read back with their branches.
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class ExpansionRulesDataConfigurator
    {
        public List<ExpansionRuleData> ExpansionRules { get { return mRules; } }

        public List<ExpansionRuleData> GetExpansionRules()
        {
            return new List<ExpansionRuleData>(mRules);
        }

        // null when no rule starts from that branch
        public ExpansionRuleData GetSourceBranchRule(Guid sourceBranchGuid)
        {
            return mRules.Find(r => r.SourceBranch.GUID == sourceBranchGuid);
        }

        public void SetRules(List<ExpansionRuleData> rules)
        {
            mRules = new List<ExpansionRuleData>(rules);
        }

        public void AddRule(ExpansionRuleData rule)
        {
            mRules.Add(rule);
        }

        public void DeleteRule(ExpansionRuleData rule)
        {
            mRules.Remove(rule);
        }

        public void DeleteRule(int index)
        {
            if (index >= 0 && index < mRules.Count)
                mRules.RemoveAt(index);
        }

        public void CleanRules()
        {
            mRules.Clear();
        }

        List<ExpansionRuleData> mRules = new List<ExpansionRuleData>();
    }

    public static class ExpansionRulesDataLoader
    {
        /// <summary>
        /// The rules with their branches read from the source and target repositories; a rule
        /// whose branch is gone is left out.
        /// </summary>
        public static List<ExpansionRuleData> GetExpansionRules(
            RepositorySpec sourceRepSpec, RepositoryInfo targetRepInfo, List<ExpansionRuleData> rules)
        {
            RepositoryData source = Store.Load(sourceRepSpec);
            RepositoryData target = Store.Load(targetRepInfo.GetRepSpec());
            List<ExpansionRuleData> result = new List<ExpansionRuleData>();

            foreach (ExpansionRuleData rule in rules)
            {
                BranchInfo sourceBranch = source.Branches.Find(b => b.GUID == rule.SourceBranch.GUID);
                BranchInfo destinationBranch = target.Branches.Find(b => b.GUID == rule.DestinationBranch.GUID);

                if (sourceBranch == null || destinationBranch == null)
                    continue;

                result.Add(new ExpansionRuleData
                {
                    SourceBranch = sourceBranch,
                    DestinationBranch = destinationBranch,
                    IsUserDefined = rule.IsUserDefined
                });
            }

            return result;
        }
    }

    public static class ExpansionRuleCreator
    {
        public static ExpansionRuleData CreateDefaultRule(
            WorkspaceInfo wkInfo, RepositoryInfo targetRepInfo, ChangesetInfo changeset, string xlinkParentPath)
        {
            RepositorySpec sourceRepSpec = Workspaces.GetRepositorySpec(wkInfo);
            BranchInfo sourceBranch = Repository.FindBranch(
                Store.Load(sourceRepSpec), Workspaces.GetMetadata(wkInfo).BranchName);
            BranchInfo destinationBranch = Repository.FindBranch(
                Store.Load(targetRepInfo.GetRepSpec()), changeset.BranchName);

            if (sourceBranch == null || destinationBranch == null)
                return null;

            // The default rule is proposed, not refused: nothing to tell the user about it.
            return new ExpansionRuleData
            {
                SourceBranch = sourceBranch,
                DestinationBranch = destinationBranch
            };
        }
    }

    /// <summary>
    /// Proposes the target repository's name as the xlink's name, until the user types another.
    /// </summary>
    public class CreateXlinkDialogUserAssistant
    {
        public CreateXlinkDialogUserAssistant(string xlinkParentPath)
        {
        }

        public void RepositoryChanged(string repositoryName, string currentXlinkName)
        {
            if (!string.IsNullOrEmpty(currentXlinkName) && currentXlinkName != mProposedName)
            {
                mProposedName = currentXlinkName;
                return;
            }

            mProposedName = repositoryName;
        }

        public string GetProposedXlinkName()
        {
            return mProposedName;
        }

        string mProposedName;
    }
}
