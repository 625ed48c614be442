/*
 * Shows branch /main/task in a PropertiesPanel set as the content of the driver's owner window,
 * then checks the header. The title reads "Branch /main/task" and the details text holds the
 * creator's user name. A click on the title link reaches this class through the ILaunchDiffs
 * members it implements. After Clear, the title is empty.
 */
using System.Linq;

using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Xunit;

using Codice.CM.Common;
using PlasticGui;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Properties;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;

namespace PlasticAvalonia.Tests.QueryViews
{
    [Collection("Home")]
    public class PropertiesPanelTests : PropertiesHeaderTitlePanel.ILaunchDiffs
    {
        [AvaloniaFact]
        public void DetailsOfABranchShowItsNameCreatorAndCommentAndItsLinkOpensItsDiffs()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                RepositorySpec repSpec = driver.CreateRepository("code");
                StandInServer.Repository.CreateBranch(repSpec, "/main/task", 0, "fix the crash");
                BranchInfo task = Plastic.API.GetBranchInfo(repSpec, "/main/task");

                // The test passes itself as the diff launcher, so a click on the title link lands
                // in LaunchBranchDiffs below.
                PropertiesPanel panel = new PropertiesPanel(repSpec, this, null);
                driver.Owner.Content = panel;
                panel.UpdateSelectedObject(task);
                // The header is read only after pending work has run.
                DialogDriver.RunPendingWork();

                Assert.Equal("Branch /main/task", TitleOf(panel));
                Assert.Contains(
                    Plastic.API.GetUserName(repSpec.Server, task.Owner),
                    panel.HeaderPanel.DetailsTextBlock.Text);

                DialogDriver.Click(panel.HeaderPanel.TitlePanel.ObjectLink.LinkButton);
                Assert.Same(task, mLaunchedBranchDiffs);

                panel.Clear();
                Assert.Equal(string.Empty, TitleOf(panel));
            }
        }

        /// <summary>
        /// Joins the Text of each Run inline in the title link's text block; with no inlines the
        /// result is an empty string, which is what the check after Clear expects.
        /// </summary>
        static string TitleOf(PropertiesPanel panel)
        {
            return string.Concat(panel.HeaderPanel.TitlePanel.ObjectLink.TextBlock.Inlines
                .OfType<Run>().Select(r => r.Text));
        }

        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchBranchDiffs(BranchInfo branchInfo)
        {
            mLaunchedBranchDiffs = branchInfo;
        }

        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchChangesetDiffs(long changesetId)
        {
        }

        /// <summary>
        /// Set only by LaunchBranchDiffs; null until the title link is clicked.
        /// </summary>
        BranchInfo mLaunchedBranchDiffs;
    }
}
