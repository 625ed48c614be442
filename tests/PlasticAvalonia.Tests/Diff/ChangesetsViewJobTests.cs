/*
 * Drives the changesets view of a workspace window through two jobs. The first opens a changeset
 * diff and then the embedded details diff; the second runs a subtractive merge. Each test checks
 * in extra changesets, opens the window on the changesets view through
 * MergeViewJobTests.OpenWorkspace, and selects a row with SelectChangeset. Work finishes in the
 * background, so checks poll with DialogDriver.WaitFor or drain pending work before asserting.
 * Each test ends by asserting no messages were shown.
 */
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using StandInServer;

using PlasticAvalonia.Tests.Merge;
using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Tests.Workspace;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets;

namespace PlasticAvalonia.Tests.Diff
{
    [Collection("Home")]
    public class ChangesetsViewJobTests
    {
        [AvaloniaFact]
        public void DiffMenuOpensTheChangesetsDiffWindowAndTheDetailsShowTheFilesDiff()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                fixture.WriteFile("a.txt", "second\n");
                ChangesetInfo second = Workspaces.Checkin(fixture.WkInfo, null, "second");

                PlasticWindow window = MergeViewJobTests.OpenWorkspace(fixture, ViewType.ChangesetsView);
                ChangesetsView view = (ChangesetsView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                // Three rows are expected once 'second' is checked in.
                SelectChangeset(view, second.ChangesetId, 3);

                DiffWindow diffWindow = null;
                // The class handler catches the DiffWindow as it opens; ending the using removes
                // the handler so later windows are not caught.
                using (Window.WindowOpenedEvent.AddClassHandler(
                    typeof(DiffWindow), (sender, e) => diffWindow = (DiffWindow)sender))
                {
                    // The menu item is found by its localized header and clicked by raising its
                    // Click event directly.
                    view.Menu.Items.OfType<MenuItem>().First(i => (i.Header as string) ==
                        PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangesetMenuOption))
                        .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                    // An ItemCount of 1 means the diff tree lists the single file changed in
                    // 'second'.
                    DialogDriver.WaitFor(() => diffWindow != null && diffWindow.DiffView.DiffTreeView.ItemCount == 1);
                }
                DialogDriver.WaitFor(() => diffWindow.DiffView.DiffPanel.RightEditor.Document.Text == "second\n");
                diffWindow.Close();

                view.DetailsToggleButton.IsChecked = true;
                // IsChecked is set before the Click event is raised, since raising the routed
                // event alone does not change IsChecked.
                view.DetailsToggleButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                view.DetailsView.DifferencesExpander.IsExpanded = true;
                DiffTreeView files = view.DetailsView.DiffPanel.DiffTreeView;
                DialogDriver.WaitFor(() => files.ItemCount == 1);
                // Selecting the file loads its diff into the embedded viewer, which the next wait
                // polls for.
                files.SelectedIndex = 0;
                DialogDriver.WaitFor(() => view.EmbeddedDiffViewer.DiffViewer.DiffControl.RightEditor.Document.Text == "second\n");
                Assert.Empty(fixture.Messages);
                window.Close();
            }
        }

        [AvaloniaFact]
        public void SubtractiveMergeFromTheChangesetsViewTakesTheChangesetOutOfTheWorkspace()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                fixture.WriteFile("a.txt", "second\n");
                ChangesetInfo second = Workspaces.Checkin(fixture.WkInfo, null, "second");
                fixture.WriteFile("b.txt", "third\n");
                Workspaces.Add(fixture.WkInfo, new[] { fixture.GetPath("b.txt") });
                Workspaces.Checkin(fixture.WkInfo, null, "third");

                PlasticWindow window = MergeViewJobTests.OpenWorkspace(fixture, ViewType.ChangesetsView);
                ChangesetsView view = (ChangesetsView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                // Four rows after the two extra checkins; 'second' is chosen so that subtracting
                // it undoes its change to a.txt.
                SelectChangeset(view, second.ChangesetId, 4);
                view.SubtractiveChangeset();
                // Draining pending work lets the sidebar switch to the merge view before it is
                // read.
                DialogDriver.RunPendingWork();

                MergeView mergeView = (MergeView)window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                Assert.Equal(EnumMergeType.ChangesetSubtractive, mergeView.MergeType);
                DialogDriver.Click(mergeView.ProcessMergesButton);
                // a.txt goes back to its content from before 'second', while b.txt, added by the
                // later 'third' changeset, keeps its content.
                DialogDriver.WaitFor(() => fixture.ReadFile("a.txt") == "first\n");
                Assert.Equal("third\n", fixture.ReadFile("b.txt"));
                Assert.Empty(fixture.Messages);
                window.Close();
            }
        }

        /// <summary>
        /// Waits until the table holds the given number of rows, finds the row whose changeset id
        /// matches, selects it and drains pending work so the view reacts; First throws if no row
        /// matches.
        /// </summary>
        static void SelectChangeset(ChangesetsView view, long changesetId, int rows)
        {
            DialogDriver.WaitFor(() => view.Table.Rows != null && view.Table.Rows.Count == rows);
            int row = Enumerable.Range(0, rows).First(
                i => ((ChangesetInfo)view.Table.Rows[i].Model).ChangesetId == changesetId);
            view.Table.RowSelection.Select(new IndexPath(row));
            DialogDriver.RunPendingWork();
        }
    }
}
