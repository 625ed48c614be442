using System;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

using Codice.Client.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.PendingChanges;
using StandInServer;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;

namespace PlasticAvalonia.Tests.Workspace
{
    /// <summary>
    /// More workspace jobs through the views the workspace window's sidebar builds.
    /// </summary>
    [Collection("Home")]
    public class WorkspaceMoreJobsTests
    {
        [AvaloniaFact]
        public void ChangesMoveIntoANewChangelistThatIsThenRenamedAndDeleted()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                PlasticGuiConfig.Get().Configuration.CommitUseChangeLists = true;
                wk.WriteFile("a.txt", "second\n");
                PendingChangesView view = (PendingChangesView)OpenView(wk, ViewType.PendingChangesView);

                SelectRow(view, node => node is PendingChangeInfo);
                MenuItem moveTo = MenuItemOf(view, PlasticLocalization.Name.MoveToChangelistMenu);
                Click(moveTo.ItemsSource.OfType<MenuItem>().First());
                AnswerChangelistDialog(view, "docs");
                DialogDriver.WaitFor(() => Workspaces.GetMetadata(wk.WkInfo).Changelists
                    .Any(c => c.Name == "docs" && c.Paths.Contains("/a.txt")));

                SelectRow(view, node => (node as ChangelistNode)?.ChangelistInfo.Name == "docs");
                Click(MenuItemOf(view, PlasticLocalization.Name.EditChangelist));
                AnswerChangelistDialog(view, "notes");
                DialogDriver.WaitFor(() => Workspaces.GetMetadata(wk.WkInfo).Changelists.Single().Name == "notes");

                SelectRow(view, node => (node as ChangelistNode)?.ChangelistInfo.Name == "notes");
                Click(MenuItemOf(view, PlasticLocalization.Name.DeleteChangelist));
                DialogDriver.WaitFor(() => Workspaces.GetMetadata(wk.WkInfo).Changelists.Count == 0);
                Assert.Empty(wk.Messages);
            }
        }

        static void AnswerChangelistDialog(Control view, string name)
        {
            CreateChangelistDialog dialog = GetDialog<CreateChangelistDialog>(view);
            dialog.ChangelistNameEntry.Text = name;
            DialogDriver.Click(dialog.OkButton);
        }

        static void SelectRow(PendingChangesView view, Func<object, bool> match)
        {
            DialogDriver.WaitFor(() => !view.PendingChangesArea.IsUpdating &&
                view.Tree.Rows.Any(row => match(row.Model)));
            int index = view.Tree.Rows.ToList().FindIndex(row => match(row.Model));
            view.Tree.RowSelection.Clear();
            view.Tree.RowSelection.Select(view.Tree.Rows.RowIndexToModelIndex(index));
        }

        // The menu the view pops up for its selection, as a right click does.
        static MenuItem MenuItemOf(PendingChangesView view, PlasticLocalization.Name name)
        {
            view.Tree.RaiseEvent(new ContextRequestedEventArgs());
            ContextMenu menu = view.Menu;
            MenuItem item = menu.GetLogicalDescendants().OfType<MenuItem>().First(
                i => i.Header as string == PlasticLocalization.GetString(name));
            menu.Close();
            return item;
        }

        static void Click(MenuItem item)
        {
            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            DialogDriver.RunPendingWork();
        }

        static T GetDialog<T>(Control view) where T : Window
        {
            Window window = (Window)TopLevel.GetTopLevel(view);
            DialogDriver.WaitFor(() => window.OwnedWindows.OfType<T>().Any());
            return window.OwnedWindows.OfType<T>().Single();
        }

        static Control OpenView(WorkspaceFixture wk, ViewType viewType)
        {
            WindowHandler.IsUnitTesting = true;
            PlasticWindow window = new PlasticWindow(
                null, null, null, null, null, null, null, new GuiHelpEvents(), null);
            window.Show();
            wk.CloseOnDispose(window);
            window.OpenWorkspace(wk.WkInfo, viewType);
            DialogDriver.RunPendingWork();
            return window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
        }
    }
}
