using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using AppUiFramework.Theme;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel;

namespace PlasticAvalonia.Tests.MergeRequests
{
    [Collection("Home")]
    public class MergeRequestMoreJobsTests
    {
        [AvaloniaFact]
        public void ApprovedInItsWindowTheRequestIsMergedIntoTheWorkspace()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                StandInServer.Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
                File.WriteAllText(Path.Combine(fixture.WkInfo.ClientPath, "a.txt"), "task\n");
                StandInServer.Workspaces.Checkin(fixture.WkInfo, null, "task");
                StandInServer.Workspaces.SwitchToBranch(fixture.WkInfo, "/main");
                ReviewInfo review = CreateAsBob(fixture, "alice");

                PlasticWindow window = OpenWorkspaceWindow(fixture);
                MergeRequestWindow mrWindow = Open(window, fixture, review);
                Button merge = mrWindow.GetLogicalDescendants().OfType<MergeSection>().Single()
                    .GetLogicalDescendants().OfType<Button>().First(b => b is not CheckBox);
                Assert.False(merge.IsEnabled);

                mrWindow.ReviewStatusPopup.ButtonGroup.CheckRadioButton(2);
                DialogDriver.Click(mrWindow.ReviewStatusPopup.SaveButton);

                Assert.Equal(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReviewSectionApprovedTitle),
                    mrWindow.GetLogicalDescendants().OfType<ReviewSection>().Single().Title.Text);
                // Headless, the lifetime lists no windows: the merge opens a workspace window of
                // its own on the repository's workspace, as when none is open.
                PlasticWindow mergeWindow = null;
                using (Window.WindowOpenedEvent.AddClassHandler<PlasticWindow>((w, e) => mergeWindow = w))
                    DialogDriver.Click(merge);
                MergeView view = (MergeView)mergeWindow.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                DialogDriver.Click(view.ProcessMergesButton);
                DialogDriver.WaitFor(() => !view.ProcessMergesButton.IsEnabled);

                Assert.Equal("task\n", File.ReadAllText(Path.Combine(fixture.WkInfo.ClientPath, "a.txt")));
                ChangesetInfo merged = StandInServer.Workspaces.Checkin(fixture.WkInfo, null, "merge task");
                DialogDriver.Click(mrWindow.HeaderPanel.RefreshButton);

                Assert.True(mrWindow.GetLogicalDescendants().OfType<CompletedMergeRequestStatusPanel>().Single().IsVisible);
                Assert.Equal("cs:" + merged.ChangesetId, mrWindow.GetLogicalDescendants()
                    .OfType<TimelineCommentPanel>().Single(p => p.ChangesetLinkLabel != null).ChangesetLinkLabel.TextBlock.Text);
                mergeWindow.Close();
                mrWindow.Close();
                window.Close();
            }
        }

        static ReviewInfo CreateAsBob(MergeRequestFixture fixture, params string[] reviewers)
        {
            StandInServer.ClientConfiguration.Configure("local", "bob");
            ReviewInfo result = StandInServer.Reviews.Create(
                fixture.RepSpec, "Merge task", string.Empty, ObjectType.Branch,
                fixture.TaskBranch.Id, 1, true, MergeRequestStatus.Open,
                reviewers.Select(r => new SEID(r)).ToList());
            StandInServer.ClientConfiguration.Configure("local", "alice");
            return result;
        }

        static PlasticWindow OpenWorkspaceWindow(MergeRequestFixture fixture)
        {
            WindowHandler handler = new WindowHandler(null, new GuiHelpEvents(), null,
                new ClassicDesktopStyleApplicationLifetime(), new OpenedCodeReviewWindows());
            PlasticWindow result = (PlasticWindow)((LaunchWindow.IWindowHandler)handler)
                .OpenWorkspaceInNewWindow(fixture.WkInfo, TraceTimer.Span.Empty);
            DialogDriver.RunPendingWork();
            return result;
        }

        static MergeRequestWindow Open(PlasticWindow window, MergeRequestFixture fixture, ReviewInfo review)
        {
            ILaunchCodeReviewWindow launcher = MergeRequestWindowLauncher.Create(
                window.WorkspacePanel.WorkspaceView, null, null, null, window,
                new GuiHelpEvents(), new OpenedCodeReviewWindows());
            MergeRequestWindow result = null;
            using (Window.WindowOpenedEvent.AddClassHandler<MergeRequestWindow>((w, e) => result = w))
            {
                launcher.Show(fixture.WkInfo, fixture.RepSpec, review, fixture.TaskBranch, false);
                DialogDriver.RunPendingWork();
            }
            return result;
        }
    }
}
