/*
 * Checks that the changelist context menu enables its five entries according to the selected
 * changelists, and that clicking Edit reaches the operations. The stub's Changelists list is what
 * the menu sees as the selection, so the test changes that list and pops the menu up again each
 * time. Calls records every operation the menu invoked.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;

using Xunit;

using Codice.Client.Commands;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;

namespace PlasticAvalonia.Tests.Workspace
{
    public class ChangelistMenuTests
    {
        [AvaloniaFact]
        public void EntriesFollowTheSelectionAndEditReachesTheView()
        {
            Operations operations = new Operations();
            ChangelistMenu menu = new ChangelistMenu(operations, PlasticFlavor.Plastic);
            Window window = new Window();
            window.Show();

            // checkin, undo, create new, edit, delete
            operations.Changelists.Add(new ChangeListInfo { Name = "default", Type = ChangeListType.Default });
            // A lone default changelist can be checked in, undone or used to create a new one, but
            // not edited or deleted.
            Assert.Equal(new[] { true, true, true, false, false }, Popup(menu, window).Select(i => i.IsEnabled));

            operations.Changelists[0] = new ChangeListInfo { Name = "docs", Type = ChangeListType.Regular };
            List<MenuItem> items = Popup(menu, window);
            // A regular changelist enables all five entries. Item 3 is Edit in the listed order.
            Assert.Equal(new[] { true, true, true, true, true }, items.Select(i => i.IsEnabled));
            items[3].RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

            operations.Changelists.Clear();
            // With nothing selected, only create new stays enabled.
            Assert.Equal(new[] { false, false, true, false, false }, Popup(menu, window).Select(i => i.IsEnabled));

            // Popping the menu up calls no operation, so the Edit click is the only recorded call.
            Assert.Equal(new[] { "Edit" }, operations.Calls);
            window.Close();
        }

        /// <summary>
        /// Pops the menu up at a fixed point and runs dispatcher jobs so the entries are updated.
        /// It copies the items, then closes the menu so the next call opens it afresh.
        /// </summary>
        static List<MenuItem> Popup(ChangelistMenu menu, Window window)
        {
            ((IPlasticContextMenu)menu).Popup(window, new Point(10, 10));
            Dispatcher.UIThread.RunJobs();
            List<MenuItem> result = menu.Menu.Items.OfType<MenuItem>().ToList();
            menu.Menu.Close();
            return result;
        }

        class Operations : IChangelistMenuOperations
        {
            internal List<ChangeListInfo> Changelists = new List<ChangeListInfo>();
            internal List<string> Calls = new List<string>();

            public SelectedChangesGroupInfo GetSelectedChangesGroupInfo() { return new SelectedChangesGroupInfo(); }
            public List<ChangeListInfo> GetSelectedChangelistInfos() { return Changelists; }
            public void MoveToChangelist(List<ChangeInfo> changes, string targetChangelist) { Calls.Add("MoveToChangelist"); }
            public void MoveToNewChangelist(List<ChangeInfo> changes) { Calls.Add("MoveToNewChangelist"); }
            public void Checkin() { Calls.Add("Checkin"); }
            public void Shelve() { Calls.Add("Shelve"); }
            public void Undo() { Calls.Add("Undo"); }
            public void CreateNew() { Calls.Add("CreateNew"); }
            public void Edit() { Calls.Add("Edit"); }
            public void Delete() { Calls.Add("Delete"); }
        }
    }
}
