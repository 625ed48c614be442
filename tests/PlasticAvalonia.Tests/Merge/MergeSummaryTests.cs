using System.IO;

using Avalonia.Headless.XUnit;

using Xunit;

using Codice.CM.Common;
using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticGui.WorkspaceWindow.Merge;
using StandInServer;

namespace PlasticAvalonia.Tests.Merge
{
    [Collection("Home")]
    public class MergeSummaryTests
    {
        [AvaloniaFact]
        public void MergeFromABranchSummarizesItsConflictsAndChangesFromTheCommonAncestor()
        {
            using (TempHome home = new TempHome())
            {
                RepositorySpec repSpec = Store.CreateRepository(TempHome.SERVER, "repo").GetRepSpec();
                string wkPath = Path.Combine(home.Path, "wk");
                Directory.CreateDirectory(wkPath);
                WorkspaceInfo wkInfo = Workspaces.Create("wk", wkPath, repSpec);

                Write(wkPath, "both.txt", "1\n");
                Write(wkPath, "source.txt", "1\n");
                Write(wkPath, "deleted.txt", "1\n");
                Workspaces.Add(wkInfo, Directory.GetFiles(wkPath));
                ChangesetInfo ancestor = Workspaces.Checkin(wkInfo, null, "ancestor");

                Repository.CreateBranch(repSpec, "/main/task", ancestor.ChangesetId, string.Empty);
                Workspaces.SwitchToBranch(wkInfo, "/main/task");
                Write(wkPath, "both.txt", "source\n");
                Write(wkPath, "source.txt", "source\n");
                File.Delete(Path.Combine(wkPath, "deleted.txt"));
                Write(wkPath, "new.txt", "new\n");
                Workspaces.Add(wkInfo, new[] { Path.Combine(wkPath, "new.txt") });
                ChangesetInfo source = Workspaces.Checkin(wkInfo, null, "source");

                Workspaces.SwitchToBranch(wkInfo, "/main");
                Write(wkPath, "both.txt", "destination\n");
                Write(wkPath, "deleted.txt", "destination\n");
                Workspaces.Checkin(wkInfo, null, "destination");

                MergeCalculation merge = MergeCalculation.FromChangeset(wkInfo, source.ChangesetId, null);
                SummaryPanel panel = new SummaryPanel();
                panel.UpdateData(merge.Tree, new MergeSolvedFileConflicts(), false);

                Assert.Equal(ancestor.ChangesetId, merge.AncestorChangesetId);
                Assert.Equal("1/1", panel.PendingDirectoryConflictsTextBlock.Text);
                Assert.Equal("1/1", panel.PendingFileConflictsTextBlock.Text);
                Assert.Equal("Changes to apply: 1 added, 1 changed, 0 deleted",
                    panel.ChangesToApplyTextBlock.Text);
            }
        }

        static void Write(string dir, string name, string content)
        {
            File.WriteAllText(Path.Combine(dir, name), content);
        }
    }
}
