/*
 * Creates a merge request end to end on the StandInServer. The dialog collects the destination and
 * description, and CreateMergeRequest.Run stores the review and hands it to a recording launcher.
 * The test checks the stored review, then reopens the dialog for the same branch to see that it
 * shows the existing request. MergeRequestFixture builds the repository, workspace and task
 * branch, and other merge request tests reuse it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;

namespace PlasticAvalonia.Tests.MergeRequests
{
    /// <summary>
    /// Being in the Home collection keeps these tests, which share the HOME directory and client
    /// configuration, from running in parallel.
    /// </summary>
    [Collection("Home")]
    public class CreateMergeRequestTests
    {
        [AvaloniaFact]
        public void CreatesTheMergeRequestIntoTheParentAndShowsItWhenTheBranchAlreadyHasOne()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                // Creating the fixture leaves the client configured as alice, while bob owns the
                // task branch.
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                RecordingLauncher launcher = new RecordingLauncher();

                Task<MergeRequestCreationData> create = CreateMergeRequestDialog.CreateMergeRequestAsync(
                    driver.Owner, fixture.WkInfo, fixture.RepSpec, fixture.TaskBranch,
                    null, new GuiHelpEvents(), launcher);
                // The dialog is fetched after the call that opened it. Pending work is then
                // flushed so the destination dropdown and the existing-request check have run
                // before the assertions.
                CreateMergeRequestDialog dialog = driver.GetDialog<CreateMergeRequestDialog>();
                DialogDriver.RunPendingWork();

                // The destination is preselected as /main, the branch the task branch was created
                // from.
                Assert.Equal("/main", dialog.DestinationBranchDropDown.SelectedBranch.Name);
                Assert.False(dialog.ExistingMergeRequestPanel.IsVisible);

                // The description is the dialog's only multi-line text box, so it is found by
                // AcceptsReturn. Single throws if that stops being true.
                TextBox description = dialog.GetLogicalDescendants().OfType<TextBox>().Single(
                    t => t.AcceptsReturn);
                description.Text = "Adds the task";
                ClickCreate(dialog);

                MergeRequestCreationData data = DialogDriver.WaitResult(create);
                // The fixture serves as the IProgressControls, so any error lands in fixture.Error
                // instead of a dialog.
                CreateMergeRequest.Run(
                    fixture.WkInfo, fixture.RepSpec, data, null, fixture, launcher);
                DialogDriver.RunPendingWork();

                // The store holds exactly one review at this point, so Single also checks that
                // nothing was created twice.
                ReviewInfo stored = StandInServer.Store.Load(fixture.RepSpec).Reviews.Single();
                Assert.Equal("Merge task", stored.Title);
                Assert.Equal("Adds the task", stored.Comment);
                Assert.Equal(MergeRequestStatus.Open, stored.MergeRequestStatus);
                Assert.Equal(fixture.TaskBranch.Id, stored.TargetId);
                // alice, the client user when the request was created, is its only reviewer.
                Assert.Equal("alice", stored.Reviewers.Single().Reviewer.Data);
                // The launcher was asked to show the same review that was stored, by Id.
                Assert.Equal(stored.Id, launcher.Shown.Single().Id);

                create = CreateMergeRequestDialog.CreateMergeRequestAsync(
                    driver.Owner, fixture.WkInfo, fixture.RepSpec, fixture.TaskBranch,
                    null, new GuiHelpEvents(), launcher);
                dialog = driver.GetDialog<CreateMergeRequestDialog>();
                // The existing request is found through pending work, so the test polls until its
                // panel becomes visible.
                DialogDriver.WaitFor(() => dialog.ExistingMergeRequestPanel.IsVisible);

                // While the branch already has a request, the create split button is disabled.
                Assert.False(dialog.GetLogicalDescendants().OfType<SplitButton>().First().IsEnabled);
                dialog.Close();
            }
        }

        /// <summary>
        /// Finds the create split button by its localized label, raises its click event, and
        /// flushes pending work so the dialog can close and complete its task.
        /// </summary>
        static void ClickCreate(CreateMergeRequestDialog dialog)
        {
            SplitButton create = dialog.GetLogicalDescendants().OfType<SplitButton>().First(
                b => b.Content as string == PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateMergeRequestActionOpen));
            create.RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));
            DialogDriver.RunPendingWork();
        }

        /// <summary>
        /// Records each review it is asked to show, instead of opening a code review window.
        /// </summary>
        class RecordingLauncher : ILaunchCodeReviewWindow
        {
            internal List<ReviewInfo> Shown = new List<ReviewInfo>();

            void ILaunchCodeReviewWindow.Show(
                WorkspaceInfo wkInfo, RepositorySpec repSpec, ReviewInfo reviewInfo,
                RepObjectInfo repObjectInfo, bool bShowReviewChangesTab)
            {
                Shown.Add(reviewInfo);
            }
        }
    }

    /// <summary>
    /// A repository with a checkin on /main and a branch /main/task made by bob from it, and a
    /// workspace on it; the client works as alice.
    /// </summary>
    internal class MergeRequestFixture : IProgressControls
    {
        internal WorkspaceInfo WkInfo;
        internal RepositorySpec RepSpec;
        internal BranchInfo TaskBranch;
        /// <summary>
        /// Holds the last message passed to ShowError. It stays null if no error was shown.
        /// </summary>
        internal string Error;

        /// <summary>
        /// The order matters: bob is configured before the repository, checkin and branch are
        /// created, and alice is configured last. As a result, every later action in a test is made
        /// by a user other than the branch's creator.
        /// </summary>
        internal static MergeRequestFixture Create(DialogDriver driver)
        {
            MergeRequestFixture result = new MergeRequestFixture();
            StandInServer.ClientConfiguration.Configure("local", "bob");
            result.RepSpec = driver.CreateRepository("code");

            // The workspace lives under HOME/wk. CreateDirectory does nothing if the folder
            // exists, and Path.Combine throws if HOME is not set.
            string path = Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), "wk");
            Directory.CreateDirectory(path);
            result.WkInfo = StandInServer.Workspaces.Create("wk", path, result.RepSpec);

            string file = Path.Combine(path, "a.txt");
            File.WriteAllText(file, "a");
            StandInServer.Workspaces.Add(result.WkInfo, new List<string> { file });
            StandInServer.Workspaces.Checkin(result.WkInfo, new List<string> { file }, "first");

            // The task branch is created from changeset 1 with the comment "task".
            result.TaskBranch = StandInServer.Repository.CreateBranch(result.RepSpec, "/main/task", 1, "task");
            StandInServer.ClientConfiguration.Configure("local", "alice");
            return result;
        }

        /// <summary>
        /// Progress and warning calls are ignored; only errors are kept, in Error.
        /// </summary>
        void IProgressControls.ShowProgress(string message) { }
        void IProgressControls.HideProgress() { }
        void IProgressControls.ShowError(string message) { Error = message; }
        void IProgressControls.ShowWarning(string message) { }
    }
}
