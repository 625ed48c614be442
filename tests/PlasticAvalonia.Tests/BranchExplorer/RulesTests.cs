/*
 * Checks that branch rules built from the rule panels reach both the layout filter and the colour
 * provider. An exclusion panel and an active-branch format panel are given views and shown in a
 * window. The rules are then read back from them in panel order. The same rule list is turned into
 * layout filters through ObtainFilters.FromRules, so the excluded branch drops out of BranchDraws.
 * It is also handed to ColorProvider, so only the workspace's branch gets the format colour.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Xunit;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.Configuration;

using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ConditionalFormat;

namespace PlasticAvalonia.Tests.BranchExplorer
{
    [Collection("Home")]
    public class RulesTests
    {
        [AvaloniaFact]
        public void AnExclusionRuleHidesItsBranchesAndAnActiveBranchFormatColoursTheWorkspaceBranch()
        {
            using (TempHome home = new TempHome())
            {
                BranchExplorerRepository repository = new BranchExplorerRepository(home);

                StackPanel rulesPanel = new StackPanel();
                RulePanel exclusion = new RulePanel(Rule.Type.Exclusion, Rule.FormattedObject.Branch);
                exclusion.CreateView(rulesPanel);
                rulesPanel.Children.Add(exclusion);
                RulePanel format = new RulePanel(Rule.Type.ActiveBranch, Rule.FormattedObject.Branch);
                format.CreateView(rulesPanel);
                rulesPanel.Children.Add(format);
                new Window { Content = rulesPanel }.Show();

                // Single throws unless the exclusion panel holds exactly one TextBox; the
                // condition keeps its surrounding spaces, so GetRule must cope with padded text.
                exclusion.GetLogicalDescendants().OfType<TextBox>().Single().Text = " name = '/main/fix' ";
                // Rules are read in panel order, so rules[0] is the exclusion and rules[1] the
                // active-branch format.
                List<Rule> rules = rulesPanel.Children.Cast<RulePanel>().Select(r => r.GetRule()).ToList();

                WorkspaceUIConfiguration config = WorkspaceUIConfiguration.Get(repository.WkInfo);
                BrExTree tree;
                BrExLayout layout = Plastic.API.GetBranchExplorerLayout(
                    repository.WkInfo, repository.RepSpec,
                    ObtainFilters.FromRules(repository.WkInfo, repository.RepSpec, rules),
                    config.DisplayOptions, WorkingObjectInfo.Calculate(repository.WkInfo), out tree);

                // With /main/fix excluded only /main and /main/task remain, in that order, so
                // BranchDraws[0] is /main and BranchDraws[1] is /main/task.
                Assert.Equal(new[] { "/main", "/main/task" }, layout.BranchDraws.Select(b => b.Caption));

                ColorProvider colorProvider = new ColorProvider(repository.RepSpec, repository.WkInfo, tree);
                colorProvider.SetRulesConfiguration(rules);

                // The active-branch rule paints /main orange, which makes /main the workspace's
                // branch here; /main/task must keep some other colour.
                Assert.Equal(Colors.Orange, colorProvider.GetBranchColor(layout.BranchDraws[0]));
                Assert.NotEqual(Colors.Orange, colorProvider.GetBranchColor(layout.BranchDraws[1]));
            }
        }
    }
}
