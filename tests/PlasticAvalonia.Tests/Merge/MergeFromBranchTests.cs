/*
 * Builds one repository history in Scenario and checks merging /main/task into main from the
 * summary, processing, annotate, cherry pick, a stale branch read and the merge tree. From the
 * ancestor, the branch changes both.txt and source.txt, deletes deleted.txt and adds new.txt,
 * while main changes both.txt and deleted.txt. That gives one file conflict on both.txt, one
 * directory conflict on deleted.txt, one added and one changed file. Each test uses its own
 * TempHome, and processing that may launch the merge tool runs on a worker task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Headless.XUnit;

using Xunit;

using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Tree;
using Codice.CM.Common;
using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticGui;
using PlasticGui.Diff.Annotate;
using PlasticGui.WorkspaceWindow.Annotate;
using PlasticGui.WorkspaceWindow.Merge;
using StandInServer;

namespace PlasticAvalonia.Tests.Merge
{
    /// <summary>
    /// A branch made from an ancestor changeset and main moved on; the workspace is on main.
    /// </summary>
    [Collection("Home")]
    public class MergeFromBranchTests
    {
        [AvaloniaFact]
        public void SummaryShowsTheConflictsAndChangesFromTheCommonAncestor()
        {
            using (TempHome home = new TempHome())
            {
                Scenario scenario = new Scenario(home, "source\n", "destination\n");

                MergeCalculation merge = MergeCalculation.FromChangeset(
                    scenario.WkInfo, scenario.Source.ChangesetId, null);
                SummaryPanel panel = new SummaryPanel();
                panel.UpdateData(merge.Tree, new MergeSolvedFileConflicts(), false);

                // The ancestor is the changeset the branch was created from, common to both sides.
                Assert.Equal(scenario.Ancestor.ChangesetId, merge.AncestorChangesetId);
                Assert.Equal("1/1", panel.PendingDirectoryConflictsTextBlock.Text);
                Assert.Equal("1/1", panel.PendingFileConflictsTextBlock.Text);
                // deleted.txt is counted as a directory conflict, not a deletion, so 0 are
                // deleted.
                Assert.Equal("Changes to apply: 1 added, 1 changed, 0 deleted",
                    panel.ChangesToApplyTextBlock.Text);
            }
        }

        [AvaloniaFact]
        public void ProcessedMergeMergesTheConflictWithTheToolAndIsCheckedInWithItsLink()
        {
            using (TempHome home = new TempHome())
            {
                Scenario scenario = new Scenario(home, "A\nb\nc\n", "a\nb\nC\n");

                MergeCalculation merge = MergeCalculation.FromChangeset(
                    scenario.WkInfo, scenario.Source.ChangesetId, null);
                MergeSolvedFileConflicts solved = new MergeSolvedFileConflicts();
                // The merge tool launcher waits for the UI thread, so processing runs off it.
                Task process = Task.Run(() =>
                    merge.Process(scenario.WkInfo, new XMergeLauncher((XMergeLauncher.IWindowHandler)null),
                        MergeContributorType.Both, solved));
                // Waits at most 10 seconds so a merge tool that never finishes fails the test
                // instead of hanging.
                Assert.True(process.Wait(10000));

                Assert.Equal(1, solved.GetCount());
                // Both non-overlapping edits end up in the file: "A" from the branch and "C" from
                // main.
                Assert.Equal("A\nb\nC\n", scenario.Read("both.txt"));
                Assert.Equal("source\n", scenario.Read("source.txt"));
                Assert.Equal("new\n", scenario.Read("new.txt"));

                // The checkin records the merge, so calculating the same merge again reports it as
                // already merged.
                Workspaces.Checkin(scenario.WkInfo, null, "merge");

                Assert.True(MergeCalculation.FromChangeset(
                    scenario.WkInfo, scenario.Source.ChangesetId, null).IsAlreadyMerged);
            }
        }

        [AvaloniaFact]
        public void AnnotateGivesAMergedLineTheChangesetThatWroteItOnTheBranch()
        {
            using (TempHome home = new TempHome())
            {
                Scenario scenario = new Scenario(home, "A\nb\nc\n", "a\nb\nC\n");
                MergeCalculation merge = MergeCalculation.FromChangeset(
                    scenario.WkInfo, scenario.Source.ChangesetId, null);
                Task process = Task.Run(() =>
                    merge.Process(scenario.WkInfo, new XMergeLauncher((XMergeLauncher.IWindowHandler)null),
                        MergeContributorType.Both, new MergeSolvedFileConflicts()));
                Assert.True(process.Wait(10000));
                ChangesetInfo merged = Workspaces.Checkin(scenario.WkInfo, null, "merge");

                RepositorySpec repSpec = Workspaces.GetRepositorySpec(scenario.WkInfo);
                // Loads /both.txt as it is in the merge changeset.
                RevisionInfo revision = LoadAnnotation.GetRevision(repSpec, merged.ChangesetId, "/both.txt");
                List<ChangesetInfo> lines = BuildDiffAnnotateLoader.FromObjectInfo(repSpec, revision)
                    .Load(new DiffViewEntry(repSpec, "/both.txt", null, revision)).Lines;

                Assert.Equal(scenario.Source.ChangesetId, lines[0].ChangesetId);
                Assert.Equal(scenario.Ancestor.ChangesetId, lines[1].ChangesetId);
            }
        }

        [AvaloniaFact]
        public void CherryPickTakesOnlyTheChangesetsOwnChangesAndLeavesTheMergeToDo()
        {
            using (TempHome home = new TempHome())
            {
                Scenario scenario = new Scenario(home, "source\n", "destination\n");
                // picked.txt is added on top of the branch's Source checkin, so the cherry pick
                // can be told apart from a full merge.
                Workspaces.SwitchToBranch(scenario.WkInfo, "/main/task");
                scenario.Write("picked.txt", "picked\n");
                Workspaces.Add(scenario.WkInfo, new[] { scenario.GetPath("picked.txt") });
                ChangesetInfo picked = Workspaces.Checkin(scenario.WkInfo, null, "picked");
                Workspaces.SwitchToBranch(scenario.WkInfo, "/main");

                MergeCalculation cherryPick = MergeCalculation.FromChangeset(
                    scenario.WkInfo, picked.ChangesetId,
                    new MergeDialogParameters(null, EnumMergeType.ChangesetCherryPick));
                SummaryPanel panel = new SummaryPanel();
                panel.UpdateData(cherryPick.Tree, new MergeSolvedFileConflicts(), false);
                // Only picked.txt is applied; the branch's earlier changes stay out.
                Assert.Equal("Changes to apply: 1 added, 0 changed, 0 deleted",
                    panel.ChangesToApplyTextBlock.Text);

                cherryPick.Process(scenario.WkInfo, null, MergeContributorType.Both,
                    new MergeSolvedFileConflicts());
                Workspaces.Checkin(scenario.WkInfo, null, "cherry pick");

                // A cherry pick leaves no merge link for the changeset, so merging it is still to
                // do.
                Assert.False(MergeCalculation.FromChangeset(
                    scenario.WkInfo, picked.ChangesetId, null).IsAlreadyMerged);
            }
        }

        [AvaloniaFact]
        public void BranchReadBeforeItsLastCheckinMergesFromItsHeadNow()
        {
            using (TempHome home = new TempHome())
            {
                Scenario scenario = new Scenario(home, "source\n", "destination\n");
                // as a branches view filled before the branch's last checkin holds it
                BranchInfo branch = Plastic.API.GetBranchInfo(
                    Workspaces.GetRepositorySpec(scenario.WkInfo), "/main/task");
                // The branch object now names the ancestor as its head, although the branch has
                // moved on since.
                branch.Changeset = scenario.Ancestor.ChangesetId;

                MergeController controller = new MergeController(
                    scenario.WkInfo, null, branch, null, EnumMergeType.Merge, false,
                    new PlasticNotifier());
                controller.Calculate();

                Assert.False(controller.Merge.IsAlreadyMerged);
                // The controller merges from the branch's current head, the Source checkin, not
                // from the changeset the branch object holds.
                Assert.Equal(scenario.Source.ChangesetId, controller.Merge.SourceChangesetId);
            }
        }

        [AvaloniaFact]
        public void MergeTreeShowsTheCategoriesAndTheSolvedConflictOnceKeptFromTheSource()
        {
            using (TempHome home = new TempHome())
            {
                Scenario scenario = new Scenario(home, "source\n", "destination\n");
                MergeController controller = new MergeController(
                    scenario.WkInfo, null, scenario.Source, null, EnumMergeType.Merge, false,
                    new PlasticNotifier());
                controller.Calculate();
                MergeCalculation merge = controller.Merge;

                // Built as the merge view builds its tree when it offers no check boxes.
                Func<string, IPlasticTreeNode, PlasticTableCell> cells =
                    MergeTreeDefinition.BuildCellRenderFunction(scenario.GetPath(""), controller, null);
                PlasticTree<MergeChangeInfo> tree = new PlasticTree<MergeChangeInfo>(
                    MergeTreeDefinition.BuildColumns(null),
                    cells,
                    MergeTreeDefinition.BuildSearchValueFunction(),
                    MergeTreeDefinition.BuildExpandFunction(),
                    MergeTreeDefinition.BuildDefaultSelectionFunction(false),
                    MergeTreeDefinition.BuildDefaultSelectionFunction(false),
                    new MergeTreeDefinition.EqualityComparer(),
                    MergeTreeDefinition.BuildColumnComparers(),
                    SelectionType.Multiple, "All", true, MergeTreeDefinition.NAME, new Thickness(0));

                // An empty filter shows every row.
                tree.FillItemsAndSelectRows(merge.Tree, null, new Filter(string.Empty));

                Assert.Equal(new[] {
                    "directory conflicts (1)", "/deleted.txt", "file conflicts (1)", "/both.txt",
                    "Added (1)", "/new.txt", "Changed (1)", "/source.txt" },
                    GetRows(tree).Select(n => cells("Item", n).Text));
                // Row 3 is /both.txt, whose conflict is not solved yet.
                Assert.Equal("Pending", cells("Resolution", GetRows(tree)[3]).Text);
                // Row 2 is the "file conflicts (1)" category, coloured as an error while a
                // conflict in it is pending.
                Assert.Equal(PlasticTableCell.ColorType.Error, cells("Item", GetRows(tree)[2]).Color);

                // Keeps the source's contents for the conflict and records it in the merge's own
                // SolvedFileConflicts, which the cell render function reads.
                merge.Process(scenario.WkInfo, null, MergeContributorType.Src, merge.SolvedFileConflicts);
                // The tree is filled again so its rows show the state after processing.
                tree.FillItemsAndSelectRows(merge.Tree, null, new Filter(string.Empty));

                Assert.Equal("source\n", scenario.Read("both.txt"));
                Assert.Equal("Resolved", cells("Resolution", GetRows(tree)[3]).Text);
                Assert.Equal(PlasticTableCell.ColorType.SolvedConflict, cells("Item", GetRows(tree)[2]).Color);
            }
        }

        /// <summary>
        /// Returns the rows in their shown order, categories followed by their files.
        /// </summary>
        static List<IPlasticTreeNode> GetRows(PlasticTree<MergeChangeInfo> tree)
        {
            return tree.Source.Rows.Select(r => (IPlasticTreeNode)r.Model).ToList();
        }

        /// <summary>
        /// Creates the repository and workspace and checks in the ancestor, the branch change and
        /// the change on main, leaving the workspace on main.
        /// </summary>
        class Scenario
        {
            internal WorkspaceInfo WkInfo;
            internal ChangesetInfo Ancestor;
            internal ChangesetInfo Source;

            internal Scenario(TempHome home, string sourceBoth, string destinationBoth)
            {
                RepositorySpec repSpec = Store.CreateRepository(TempHome.SERVER, "repo").GetRepSpec();
                mPath = Path.Combine(home.Path, "wk");
                Directory.CreateDirectory(mPath);
                WkInfo = Workspaces.Create("wk", mPath, repSpec);

                Write("both.txt", "a\nb\nc\n");
                Write("source.txt", "1\n");
                Write("deleted.txt", "1\n");
                // The ancestor adds all three files then in the folder.
                Workspaces.Add(WkInfo, Directory.GetFiles(mPath));
                Ancestor = Workspaces.Checkin(WkInfo, null, "ancestor");

                // The branch starts from the ancestor changeset so it and main share that base.
                Repository.CreateBranch(repSpec, "/main/task", Ancestor.ChangesetId, string.Empty);
                Workspaces.SwitchToBranch(WkInfo, "/main/task");
                Write("both.txt", sourceBoth);
                Write("source.txt", "source\n");
                File.Delete(Path.Combine(mPath, "deleted.txt"));
                Write("new.txt", "new\n");
                Workspaces.Add(WkInfo, new[] { Path.Combine(mPath, "new.txt") });
                Source = Workspaces.Checkin(WkInfo, null, "source");

                Workspaces.SwitchToBranch(WkInfo, "/main");
                Write("both.txt", destinationBoth);
                Write("deleted.txt", "destination\n");
                // This checkin is on main after the branch was made, so both sides have moved on
                // from the ancestor.
                Workspaces.Checkin(WkInfo, null, "destination");
            }

            internal string Read(string name)
            {
                return File.ReadAllText(Path.Combine(mPath, name));
            }

            internal string GetPath(string name)
            {
                return Path.Combine(mPath, name);
            }

            internal void Write(string name, string content)
            {
                File.WriteAllText(Path.Combine(mPath, name), content);
            }

            /// <summary>
            /// The workspace folder every helper resolves file names against.
            /// </summary>
            readonly string mPath;
        }
    }
}
