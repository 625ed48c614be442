using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Xunit;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Tooltip;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.Tests.BranchExplorer
{
    [Collection("Home")]
    public class TooltipTests
    {
        [AvaloniaFact]
        public void AChangesetTooltipShowsItsBranchOwnerAndComment()
        {
            using (TempHome home = new TempHome())
            {
                BranchExplorerRepository repository = new BranchExplorerRepository(home);
                WorkspaceUIConfiguration config = WorkspaceUIConfiguration.Get(repository.WkInfo);

                BrExTree tree;
                BrExLayout layout = Plastic.API.GetBranchExplorerLayout(
                    repository.WkInfo, repository.RepSpec, null, config.DisplayOptions,
                    WorkingObjectInfo.Calculate(repository.WkInfo), out tree);
                VirtualCanvas canvas = new VirtualCanvas(
                    new ScaleTransform(), new TranslateTransform(), null, null);
                VirtualCanvasFiller.Fill(canvas, layout, config,
                    new ColorProvider(repository.RepSpec, repository.WkInfo, tree), null);

                VirtualShape changeset = (VirtualShape)layout.ChangesetDraws.Single(c => c.Caption == "3").Visual;

                ShapeTooltip tooltip = new ShapeTooltip();
                tooltip.SetInfo(GetShapeTooltipInfo.ForShape(changeset));
                new Window { Content = tooltip }.Show();

                Assert.Equal("three", tooltip.Comments.Text);
                Assert.Contains("/main/task", tooltip.Branch.Text);
                Assert.Contains("alice", tooltip.Details.Text);
            }
        }
    }
}
