/*
 * Runs the branch, changeset, label and attribute operation classes against a WorkspaceFixture and
 * reads the outcome back through Plastic.API, the Workspaces metadata or Store.Load. Most tests
 * open a dialog with its async method, fill it in and click OK, then hand the awaited result to an
 * operation. After that, WaitUntil polls until the effect shows. The fixture fills several
 * constructor slots of the operations, and its QuestionAnswer is set before any operation whose
 * confirmation must be accepted.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.Attributes;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;
using PlasticGui.WorkspaceWindow.QueryViews.Labels;
using StandInServer;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Tests.Workspace;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels.Dialogs;

namespace PlasticAvalonia.Tests.QueryViews
{
    /// <summary>
    /// The operations behind the branch, changeset, label and attribute menus, fed with what
    /// their dialogs return, as the query views do.
    /// </summary>
    [Collection("Home")]
    public class QueryViewOperationsTests
    {
        [AvaloniaFact]
        public void BranchCreatedFromAChangesetIsSwitchedToWhenAsked()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // The final true is the "when asked" of the test name: the workspace is expected
                // to move onto the new branch.
                Task<BranchCreationData> create = CreateBranchDialog.CreateBranchFromChangesetAsync(
                    GlobalConfig.Instance, fixture.RepSpec,
                    Plastic.API.GetChangesetInfoFromId(fixture.RepSpec, 1), fixture.Window, true);
                CreateBranchDialog dialog = fixture.Driver.GetDialog<CreateBranchDialog>();
                // Pending work runs before the tab content is read and again before OK is clicked;
                // the cast expects the manual-mode panel to be the selected tab.
                DialogDriver.RunPendingWork();
                ((CreateBranchManualModePanel)dialog.SelectedTabItemContent).BranchNameEntry.Text = "fix";
                DialogDriver.RunPendingWork();
                DialogDriver.Click(dialog.OkButton);

                // The branch fix starts from changeset 1, so both its head and the workspace's
                // changeset are expected to be 1 once the switch is seen.
                BuildBranchOperations(fixture).CreateBranch(DialogDriver.WaitResult(create), null, null);

                WaitUntil(() => Workspaces.GetMetadata(fixture.WkInfo).BranchName == "/main/fix");
                Assert.Equal(1, Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/fix").Changeset);
                Assert.Equal(1, Workspaces.GetMetadata(fixture.WkInfo).ChangesetId);
            }
        }

        [AvaloniaFact]
        public void RenamedBranchTakesItsChildBranchesAndTheWorkspaceOnThemAlong()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // The workspace sits on a child of the branch being renamed, so the rename must
                // carry the child's path and the workspace's branch name along with it.
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                Repository.CreateBranch(fixture.RepSpec, "/main/task/sub", 1, null);
                Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task/sub");

                Task<BranchRenameData> rename = RenameBranchDialog.RenameBranchAsync(
                    fixture.Window, fixture.RepSpec, Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task"));
                InputTextDialog dialog = fixture.Driver.GetDialog<InputTextDialog>();
                dialog.NameEntry.Text = "feature";
                DialogDriver.Click(dialog.OkButton);

                BuildBranchOperations(fixture).RenameBranch(DialogDriver.WaitResult(rename));

                // Waits on the child's new path, /main/feature/sub; after that the old parent path
                // must be gone and the workspace must report the new child path.
                WaitUntil(() => Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/feature/sub") != null);
                Assert.Null(Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task"));
                Assert.Equal("/main/feature/sub", Workspaces.GetMetadata(fixture.WkInfo).BranchName);
            }
        }

        [AvaloniaFact]
        public void HiddenBranchComesBackAndOnlyAnEmptyBranchIsDeleted()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                BranchInfo task = Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                BranchInfo main = Plastic.API.GetBranchInfo(fixture.RepSpec, "/main");
                BranchOperations operations = BuildBranchOperations(fixture);
                // The same spec appears twice, one per branch passed to DeleteBranch; the same
                // array is also used for hiding and unhiding the single branch.
                RepositorySpec[] repSpecs = { fixture.RepSpec, fixture.RepSpec };

                operations.HideBranch(repSpecs, new[] { task }, false, null);
                WaitUntil(() => Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task").IsHidden);

                operations.UnhideBranch(repSpecs, new[] { task });
                WaitUntil(() => !Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task").IsHidden);

                // Main and task are deleted together: the test expects task to go, main to stay,
                // and a message that names /main.
                operations.DeleteBranch(repSpecs, new[] { main, task }, DeleteBranchOptions.None, true);
                // A message from the delete is the condition waited for, since the repository
                // checks that follow must not run before it.
                WaitUntil(() => fixture.Messages.Count > 0);

                Assert.Null(Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task"));
                Assert.NotNull(Plastic.API.GetBranchInfo(fixture.RepSpec, "/main"));
                Assert.Contains("/main", fixture.Messages[0]);
            }
        }

        [AvaloniaFact]
        public void ChangesetMovesToTheNewBranchChosenInItsDialog()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                ChangesetInfo changeset = Plastic.API.GetChangesetInfoFromId(fixture.RepSpec, 1);

                Task<MoveChangesetsToBranchResult> move =
                    MoveChangesetsToBranchDialog.MoveChangesetsToBranchAsync(
                        fixture.Window, fixture.WkInfo, fixture.RepSpec, changeset, new PlasticGui.Help.GuiHelpEvents());
                MoveChangesetsToBranchDialog dialog = fixture.Driver.GetDialog<MoveChangesetsToBranchDialog>();
                dialog.NewBranchEntry.Text = "moved";
                DialogDriver.Click(dialog.OkButton);

                // The target branch comes from the dialog result; moving changeset 1, the only
                // changeset on /main, must leave /main's head at 0.
                BuildChangesetOperations(fixture).MoveChangeset(
                    fixture.RepSpec, changeset, DialogDriver.WaitResult(move).TargetBranch, null, null);

                WaitUntil(() => Plastic.API.GetChangesetInfoFromId(fixture.RepSpec, 1).BranchName == "/main/moved");
                Assert.Equal(1, Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/moved").Changeset);
                Assert.Equal(0, Plastic.API.GetBranchInfo(fixture.RepSpec, "/main").Changeset);
            }
        }

        [AvaloniaFact]
        public void DeletedChangesetGoesOnlyWhenTheUserConfirms()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // A second changeset is checked in and the workspace goes back to changeset 1, so
                // changeset 2 is the head of /main but not the loaded changeset.
                fixture.WriteFile("a.txt", "second\n");
                Workspaces.Checkout(fixture.WkInfo, new[] { fixture.GetPath("a.txt") });
                Workspaces.Checkin(fixture.WkInfo, null, "second");
                Workspaces.SwitchToChangeset(fixture.WkInfo, 1);
                ChangesetInfo second = Plastic.API.GetChangesetInfoFromId(fixture.RepSpec, 2);
                ChangesetOperations operations = BuildChangesetOperations(fixture);

                // No answer has been set on the fixture yet, so this first call must not delete
                // anything: /main's head stays 2.
                operations.DeleteChangeset(fixture.RepSpec, second, null, null);
                DialogDriver.RunPendingWork();
                Assert.Equal(2, Plastic.API.GetBranchInfo(fixture.RepSpec, "/main").Changeset);

                fixture.QuestionAnswer = GuiMessage.GuiMessageResponseButton.Positive;
                // With a positive answer, the same call removes changeset 2 and /main's head falls
                // back to 1.
                operations.DeleteChangeset(fixture.RepSpec, second, null, null);

                WaitUntil(() => Plastic.API.GetBranchInfo(fixture.RepSpec, "/main").Changeset == 1);
                Assert.DoesNotContain(Store.Load(fixture.RepSpec).Changesets, c => c.ChangesetId == 2);
            }
        }

        [AvaloniaFact]
        public void ChangesetLabelIsCreatedRenamedAndDeleted()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Task<ChangesetLabelData> label = LabelChangesetDialog.LabelAsync(
                    fixture.RepSpec, Plastic.API.GetChangesetInfoFromId(fixture.RepSpec, 1), fixture.Window);
                LabelChangesetDialog labelDialog = fixture.Driver.GetDialog<LabelChangesetDialog>();
                labelDialog.LabelNameEntry.Text = "BL001";
                DialogDriver.Click(labelDialog.OkButton);

                BuildChangesetOperations(fixture).LabelChangeset(DialogDriver.WaitResult(label));
                WaitUntil(() => Store.Load(fixture.RepSpec).Labels.Any(l => l.Name == "BL001"));

                LabelOperations operations = BuildLabelOperations(fixture);
                Task<LabelRenameData> rename = RenameLabelDialog.RenameLabelAsync(
                    fixture.RepSpec, Store.Load(fixture.RepSpec).Labels.Single(), fixture.Window);
                InputTextDialog renameDialog = fixture.Driver.GetDialog<InputTextDialog>();
                renameDialog.NameEntry.Text = "BL002";
                DialogDriver.Click(renameDialog.OkButton);

                operations.RenameLabel(DialogDriver.WaitResult(rename));
                WaitUntil(() => Store.Load(fixture.RepSpec).Labels.Single().Name == "BL002");
                // The rename keeps the label on changeset 1.
                Assert.Equal(1, Store.Load(fixture.RepSpec).Labels.Single().Changeset);

                // DeleteLabel needs a positive answer before it goes through, so the answer is set
                // first.
                fixture.QuestionAnswer = GuiMessage.GuiMessageResponseButton.Positive;
                operations.DeleteLabel(
                    new[] { fixture.RepSpec }, Store.Load(fixture.RepSpec).Labels.ToArray());
                WaitUntil(() => Store.Load(fixture.RepSpec).Labels.Count == 0);
            }
        }

        [AvaloniaFact]
        public void AttributeIsCreatedEditedAndDeletedWithItsValues()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Unlike the other operations, AttributeOperations is built here directly with the
                // fixture and null.
                AttributeOperations operations = new AttributeOperations(fixture, null);

                Task<AttributeData> create = AttributeDataDialog.CreateAttributeInWkAsync(
                    fixture.WkInfo, fixture.Window);
                AttributeDataDialog createDialog = fixture.Driver.GetDialog<AttributeDataDialog>();
                createDialog.NameTextField.Text = "status";
                DialogDriver.Click(createDialog.OkButton);

                operations.CreateAttribute(DialogDriver.WaitResult(create));
                WaitUntil(() => Store.Load(fixture.RepSpec).AttributeTypes.Any(a => a.Name == "status"));

                AttributeInfo status = Store.Load(fixture.RepSpec).AttributeTypes.Single();
                Task<AttributeData> edit = AttributeDataDialog.EditAttributeAsync(
                    fixture.RepSpec, status, fixture.Window);
                AttributeDataDialog editDialog = fixture.Driver.GetDialog<AttributeDataDialog>();
                editDialog.NameTextField.Text = "state";
                editDialog.CommentTextView.Text = "open or done";
                DialogDriver.Click(editDialog.OkButton);

                operations.EditAttribute(DialogDriver.WaitResult(edit));
                WaitUntil(() => Store.Load(fixture.RepSpec).AttributeTypes.Single().Name == "state");
                Assert.Equal("open or done", Store.Load(fixture.RepSpec).AttributeTypes.Single().Comment);

                // A value of the attribute is set on /main before deletion, so an empty
                // AttributeValues afterwards shows that the values go with their type.
                Repository.SetAttribute(fixture.RepSpec, status.Id,
                    Plastic.API.GetBranchInfo(fixture.RepSpec, "/main").Id, "open");
                fixture.QuestionAnswer = GuiMessage.GuiMessageResponseButton.Positive;
                operations.DeleteAttribute(new[] { fixture.RepSpec }, new[] { status });

                WaitUntil(() => Store.Load(fixture.RepSpec).AttributeTypes.Count == 0);
                Assert.Empty(Store.Load(fixture.RepSpec).AttributeValues);
            }
        }

        [AvaloniaFact]
        public void BranchMergedToAnotherOnTheServerGivesItANewChangesetWithTheBranchChanges()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Task gets one checkin of its own, and its id becomes taskHead.
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, string.Empty);
                Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
                fixture.WriteFile("a.txt", "task\n");
                Workspaces.Checkout(fixture.WkInfo, new[] { fixture.GetPath("a.txt") });
                long taskHead = Workspaces.Checkin(fixture.WkInfo, null, "task").ChangesetId;

                // The merge goes from task into /main by branch alone, without switching the
                // workspace.
                BuildBranchOperations(fixture).MergeToBranch(
                    fixture.RepSpec,
                    Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task"),
                    Plastic.API.GetBranchInfo(fixture.RepSpec, "/main"));

                // /main's head was 1, so any other value means the merge changeset exists.
                WaitUntil(() => Plastic.API.GetBranchInfo(fixture.RepSpec, "/main").Changeset != 1);
                StandInServer.RepositoryData data = Store.Load(fixture.RepSpec);
                long mainHead = Plastic.API.GetBranchInfo(fixture.RepSpec, "/main").Changeset;

                // The new /main head must hold the same tree as task's head, and a merge link must
                // lead from taskHead to it.
                Assert.Equal(data.Trees[taskHead], data.Trees[mainHead]);
                Assert.Contains(data.MergeLinks,
                    l => l.SourceChangesetId == taskHead && l.DestinationChangesetId == mainHead);
            }
        }

        /// <summary>
        /// The constructor takes its arguments by position: the fixture fills four slots and
        /// ViewType.BranchesView is the view, while every other slot is null.
        /// </summary>
        static BranchOperations BuildBranchOperations(WorkspaceFixture fixture)
        {
            return new BranchOperations(
                fixture.WkInfo, fixture, null, null, ViewType.BranchesView, null,
                null, null, null, null, null, fixture, fixture, fixture, null);
        }

        /// <summary>
        /// Here the fixture fills five slots and has no view type; the rest are null.
        /// </summary>
        static ChangesetOperations BuildChangesetOperations(WorkspaceFixture fixture)
        {
            return new ChangesetOperations(
                fixture.WkInfo, fixture, fixture, null, null,
                null, null, null, null, null, fixture, fixture, fixture, null, null, null);
        }

        /// <summary>
        /// Same layout as the branch operations: the fixture fills four slots and
        /// ViewType.LabelsView is the view.
        /// </summary>
        static LabelOperations BuildLabelOperations(WorkspaceFixture fixture)
        {
            return new LabelOperations(
                fixture.WkInfo, fixture, null, null, ViewType.LabelsView, null,
                null, null, null, null, null, fixture, fixture, fixture, null);
        }

        /// <summary>
        /// Checks the condition first, so a condition that is already true returns at once.
        /// Otherwise, on each round it fails the test once 5000 ms have passed and runs pending
        /// work before checking again.
        /// </summary>
        static void WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "The operation did not end in time");
                DialogDriver.RunPendingWork();
            }
        }
    }
}
