/*
 * Picks the colours used to draw changesets, branches and labels in the branch explorer. The three
 * Set methods each clear and refill one lookup table, and the Get methods read those tables on
 * every call, so a new configuration only shows once it has been set. Enabled rules are turned
 * into object GUIDs, either from the tree or from a repository query. For a changeset, a rule
 * colour comes first, then its owner's colour, then its replication source's colour, and then a
 * theme colour. Branches and labels only use rule colours or a theme default.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Avalonia.Media;

using AppUiFramework.Theme;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByReplicationSource;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors
{
    /// <summary>
    /// Decides the colour of each object: a conditional-format rule that finds it first, then the
    /// colour of its owner or of its replication source for changesets, then the theme's colour.
    /// </summary>
    internal class ColorProvider
    {
        internal ColorProvider(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            BrExTree tree)
        {
            mRepSpec = repSpec;
            mWkInfo = wkInfo;
            mTree = tree;
        }

        internal void SetRulesConfiguration(List<Rule> rules)
        {
            // Clearing first means rules that were removed or disabled stop colouring objects,
            // even when the new list is null.
            mRuleColors.Clear();

            if (rules == null)
                return;

            // The first rule that finds an object gives its colour, so later ones don't override.
            foreach (Rule rule in rules)
            {
                if (!rule.IsEnabled)
                    continue;

                // This is computed once per rule and shared by every object that the rule finds.
                Color color = ColorExtensions.FromArgb(rule.Color);

                foreach (Guid guid in GetObjectsFoundByRule(rule))
                {
                    if (!mRuleColors.ContainsKey(guid))
                        mRuleColors[guid] = color;
                }
            }
        }

        internal void SetUserColorsConfiguration(List<BrExUserColor> userColors)
        {
            mUserColors.Clear();

            // Later entries with the same key replace earlier ones, which is the opposite of how
            // rules resolve duplicates.
            foreach (BrExUserColor userColor in userColors)
                mUserColors[userColor.SeidData] = userColor.Color;
        }

        internal void SetReplicationSourceColorsConfiguration(
            List<BrExReplicationSourceColor> replicationSourceColors)
        {
            mReplicationSourceColors.Clear();

            foreach (BrExReplicationSourceColor sourceColor in replicationSourceColors)
            {
                if (!sourceColor.IsVisible)
                    continue;

                // The key is the repository spec as a string, so the lookup in GetChangesetColor
                // has to build its key the same way.
                mReplicationSourceColors[sourceColor.RepSpec.ToString()] = sourceColor.Color;
            }
        }

        internal Color GetChangesetColor(ChangesetDrawInfo changeset)
        {
            Color result;
            if (mRuleColors.TryGetValue(changeset.Guid, out result))
                return result;

            // The cast assumes that every changeset's Tag holds a BrExChangeset.
            BrExChangeset brExChangeset = (BrExChangeset)changeset.Tag;

            // An owner or owner data that is null skips this step and falls through to the
            // replication source.
            if (brExChangeset.Owner != null && brExChangeset.Owner.Data != null &&
                mUserColors.TryGetValue(brExChangeset.Owner.Data, out result))
                return result;

            if (brExChangeset.SourceRepInfo != null && mReplicationSourceColors.TryGetValue(
                    brExChangeset.SourceRepInfo.GetRepSpec().ToString(), out result))
                return result;

            // Used when no rule, user colour or visible replication source colour matches.
            return ThemeBrushes.GetBrushColor(ThemeBrushes.Name.ThemeColor1);
        }

        internal Color GetBranchColor(BranchDrawInfo branch)
        {
            Color result;
            if (mRuleColors.TryGetValue(branch.Guid, out result))
                return result;

            return ThemeBrushes.GetBrushColor(ThemeBrushes.Name.BranchExplorerLabelLine);
        }

        internal Color GetLabelColor(BrExShape labelShape, bool isMultiLabelSelected)
        {
            // A single selected label always uses the selected text colour, even over a rule. When
            // several labels are selected, rule colours still show.
            if (labelShape.IsSelected && !isMultiLabelSelected)
                return ThemeBrushes.GetBrushColor(ThemeBrushes.Name.ChangesetText_Selected);

            // One label shape can hold several labels. The first label with a rule colour decides,
            // in the order the labels are stored.
            foreach (BrExLabel label in ((LabelDrawInfo)labelShape.VirtualShape.DrawInfo).Labels)
            {
                Color result;
                if (mRuleColors.TryGetValue(label.Guid, out result))
                    return result;
            }

            return ThemeBrushes.GetBrushColor(ThemeBrushes.Name.LabelSecondary);
        }

        /// <summary>
        /// This is a lazy iterator, and a null tree yields nothing for every rule type, including
        /// custom queries. Rule types not handled by the switch also yield nothing.
        /// </summary>
        IEnumerable<Guid> GetObjectsFoundByRule(Rule rule)
        {
            if (mTree == null)
                yield break;

            switch (rule.RuleType)
            {
                case Rule.Type.ActiveBranch:
                    foreach (BrExBranch branch in mTree.GetBranches())
                    {
                        // Only a branch whose full name equals the tree's current branch name
                        // matches, so at most the active branch is coloured.
                        if (branch.FullName == mTree.CurrentBranchName)
                            yield return branch.Guid;
                    }
                    break;

                case Rule.Type.BranchesPendingMerges:
                    foreach (BrExBranch branch in mTree.GetBranches())
                    {
                        if (mTree.IsPendingToMerge(branch))
                            yield return branch.Guid;
                    }
                    break;

                case Rule.Type.Custom:
                    foreach (Guid guid in RunQuery(rule))
                        yield return guid;
                    break;
            }
        }

        IEnumerable<Guid> RunQuery(Rule rule)
        {
            if (string.IsNullOrEmpty(rule.Query))
                return new Guid[0];

            // For example, with target Label and query "name like 'rel%'", the text becomes "find
            // label where name like 'rel%'".
            string query = string.Format(
                "find {0} where {1}", GetQueryObject(rule.Target), rule.Query);

            List<Guid> result = new List<Guid>();

            // Each result row is a list of cells, and only cells that are RepObjectInfo add a
            // GUID. Any other cell is ignored.
            foreach (IList rows in Plastic.API.FindQuery(mRepSpec, query).Result)
            {
                foreach (object row in rows)
                {
                    if (row is RepObjectInfo repObject)
                        result.Add(repObject.GUID);
                }
            }

            return result;
        }

        /// <summary>
        /// Any target other than changeset or label queries branches.
        /// </summary>
        static string GetQueryObject(Rule.FormattedObject target)
        {
            switch (target)
            {
                case Rule.FormattedObject.Changeset: return "changeset";
                case Rule.FormattedObject.Label: return "label";
            }

            return "branch";
        }

        /// <summary>
        /// Maps object GUIDs to the colour of the first enabled rule that found them. It is rebuilt
        /// in full by SetRulesConfiguration.
        /// </summary>
        readonly Dictionary<Guid, Color> mRuleColors = new Dictionary<Guid, Color>();
        readonly Dictionary<string, Color> mUserColors = new Dictionary<string, Color>();
        readonly Dictionary<string, Color> mReplicationSourceColors = new Dictionary<string, Color>();

        readonly RepositorySpec mRepSpec;
        readonly WorkspaceInfo mWkInfo;
        readonly BrExTree mTree;
    }
}
