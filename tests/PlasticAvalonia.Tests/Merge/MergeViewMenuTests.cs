/*
 * Checks that the merge view's context menu is built from the current selection and that its items
 * call back into the view operations. A stub Operations reports one selected change. Popup opens
 * the menu on a headless window and returns the ContextMenu that actually opened. Each clicked
 * item adds its operation's name to Calls, so the test can check both which operations ran and
 * their order.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;

using Xunit;

using AppUiFramework.DataGrid;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticGui.WorkspaceWindow.Merge;
using StandInServer;

namespace PlasticAvalonia.Tests.Merge
{
    public class MergeViewMenuTests
    {
        [AvaloniaFact]
        public void EachSelectionGetsItsConflictsMenuAndItsItemsReachTheView()
        {
            Operations operations = new Operations();
            MergeViewMenu menu = new MergeViewMenu(operations, false, false);
            Window window = new Window();
            window.Show();

            // A changed/deleted directory conflict carries no destination hash, and its menu hides
            // the source-versus-destination diff.
            operations.Selected = new MergeChangeInfo(MergeChangesCategory.Type.DirectoryConflicts,
                new MergeItem { Path = "/a.txt", Kind = MergeItemKind.ChangedDeleted, SourceHash = "s", BaseHash = "b" });
            ContextMenu directoryMenu = Popup(menu, window);
            Assert.False(FindItem(directoryMenu, "Diff source and destination revisions").IsVisible);
            Click(FindItem(directoryMenu, "View source revision"));
            // The menu is closed so that the next Popup opens a fresh menu for the new selection.
            directoryMenu.Close();

            operations.Selected = new MergeChangeInfo(MergeChangesCategory.Type.FileConflicts,
                new MergeItem { Path = "/b.txt", Kind = MergeItemKind.FileConflict, SourceHash = "s", DestinationHash = "d", BaseHash = "b" });
            ContextMenu fileMenu = Popup(menu, window);
            // A file conflict selection opens the menu held by MergeViewFileConflictMenu itself,
            // rather than the directory conflict menu.
            Assert.Same(menu.MergeViewFileConflictMenu.Menu, fileMenu);
            Click(FindItem(fileMenu, "Merge keeping the source changes"));

            // Calls keeps the order of the clicks, one entry from each menu.
            Assert.Equal(new[] { "OpenSrcRevision", "MergeKeepingSourceChanges" }, operations.Calls);
            window.Close();
        }

        /// <summary>
        /// Returns whichever ContextMenu raises Opened while the popup call runs, or null if none
        /// opens. The class handler is attached only inside the using block and is removed when the
        /// block ends. RunJobs must run inside the block because the menu opens through dispatcher
        /// work.
        /// </summary>
        static ContextMenu Popup(MergeViewMenu menu, Window window)
        {
            ContextMenu opened = null;
            using (MenuBase.OpenedEvent.AddClassHandler(
                typeof(ContextMenu), (sender, e) => opened = (ContextMenu)sender))
            {
                ((ProcessDataGridEvent.IPlasticContextMenu)menu).Popup(window, new Point(10, 10));
                Dispatcher.UIThread.RunJobs();
            }
            return opened;
        }

        static MenuItem FindItem(ContextMenu menu, string header)
        {
            // Headers are compared with literal English text. First throws if no item has exactly
            // that header.
            return menu.Items.OfType<MenuItem>().First(i => (i.Header as string) == header);
        }

        static void Click(MenuItem item)
        {
            // Raising ClickEvent directly would not check the item's state, so the assertion makes
            // a disabled item fail the test instead of being clicked.
            Assert.True(item.IsEffectivelyEnabled);
            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        /// <summary>
        /// Stands in for the merge view: it reports the Selected change and logs each operation by
        /// name without doing it.
        /// </summary>
        class Operations : IMergeViewMenuOperations
        {
            internal MergeChangeInfo Selected;
            internal List<string> Calls = new List<string>();

            public SelectedMergeChangesGroupInfo GetSelectedMergeChangesGroupInfo()
            {
                // The selection group info is computed from a single-item list built from
                // Selected, so each test step controls the selection by replacing that one field.
                return PlasticGui.WorkspaceWindow.Merge.GetSelectedMergeChangesGroupInfo.For(new List<MergeChangeInfo> { Selected }, false);
            }

            public void MergeContributors() { Calls.Add("MergeContributors"); }
            public void MergeKeepingSourceChanges() { Calls.Add("MergeKeepingSourceChanges"); }
            public void MergeKeepingWorkspaceChanges() { Calls.Add("MergeKeepingWorkspaceChanges"); }
            public void DiffSourceWithDestination() { Calls.Add("DiffSourceWithDestination"); }
            public void DiffDestinationWithAncestor() { Calls.Add("DiffDestinationWithAncestor"); }
            public void DiffSourceWithAncestor() { Calls.Add("DiffSourceWithAncestor"); }
            public void OpenDstRevision() { Calls.Add("OpenDstRevision"); }
            public void OpenSrcRevision() { Calls.Add("OpenSrcRevision"); }
            public void CopyFilePath(bool relativePath) { Calls.Add("CopyFilePath"); }
            public void ShowHistory() { Calls.Add("ShowHistory"); }
            public void ShowAnnotate() { Calls.Add("ShowAnnotate"); }
        }
    }
}
