/*
 * Routes the merge view's popup and keyboard requests to one of two menus built from the same
 * operations object. A directory conflict menu wins whenever the current selection has one;
 * otherwise the file conflict menu handles the request. Dispose releases both.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using AppUiFramework.DataGrid;

using PlasticAvalonia.WorkspaceWindow.Views.Merge.DirectoryConflicts;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    /// <summary>
    /// The merge view's context menu: the selected directory conflict's own menu, or the file
    /// conflicts menu for everything else.
    /// </summary>
    internal class MergeViewMenu : ProcessDataGridEvent.IPlasticContextMenu
    {
        internal MergeViewFileConflictMenu MergeViewFileConflictMenu { get { return mFileConflictMenu; } }

        internal MergeViewMenu(
            IMergeViewMenuOperations mergeViewMenuOperations,
            bool isIncomingMerge,
            bool isMergeTo)
        {
            // The incoming-merge and merge-to flags go only to the file conflict menu; the
            // directory conflict menus get just the operations.
            mFileConflictMenu = new MergeViewFileConflictMenu(
                mergeViewMenuOperations, isIncomingMerge, isMergeTo);
            mDirectoryConflictMenu = new MergeViewDirectoryConflictMenu(mergeViewMenuOperations);
        }

        void ProcessDataGridEvent.IPlasticContextMenu.Popup(Control control, Point position)
        {
            // Asked anew on each popup, so the menu shown always matches the selection at the
            // moment of the right click.
            MergeViewDirectoryConflictMenu.IDirectoryConflictMenu directoryConflictMenu =
                mDirectoryConflictMenu.GetMenu();

            if (directoryConflictMenu != null)
            {
                directoryConflictMenu.Popup(control, position);
                return;
            }

            mFileConflictMenu.PlasticMenu.Popup(control, position);
        }

        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            MergeViewDirectoryConflictMenu.IDirectoryConflictMenu directoryConflictMenu =
                mDirectoryConflictMenu.GetMenu();

            // Keys go only to the chosen menu, so the file conflict menu never sees them while a
            // directory conflict is selected.
            if (directoryConflictMenu != null)
                return directoryConflictMenu.ProcessKeyEvent(keyEvent);

            return mFileConflictMenu.ProcessKeyEvent(keyEvent);
        }

        internal void Dispose()
        {
            mFileConflictMenu.Dispose();
            mDirectoryConflictMenu.Dispose();
        }

        readonly MergeViewFileConflictMenu mFileConflictMenu;
        readonly MergeViewDirectoryConflictMenu mDirectoryConflictMenu;
    }
}
