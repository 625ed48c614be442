/*
 * Runs the merge view inside a full headless workspace window opened on a fixture workspace. Each
 * test builds history with the StandInServer Repository and Workspaces helpers, opens a merge from
 * /main/task through the sidebar, and drives the view's buttons, panels and operations. It then
 * checks the files on disk, the summary counters and that fixture.Messages stayed empty. Select
 * and OpenWorkspace are internal static helpers, so other test classes can reuse them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Help;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.MergeRequest;
using StandInServer;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Tests.Workspace;
using PlasticAvalonia.WorkspaceWindow.Sidebar;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.Merge.DirectoryConflicts;

namespace PlasticAvalonia.Tests.Merge
{
    /// <summary>
    /// Being in the Home collection keeps these tests from running in parallel with the other Home
    /// classes.
    /// </summary>
    [Collection("Home")]
    public class MergeViewJobTests
    {
        [AvaloniaFact]
        public void MergeViewFromTheSidebarKeepsTheSourceOfAConflictAndProcessesTheRest()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // The branch is made from changeset 1. a.txt then gets different text on each
                // branch, so it conflicts, while b.txt is added only on /main/task and can merge
                // without a conflict.
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
                fixture.WriteFile("a.txt", "task\n");
                fixture.WriteFile("b.txt", "new\n");
                Workspaces.Add(fixture.WkInfo, new[] { fixture.GetPath("b.txt") });
                Workspaces.Checkin(fixture.WkInfo, null, "task");
                Workspaces.SwitchToBranch(fixture.WkInfo, "/main");
                fixture.WriteFile("a.txt", "main\n");
                Workspaces.Checkin(fixture.WkInfo, null, "main");

                // OpenWorkspace opens on the branches view unless told otherwise, so the merge
                // view must be reached through the sidebar.
                PlasticWindow window = OpenWorkspace(fixture);
                BranchInfo task = Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task");
                // MergeFrom is reached through the sidebar's IMergeViewLauncher implementation,
                // and the view it returns is cast to MergeView to reach its controls.
                MergeView view = (MergeView)((IMergeViewLauncher)window.WorkspacePanel.WorkspaceView.Sidebar)
                    .MergeFrom(fixture.RepSpec, task, EnumMergeType.Merge, false);
                // Pending work is flushed here so the view has loaded the merge before its
                // counters and buttons are read.
                DialogDriver.RunPendingWork();

                Assert.Same(view, window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView);
                // "1/1" means one file conflict is still pending out of one, namely a.txt.
                Assert.Equal("1/1", view.SummaryPanel.PendingFileConflictsTextBlock.Text);
                // Explain merge: offered when the merge has its explanation, opened and closed.
                Assert.True(view.MergeDiagramButton.IsVisible);
                // The first click shows the explanation panel and the second click hides it again,
                // which leaves the view as it was for the rest of the test.
                DialogDriver.Click(view.MergeDiagramButton);
                Assert.True(view.MergeExplanationPanel.IsVisible);
                DialogDriver.Click(view.MergeDiagramButton);
                Select(view, "/a.txt");
                // Keeping the source changes writes the task branch's text into the workspace copy
                // of a.txt.
                view.Operations.MergeKeepingSourceChanges();
                DialogDriver.RunPendingWork();
                Assert.Equal("task\n", fixture.ReadFile("a.txt"));

                // Processing the merges applies the non-conflicting b.txt. The test waits until
                // the button turns disabled, which it takes as the sign that processing has
                // finished.
                DialogDriver.Click(view.ProcessMergesButton);
                DialogDriver.WaitFor(() => !view.ProcessMergesButton.IsEnabled);
                Assert.Equal("new\n", fixture.ReadFile("b.txt"));
                // An empty Messages list means no error or warning was shown during the merge.
                Assert.Empty(fixture.Messages);

                window.Close();
            }
        }

        [AvaloniaFact]
        public void DirectoryConflictIsResolvedFromItsPanelInTheMergeView()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // a.txt is deleted on /main/task but changed on /main, which gives the one
                // directory conflict counted below.
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
                File.Delete(fixture.GetPath("a.txt"));
                Workspaces.Checkin(fixture.WkInfo, null, "task");
                Workspaces.SwitchToBranch(fixture.WkInfo, "/main");
                fixture.WriteFile("a.txt", "main\n");
                Workspaces.Checkin(fixture.WkInfo, null, "main");

                PlasticWindow window = OpenWorkspace(fixture);
                MergeView view = (MergeView)((IMergeViewLauncher)window.WorkspacePanel.WorkspaceView.Sidebar)
                    .MergeFrom(fixture.RepSpec, Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task"),
                        EnumMergeType.Merge, false);
                DialogDriver.RunPendingWork();
                Assert.Equal("1/1", view.SummaryPanel.PendingDirectoryConflictsTextBlock.Text);

                Select(view, "/a.txt");
                DirectoryConflictResolutionPanel panel = view.DirectoryConflictResolutionPanel;
                // The radio button is chosen by its localized label, so the test follows the text
                // rather than the button's position in RadioGroup.
                panel.RadioGroup.First(r => (string)r.Content == PlasticLocalization.GetString(
                    PlasticLocalization.Name.DirectoryConflictKeepSourceAction)).IsChecked = true;
                DialogDriver.Click(panel.ResolveDirectoryConflictButton);

                // Keeping the source applies the deletion, so the file is gone and the pending
                // counter drops from 1/1 to 0/1.
                Assert.False(File.Exists(fixture.GetPath("a.txt")));
                Assert.Equal("0/1", view.SummaryPanel.PendingDirectoryConflictsTextBlock.Text);
                Assert.Empty(fixture.Messages);
                window.Close();
            }
        }

        [AvaloniaFact]
        public void HelpButtonShowsTheMergeHelpWhoseLinksRunTheViewsActions()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Only the branch is needed here; the merge has nothing to resolve, since this
                // test looks only at the help panel.
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                PlasticWindow window = OpenWorkspace(fixture);
                Sidebar sidebar = window.WorkspacePanel.WorkspaceView.Sidebar;
                MergeView view = (MergeView)((IMergeViewLauncher)sidebar).MergeFrom(fixture.RepSpec,
                    Plastic.API.GetBranchInfo(fixture.RepSpec, "/main/task"), EnumMergeType.Merge, false);
                DialogDriver.RunPendingWork();
                // The help button is found by its tooltip text. Single throws if there is no such
                // button, or more than one.
                Button helpButton = view.GetLogicalDescendants().OfType<Button>().Single(b => (string)ToolTip.GetTip(b) ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.HelpLabelText));
                HelpPanel panel = view.GetLogicalDescendants().OfType<HelpPanel>().Single();

                DialogDriver.Click(helpButton);
                Assert.Contains(PlasticLocalization.GetString(PlasticLocalization.Name.MergeHelpLabelText),
                    panel.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text));
                // The "x", then a link per action the view registers, the last closing the view.
                List<Button> links = panel.GetLogicalDescendants().OfType<Button>().ToList();
                // The link buttons are captured while the panel is shown, and the last one is
                // clicked later after the panel is reopened.
                Assert.Equal(4, links.Count);
                // A second click on the help button toggles the panel off.
                DialogDriver.Click(helpButton);
                Assert.False(panel.IsVisible);

                DialogDriver.Click(helpButton);
                // Following the last link closes the merge view, so the sidebar falls back to the
                // pending changes view.
                DialogDriver.Click(links.Last());
                Assert.Equal(ViewType.PendingChangesView, sidebar.CurrentViewType);
                window.Close();
            }
        }

        /// <summary>
        /// Selects the row whose model is a MergeChangeInfo at the given path, then flushes pending
        /// work so the view reacts to the new selection. First throws if no laid-out row matches,
        /// for example when the tree has not yet loaded that change.
        /// </summary>
        internal static void Select(MergeView view, string path)
        {
            // Laid out as on screen, so that the tree has its rows.
            view.UpdateLayout();
            HierarchicalTreeDataGridSource<IPlasticTreeNode> source =
                (HierarchicalTreeDataGridSource<IPlasticTreeNode>)view.Table.Source;
            int row = Enumerable.Range(0, source.Rows.Count).First(
                i => source.Rows[i].Model is MergeChangeInfo change && change.GetPath() == path);
            // Selection works on model indexes, so the flat row index is mapped through
            // RowIndexToModelIndex first; in a hierarchical tree the two differ.
            source.RowSelection.Select(source.Rows.RowIndexToModelIndex(row));
            DialogDriver.RunPendingWork();
        }

        /// <summary>
        /// Builds a PlasticWindow the way the application would, with one GuiHelpEvents and one
        /// OpenedCodeReviewWindows shared by the handler and the window. It then shows the window,
        /// opens the fixture's workspace on the requested view and flushes pending work before
        /// returning.
        /// </summary>
        internal static PlasticWindow OpenWorkspace(WorkspaceFixture fixture, ViewType viewType = ViewType.BranchesView)
        {
            // IsUnitTesting is a static flag, so it is set before the handler is created and stays
            // set for later tests.
            WindowHandler.IsUnitTesting = true;
            GuiHelpEvents helpEvents = new GuiHelpEvents();
            OpenedCodeReviewWindows reviewWindows = new OpenedCodeReviewWindows();
            WindowHandler handler = new WindowHandler(
                null, helpEvents, null, new ClassicDesktopStyleApplicationLifetime(), reviewWindows);
            // The same WindowHandler instance fills all five handler parameters of the window.
            PlasticWindow window = new PlasticWindow(
                null, handler, handler, handler, handler, handler, null, helpEvents, reviewWindows);
            window.Show();
            window.OpenWorkspace(fixture.WkInfo, viewType);
            DialogDriver.RunPendingWork();
            return window;
        }
    }
}
