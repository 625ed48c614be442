/*
 * Exercises the sidebar query views of a workspace window (branches, changesets, labels,
 * attributes, merge requests and pending changes with shelves) against repositories seeded through
 * StandInServer. Each test opens one view with OpenView on a WorkspaceFixture, acts through
 * helpers that mimic user input, and reads the models behind the rows of the view's table.
 * ClickMenuItem, ClickToggle, RunQuery and GetDialog each turn a context-menu choice, a toggle
 * press, a typed query or an owned dialog into a single call. These helpers, together with
 * BranchAt, Texts and OpenView, are internal, and the merge request tests also use ClickToggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

using Codice.Client.Common;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.BrowseRepository;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using StandInServer;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Tests.Workspace;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels.Dialogs;

namespace PlasticAvalonia.Tests.QueryViews
{
    /// <summary>
    /// The query views as the sidebar of a workspace window builds and shows them.
    /// </summary>
    [Collection("Home")]
    public class QueryViewsJobsTests
    {
        [AvaloniaFact]
        public void BranchesViewShowsAListOrATreeNarrowedByTheFilter()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Together with /main, the two new branches give three rows in list mode.
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                Repository.CreateBranch(fixture.RepSpec, "/main/task/sub", 1, null);
                BranchesView view = (BranchesView)OpenView(fixture, ViewType.BranchesView);

                Assert.Equal(3, view.Table.Rows.Count);

                // Segment 1 switches to tree mode, where only the root /main is a top-level row,
                // so the count drops from 3 to 1.
                view.GetLogicalDescendants().OfType<BranchesViewModePanel>().Single()
                    .ViewModeButtonGroup.SelectedSegment = 1;
                DialogDriver.RunPendingWork();
                Assert.Equal("/main", BranchAt(view, 0).BranchName);
                Assert.Equal(1, view.Table.Rows.Count);

                view.FilterEntry.Text = "sub";
                // In tree mode the filter "sub" shows the match along with its ancestors: /main,
                // /main/task and /main/task/sub, with the match at row 2.
                view.FilterEntry.ApplyFilter();
                Assert.Equal(3, view.Table.Rows.Count);
                Assert.Equal("/main/task/sub", BranchAt(view, 2).BranchName);
            }
        }

        [AvaloniaFact]
        public void HiddenBranchIsListedOnlyWhileHiddenBranchesAreShown()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                BranchInfo task = Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                Repository.SetBranchHidden(fixture.RepSpec, task.Id, true);
                BranchesView view = (BranchesView)OpenView(fixture, ViewType.BranchesView);

                // Only /main is listed while the hidden task branch is filtered out.
                Assert.Equal(1, view.Table.Rows.Count);

                ClickToggle(view.ShowHiddenBranchesButton);
                // Once hidden branches are shown, the hidden task branch is expected at row 0.
                DialogDriver.WaitFor(() => BranchAt(view, 0).BranchName == "/main/task");
            }
        }

        [AvaloniaFact]
        public void BranchDetailsShowItsPropertiesCommentAndAttributes()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                BranchInfo task = Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, "fix the crash");
                AttributeInfo status = Repository.CreateAttributeType(fixture.RepSpec, "status", null);
                Repository.SetAttribute(fixture.RepSpec, status.Id, task.Id, "done");
                BranchesView view = (BranchesView)OpenView(fixture, ViewType.BranchesView);
                Assert.False(view.DetailsView.IsVisible);

                // Row 0 is /main, so row 1 selects the task branch that carries the comment and
                // the attribute.
                view.Table.RowSelection.Select(new Avalonia.Controls.IndexPath(1));
                ClickToggle(view.DetailsToggleButton);

                Assert.True(view.DetailsView.IsVisible);
                // Attribute values arrive after the details pane opens, so the test waits for
                // "done" before checking the comment and the attribute name, which are expected by
                // then.
                DialogDriver.WaitFor(() => Texts(view.DetailsView).Contains("done"));
                Assert.Contains("fix the crash", Texts(view.DetailsView));
                Assert.Contains("status", Texts(view.DetailsView));
            }
        }

        [AvaloniaFact]
        public void ChangesetsOfABranchOpenOverTheBranchesView()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                Workspaces.SwitchToBranch(fixture.WkInfo, "/main/task");
                fixture.WriteFile("a.txt", "on task\n");
                // a.txt already exists in the repository, so it is checked out and not added. The
                // checkin on the task branch creates changeset 2.
                Workspaces.Checkout(fixture.WkInfo, new[] { fixture.GetPath("a.txt") });
                Workspaces.Checkin(fixture.WkInfo, null, "on task");
                BranchesView view = (BranchesView)OpenView(fixture, ViewType.BranchesView);

                view.Table.RowSelection.Select(new Avalonia.Controls.IndexPath(1));
                ClickMenuItem(view.Table, view.Menu, PlasticLocalization.Name.ViewChangesets);

                // Choosing View changesets from the branches menu puts a ChangesetsView over the
                // branches view. The view is expected to list only the task branch's changeset,
                // number 2.
                ChangesetsView changesets = (ChangesetsView)view.OverlappedContent;
                DialogDriver.WaitFor(() => changesets.Table.Rows.Count == 1);
                Assert.Equal(2, ((ChangesetInfo)changesets.Table.Rows[0].Model).ChangesetId);
            }
        }

        [AvaloniaFact]
        public void ChangesetsViewShowsTheLastMonthUntilAnotherQueryResetsTheDateFilter()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                // Moving the last changeset one year back places it outside the one-month default.
                // The view then lists 1 of the 2 changesets, and its filters panel names that
                // default.
                Store.Update(fixture.RepSpec, data => data.Changesets.Last().UtcTimeStamp = DateTime.UtcNow.AddYears(-1));
                ChangesetsView view = (ChangesetsView)OpenView(fixture, ViewType.ChangesetsView);

                Assert.Equal(1, view.Table.Rows.Count);
                Assert.Contains(PlasticLocalization.GetString(
                    PlasticLocalization.Name.DateFilterOneMonthAgo), Texts(view.FiltersPanel));

                // Setting QuestionAnswer to Positive before the query runs means any question the
                // run asks gets a positive answer. The date filter is then expected to reset and
                // both changesets to be listed.
                fixture.QuestionAnswer = GuiMessage.GuiMessageResponseButton.Positive;
                RunQuery(view.QueryArea.QueryEntry, "find changeset");
                DialogDriver.WaitFor(() => view.Table.Rows.Count == 2);
            }
        }

        [AvaloniaFact]
        public void ChangesetsViewStartsWithTheRowsOfItsSavedDateFilter()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Store.Update(fixture.RepSpec, data => data.Changesets.Last().UtcTimeStamp = DateTime.UtcNow.AddYears(-1));
                PlasticGui.WorkspaceWindow.Configuration.WorkspaceUIConfiguration config =
                    PlasticGui.WorkspaceWindow.Configuration.WorkspaceUIConfiguration.Get(fixture.WkInfo);
                // A date filter saved in the workspace UI configuration before the view opens must
                // take the place of the one-month default. Here it lists both changesets,
                // including the one dated a year back.
                config.ChangesetsViewFilters.DateFilter = new Codice.Client.BaseCommands.LayoutFilters.DateFilter();
                config.Save(fixture.WkInfo);

                ChangesetsView view = (ChangesetsView)OpenView(fixture, ViewType.ChangesetsView);

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 2);
            }
        }

        [AvaloniaFact]
        public void ChangesetsViewDatePickedInItsFiltersRunsThatDatesQuery()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Store.Update(fixture.RepSpec, data => data.Changesets.Last().UtcTimeStamp = DateTime.UtcNow.AddYears(-1));
                ChangesetsView view = (ChangesetsView)OpenView(fixture, ViewType.ChangesetsView);
                Assert.Equal(1, view.Table.Rows.Count);

                ListBox dates = view.FiltersPanel.DateFilterButtonPanel.FilterPopup.ListBox;
                // Selects the list item whose Tag is SinceTimeType.NoFilter. The view is expected
                // to rerun with all changesets and label its button with the no-filter text.
                dates.SelectedItem = dates.Items.Cast<ListBoxItem>().Single(
                    item => (Codice.Client.BaseCommands.LayoutFilters.SinceTimeType)item.Tag ==
                        Codice.Client.BaseCommands.LayoutFilters.SinceTimeType.NoFilter);

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 2);
                Assert.Equal(PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterNoFilter),
                    view.FiltersPanel.DateFilterButtonPanel.Button.Content);
            }
        }

        [AvaloniaFact]
        public void MergeRequestsListedAgainAfterAPresetWhenNoQueryWasStoredForTheView()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                BranchInfo task = Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                // The merge request is created with status Closed on the task branch, with no
                // reviewers.
                Reviews.Create(fixture.RepSpec, "Merge task", string.Empty, ObjectType.Branch,
                    task.Id, 1, true, MergeRequestStatus.Closed, new List<SEID>());
                Control view = OpenView(fixture, ViewType.MergeRequestsOpenedByMeView);
                PlasticWindow window = (PlasticWindow)TopLevel.GetTopLevel(view);

                // The view captured first is the one checked after switching to CodeReviewsView.
                // Its table must reach one row, and the fixture must record no messages along the
                // way.
                window.WorkspacePanel.WorkspaceView.ShowView(ViewType.CodeReviewsView);

                DialogDriver.WaitFor(() => ((PlasticAvalonia.WorkspaceWindow.Views.QueryViews.MergeRequests
                    .MergeRequestsView)view).Table.Rows.Count == 1);
                Assert.Empty(fixture.Messages);
            }
        }

        [AvaloniaFact]
        public void TypedBranchQueryListsOnlyItsResults()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                Repository.CreateBranch(fixture.RepSpec, "/main/other", 1, null);
                BranchesView view = (BranchesView)OpenView(fixture, ViewType.BranchesView);

                // The query replaces the default listing, so of /main, /main/task and /main/other
                // only the named branch remains.
                RunQuery(view.QueryArea.QueryEntry, "find branch where name='/main/task'");

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 1);
                Assert.Equal("/main/task", BranchAt(view, 0).BranchName);
            }
        }

        [AvaloniaFact]
        public void LabelCreatedFromTheLabelsViewIsListed()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                LabelsView view = (LabelsView)OpenView(fixture, ViewType.LabelsView);
                Assert.Equal(0, view.Table.Rows.Count);

                // The create command comes from the table's context menu, and the dialog it opens
                // is found among the window's owned windows.
                ClickMenuItem(view.Table, view.Menu, PlasticLocalization.Name.CreateLabel);
                CreateLabelDialog dialog = GetDialog<CreateLabelDialog>(view);
                dialog.LabelNameEntry.Text = "BL001";
                dialog.ChangesetEntry.Text = "1";
                DialogDriver.Click(dialog.CreateButton);

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 1);
                Assert.Equal("BL001", ((MarkerInfo)view.Table.Rows[0].Model).Name);
            }
        }

        [AvaloniaFact]
        public void AttributeValueAppliedFromTheLabelDetailsIsSetAndShown()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                MarkerInfo label = Repository.CreateLabel(fixture.RepSpec, "BL001", 1, null);
                Repository.CreateAttributeType(fixture.RepSpec, "status", null);
                LabelsView view = (LabelsView)OpenView(fixture, ViewType.LabelsView);

                view.Table.RowSelection.Select(new Avalonia.Controls.IndexPath(0));
                ClickToggle(view.DetailsToggleButton);
                // The attributes list loads for the selected object after the details pane opens.
                // Waiting for its ObjId to equal the label's id ensures AddAttribute acts on this
                // label.
                DialogDriver.WaitFor(() => view.DetailsView.AttributesPanel.AttributesList.ObjId == label.Id);

                view.DetailsView.AttributesPanel.AttributesList.AddAttribute();
                ApplyAttributeDialog dialog = GetDialog<ApplyAttributeDialog>(view);
                // Pending work runs before the combo box is used, so its attribute types are in
                // place before index 0 picks "status".
                DialogDriver.RunPendingWork();
                dialog.AttributesComboBox.SelectedIndex = 0;
                dialog.ValueEntry.Text = "released";
                DialogDriver.Click(dialog.OkButton);

                DialogDriver.WaitFor(() => Texts(view.DetailsView).Contains("released"));
                // Checks the value both on screen and as stored for the label through Plastic.API.
                // Single requires that exactly one attribute is set on it.
                Assert.Equal("released", Plastic.API.GetAttributeRealizations(fixture.RepSpec, label.Id).Single().Value);
            }
        }

        [AvaloniaFact]
        public void TheLabelDetailsBrowseTheChangesetOfTheLabelPickedLast()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                fixture.WriteFile("b.txt", "b\n");
                Workspaces.Add(fixture.WkInfo, new[] { fixture.GetPath("b.txt") });
                // Adding and checking in b.txt creates changeset 2, so BL001 on changeset 1 sees
                // only a.txt and BL002 on changeset 2 also sees b.txt.
                Workspaces.Checkin(fixture.WkInfo, null, "b");
                Repository.CreateLabel(fixture.RepSpec, "BL001", 1, null);
                Repository.CreateLabel(fixture.RepSpec, "BL002", 2, null);
                LabelsView view = (LabelsView)OpenView(fixture, ViewType.LabelsView);
                List<MarkerInfo> labels = view.Table.Rows.Select(r => (MarkerInfo)r.Model).ToList();
                MarkerInfo first = labels.Single(l => l.Name == "BL001");

                // Row order is not assumed, so the index of BL001 is looked up among the table's
                // models.
                view.Table.RowSelection.Select(new Avalonia.Controls.IndexPath(labels.IndexOf(first)));
                ClickToggle(view.DetailsToggleButton);
                view.DetailsView.DifferencesExpander.IsExpanded = true;
                BrowseRepositoryPanel browse = view.DetailsView.GetLogicalDescendants().OfType<BrowseRepositoryPanel>().Single();
                DialogDriver.WaitFor(() => FileNames(browse).SequenceEqual(new[] { "a.txt" }));

                // the other label is picked while the first one's tree still loads
                view.DetailsView.UpdateSelectedObject(first);
                view.DetailsView.UpdateSelectedObject(labels.Single(l => l.Name == "BL002"));

                DialogDriver.WaitFor(() => FileNames(browse).Contains("b.txt"));
            }
        }

        /// <summary>
        /// Yields the names of file nodes among the browse tree's current rows, skipping
        /// directories.
        /// </summary>
        static IEnumerable<string> FileNames(BrowseRepositoryPanel browse)
        {
            return browse.Tree.Rows.Select(r => r.Model).OfType<BrowseRepositoryTreeNode>()
                .Where(n => !n.Node.IsDirectory()).Select(n => n.Node.Name);
        }

        [AvaloniaFact]
        public void AttributeTypeCreatedFromTheAttributesViewIsListed()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                AttributesView view = (AttributesView)OpenView(fixture, ViewType.AttributesView);
                Assert.Equal(0, view.Table.Rows.Count);

                ClickMenuItem(view.Table, view.Menu, PlasticLocalization.Name.CreateAttributeMenuItem);
                AttributeDataDialog dialog = GetDialog<AttributeDataDialog>(view);
                dialog.NameTextField.Text = "status";
                DialogDriver.Click(dialog.OkButton);

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 1);
                Assert.Equal("status", ((AttributeInfo)view.Table.Rows[0].Model).Name);
            }
        }

        [AvaloniaFact]
        public void ShelvesViewOpenedFromPendingChangesListsTheShelves()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                fixture.WriteFile("a.txt", "shelved\n");
                Workspaces.Shelve(fixture.WkInfo, new List<string> { fixture.GetPath("a.txt") }, "try");
                PendingChangesView view = (PendingChangesView)OpenView(fixture, ViewType.PendingChangesView);

                view.ToggleShelvesViewMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

                // The ShelvesView is checked for null first, because it appears only after the
                // toggle has been handled. The && short-circuit keeps the wait from dereferencing
                // null.
                DialogDriver.WaitFor(() => view.ShelvesView != null && view.ShelvesView.ShelvesList.Table.Rows.Count == 1);
            }
        }

        [AvaloniaFact]
        public void BranchesMenuHidesABranchAndCreatesOneOnItsParentsLastChangeset()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                Repository.CreateBranch(fixture.RepSpec, "/main/task", 1, null);
                BranchesView view = (BranchesView)OpenView(fixture, ViewType.BranchesView);

                view.Table.RowSelection.Select(new Avalonia.Controls.IndexPath(1));
                // Hiding the task branch leaves only /main listed.
                ClickMenuItem(view.Table, view.Menu, PlasticLocalization.Name.HideBranch);
                DialogDriver.WaitFor(() => view.Table.Rows.Count == 1);

                view.Table.RowSelection.Select(new Avalonia.Controls.IndexPath(0));
                // With /main selected, the new branch is created as its child.
                ClickMenuItem(view.Table, view.Menu, PlasticLocalization.Name.NewBranch);
                CreateBranchDialog dialog = GetDialog<CreateBranchDialog>(view);
                DialogDriver.RunPendingWork();
                ((CreateBranchManualModePanel)dialog.SelectedTabItemContent).BranchNameEntry.Text = "fix";
                DialogDriver.RunPendingWork();
                DialogDriver.Click(dialog.OkButton);

                DialogDriver.WaitFor(() => view.Table.Rows.Count == 2);
                // "fix" becomes /main/fix at row 1 and is based on changeset 1, the last changeset
                // of /main here.
                Assert.Equal("/main/fix", BranchAt(view, 1).BranchName);
                Assert.Equal(1, BranchAt(view, 1).Changeset);
            }
        }

        /// <summary>
        /// Every row model in the branches table is read as a BranchTreeNode, whether the view is a
        /// list or a tree.
        /// </summary>
        internal static BranchInfo BranchAt(BranchesView view, int row)
        {
            return ((BranchTreeNode)view.Table.Rows[row].Model).BranchInfo;
        }

        /// <summary>
        /// Gathers all TextBlock texts, then all TextBox texts, under a control's logical tree.
        /// Callers test membership only, so the order does not matter, and entries may be null.
        /// </summary>
        internal static List<string> Texts(Control parent)
        {
            return parent.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text)
                .Concat(parent.GetLogicalDescendants().OfType<TextBox>().Select(t => t.Text)).ToList();
        }

        /// <summary>
        /// Flips IsChecked directly before raising the click, so the toggle's new state is set when
        /// its handlers run. Being a nullable bool, a null state stays null.
        /// </summary>
        internal static void ClickToggle(Avalonia.Controls.Primitives.ToggleButton button)
        {
            button.IsChecked = !button.IsChecked;
            DialogDriver.Click(button);
        }

        /// <summary>
        /// Opens the context menu on the table, finds the first menu item whose header equals the
        /// localized text for the given name, closes the menu and raises Click on that item. First
        /// throws if no item has that header.
        /// </summary>
        internal static void ClickMenuItem(Control table, ContextMenu menu, PlasticLocalization.Name name)
        {
            menu.Open(table);
            MenuItem item = menu.GetLogicalDescendants().OfType<MenuItem>().First(
                i => i.Header as string == PlasticLocalization.GetString(name));
            menu.Close();
            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            DialogDriver.RunPendingWork();
        }

        internal static void RunQuery(TextBox queryEntry, string query)
        {
            queryEntry.Text = query;
            // Pressing Enter in the query entry runs the typed query.
            queryEntry.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
            DialogDriver.RunPendingWork();
        }

        /// <summary>
        /// Waits until the view's top-level window owns a window of type T, then returns it. Single
        /// throws if more than one is owned.
        /// </summary>
        internal static T GetDialog<T>(Control view) where T : Window
        {
            Window window = TopLevel.GetTopLevel(view) as Window;
            DialogDriver.WaitFor(() => window.OwnedWindows.OfType<T>().Any());
            return window.OwnedWindows.OfType<T>().Single();
        }

        /// <summary>
        /// Sets WindowHandler.IsUnitTesting, builds a PlasticWindow over an OfflineWebRestApi with
        /// the other collaborators null, and shows it. It registers the window with the fixture so
        /// the window closes on dispose, then opens the workspace on the requested view. After
        /// pending work runs, it returns the sidebar's current view, which callers cast to the view
        /// type they asked for.
        /// </summary>
        internal static Control OpenView(WorkspaceFixture fixture, ViewType viewType)
        {
            WindowHandler.IsUnitTesting = true;
            PlasticWindow window = new PlasticWindow(
                new OfflineWebRestApi(), null, null, null, null, null, null,
                new GuiHelpEvents(), new OpenedCodeReviewWindows());
            window.Show();
            fixture.CloseOnDispose(window);
            window.OpenWorkspace(fixture.WkInfo, viewType);
            DialogDriver.RunPendingWork();
            return window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
        }
    }
}
