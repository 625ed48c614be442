/*
 * Builds the right-click menu for file conflicts in the merge view and hands each click on to an
 * IMergeViewMenuOperations implementation. The constructor builds every item once. Some labels
 * depend on whether the merge is incoming or a merge-to, and each click handler is registered
 * through mEventExceptionsCatcher. Before the menu opens in Popup, and before ProcessKeyEvent
 * dispatches a matching shortcut, UpdateMenuItems asks the operations object for the current
 * selection and enables each item from the returned MergeMenuOperations flags. Dispose removes the
 * same handlers that BuildComponents set.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Menu;

using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    internal class MergeViewFileConflictMenu : IPlasticContextMenu
    {
        internal ContextMenu Menu { get { return mMenu; } }
        /// <summary>
        /// Returns this so callers can reach Popup, which is only implemented explicitly through
        /// the interface.
        /// </summary>
        internal IPlasticContextMenu PlasticMenu { get { return this; } }

        internal MergeViewFileConflictMenu(
            IMergeViewMenuOperations mergeViewMenuOperations,
            bool isIncomingMerge,
            bool isMergeTo)
        {
            mMergeViewMenuOperations = mergeViewMenuOperations;

            BuildComponents(isIncomingMerge, isMergeTo);
        }

        /// <summary>
        /// Refreshes the items before opening so their enabled state and the diff header match the
        /// selection at the moment the menu is shown.
        /// </summary>
        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            UpdateMenuItems();

            // A 1x1 rectangle at the given point makes the menu open at that position relative to
            // control.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false without refreshing anything when the key matches no menu shortcut, so the
        /// caller can go on handling the key; true means the menu has dispatched it.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // Refreshes the items before the shortcut is dispatched so that it is handled against
            // the current selection rather than the state from the last popup.
            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Removes all ten click handlers registered in BuildComponents; any item added there needs
        /// a matching UnsetClickEvent here.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mMergeSelectedFilesMenuItem, MergeSelectedFiles_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mMergeKeepingSourceChangesMenuItem,  MergeKeepingSourceChanges_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mMergeKeepingWorkspaceChangesMenuItem,  MergeKeepingWorkspaceChanges_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffSourceWithDestinationMenuItem, DiffSourceWithDestination_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffDestinationWithAncestorMenuItem, DiffDestinationWithAncestor_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffSourceWithAncestorMenuItem, DiffSourceWithAncestor_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyFilePathMenuItem, CopyFilePathMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyRelativeFilePathMenuItem, CopyRelativeFilePathMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mHistoryMenuItem, HistoryMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mAnnotateMenuItem, AnnotateMenuItem_Click);
        }

        /// <summary>
        /// Reads the selection info once and derives the operation flags from it; each item is
        /// enabled only when its flag is set.
        /// </summary>
        void UpdateMenuItems()
        {
            SelectedMergeChangesGroupInfo selectedMergeChangesGroupInfo =
                mMergeViewMenuOperations.GetSelectedMergeChangesGroupInfo();

            MergeMenuOperations operations = UpdateMergeMenu.GetAvailableMenuOperations(
                selectedMergeChangesGroupInfo);

            mMergeSelectedFilesMenuItem.IsEnabled =
                operations.HasFlag(MergeMenuOperations.SelectMerge);

            mMergeKeepingSourceChangesMenuItem.IsEnabled =
                operations.HasFlag(MergeMenuOperations.MergeKeepingSourceChanges);

            mMergeKeepingWorkspaceChangesMenuItem.IsEnabled =
                operations.HasFlag(MergeMenuOperations.MergeKeepingWorkspaceChanges);

            mDiffSourceWithDestinationMenuItem.IsEnabled =
                operations.HasFlag(MergeMenuOperations.DiffWithDestination);

            // The header is set from the selection on every update because BuildComponents creates
            // this item with an empty label.
            mDiffSourceWithDestinationMenuItem.Header = selectedMergeChangesGroupInfo.DiffSourceWithDestinationMenuItemText;

            mDiffDestinationWithAncestorMenuItem.IsEnabled =
                operations.HasFlag(MergeMenuOperations.DiffDestinationWithAncestor);

            mDiffSourceWithAncestorMenuItem.IsEnabled =
                operations.HasFlag(MergeMenuOperations.DiffSourceWithAncestor);

            mCopyFilePathMenuItem.IsEnabled =
                operations.HasFlag(MergeMenuOperations.CopyFilePath);

            // The relative-path item has no flag of its own, so both copy items share the
            // CopyFilePath flag.
            mCopyRelativeFilePathMenuItem.IsEnabled =
                operations.HasFlag(MergeMenuOperations.CopyFilePath);

            mHistoryMenuItem.IsEnabled =
                operations.HasFlag(MergeMenuOperations.History);
            mAnnotateMenuItem.IsEnabled =
                operations.HasFlag(MergeMenuOperations.Annotate);
        }

        /// <summary>
        /// Each click handler only forwards to the operations object; this one calls
        /// MergeContributors.
        /// </summary>
        void MergeSelectedFiles_Click(object sender, EventArgs e)
        {
            mMergeViewMenuOperations.MergeContributors();
        }

        void MergeKeepingSourceChanges_Click(object sender, EventArgs e)
        {
            mMergeViewMenuOperations.MergeKeepingSourceChanges();
        }

        void MergeKeepingWorkspaceChanges_Click(object sender, EventArgs e)
        {
            mMergeViewMenuOperations.MergeKeepingWorkspaceChanges();
        }

        void DiffSourceWithDestination_Click(object sender, EventArgs e)
        {
            mMergeViewMenuOperations.DiffSourceWithDestination();
        }

        void DiffDestinationWithAncestor_Click(object sender, EventArgs e)
        {
            mMergeViewMenuOperations.DiffDestinationWithAncestor();
        }

        void DiffSourceWithAncestor_Click(object sender, EventArgs e)
        {
            mMergeViewMenuOperations.DiffSourceWithAncestor();
        }

        void CopyFilePathMenuItem_Click(
            object sender, RoutedEventArgs e)
        {
            // Passing false copies the absolute path, matching the CopyChangePathAbsolute label.
            mMergeViewMenuOperations.CopyFilePath(false);
        }

        void CopyRelativeFilePathMenuItem_Click(
            object sender, RoutedEventArgs e)
        {
            // Passing true copies the relative path, matching the CopyChangePathRelative label.
            mMergeViewMenuOperations.CopyFilePath(true);
        }

        void HistoryMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mMergeViewMenuOperations.ShowHistory();
        }

        void AnnotateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mMergeViewMenuOperations.ShowAnnotate();
        }

        /// <summary>
        /// Creates each item, hooks its click handler, and then assembles the menu, with separators
        /// between four groups: merge, diff, copy path, and history/annotate.
        /// </summary>
        void BuildComponents(bool isIncomingMerge, bool isMergeTo)
        {
            mMergeSelectedFilesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeSelectedFilesMenu));
            mEventExceptionsCatcher.SetClickEvent(
                mMergeSelectedFilesMenuItem, MergeSelectedFiles_Click);

            // The labels of the two keep-changes items depend on isIncomingMerge and isMergeTo and
            // are fixed at build time.
            mMergeKeepingSourceChangesMenuItem = MenuBuilder.BuildMenuItem(
                MergeViewTexts.GetMergeKeepingSourceChangesMenuItemText(
                    isIncomingMerge, isMergeTo));
            mEventExceptionsCatcher.SetClickEvent(
                mMergeKeepingSourceChangesMenuItem, MergeKeepingSourceChanges_Click);

            mMergeKeepingWorkspaceChangesMenuItem = MenuBuilder.BuildMenuItem(
                MergeViewTexts.GetMergeKeepingWorkspaceChangesMenuItemText(
                    isIncomingMerge, isMergeTo));
            mEventExceptionsCatcher.SetClickEvent(
                mMergeKeepingWorkspaceChangesMenuItem, MergeKeepingWorkspaceChanges_Click);

            // Starts with no text; UpdateMenuItems fills in the header before the menu is first
            // shown.
            mDiffSourceWithDestinationMenuItem = MenuBuilder.BuildMenuItem(string.Empty);
            mEventExceptionsCatcher.SetClickEvent(
                mDiffSourceWithDestinationMenuItem, DiffSourceWithDestination_Click);

            mDiffDestinationWithAncestorMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeDiffDestinationWithAncestorMenu));
            mEventExceptionsCatcher.SetClickEvent(
                mDiffDestinationWithAncestorMenuItem, DiffDestinationWithAncestor_Click);
            // Hidden for incoming merges; UpdateMenuItems never changes IsVisible, so this choice
            // lasts for the life of the menu.
            mDiffDestinationWithAncestorMenuItem.IsVisible = !isIncomingMerge;

            mDiffSourceWithAncestorMenuItem = MenuBuilder.BuildMenuItem(
                MergeViewTexts.GetDiffSourceWithAncestorMenuItemText(isIncomingMerge));
            mEventExceptionsCatcher.SetClickEvent(
                mDiffSourceWithAncestorMenuItem, DiffSourceWithAncestor_Click);

            mCopyFilePathMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyChangePathAbsolute));

            mEventExceptionsCatcher.SetClickEvent(mCopyFilePathMenuItem, CopyFilePathMenuItem_Click);

            mCopyRelativeFilePathMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyChangePathRelative));

            mEventExceptionsCatcher.SetClickEvent(mCopyRelativeFilePathMenuItem, CopyRelativeFilePathMenuItem_Click);

            mHistoryMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.HistoryMenu));

            mEventExceptionsCatcher.SetClickEvent(mHistoryMenuItem, HistoryMenuItem_Click);
            // History and Annotate are the only items given an input gesture here.
            mHistoryMenuItem.InputGesture = GetPlasticShortcut.ForHistory();

            mAnnotateMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.AnnotateMenu));

            mEventExceptionsCatcher.SetClickEvent(mAnnotateMenuItem, AnnotateMenuItem_Click);
            mAnnotateMenuItem.InputGesture = GetPlasticShortcut.ForAnnotate();

            // The order of this list is the order in which the items appear in the menu.
            mMenu = MenuBuilder.BuildMenu(
                new List<Control> {
                    mMergeSelectedFilesMenuItem,
                    mMergeKeepingSourceChangesMenuItem,
                    mMergeKeepingWorkspaceChangesMenuItem,
                    new Separator(),

                    mDiffSourceWithDestinationMenuItem,
                    mDiffDestinationWithAncestorMenuItem,
                    mDiffSourceWithAncestorMenuItem,
                    new Separator(),

                    mCopyFilePathMenuItem,
                    mCopyRelativeFilePathMenuItem,
                    new Separator(),

                    mHistoryMenuItem,
                    mAnnotateMenuItem
                });
        }

        MenuItem mMergeSelectedFilesMenuItem;

        MenuItem mMergeKeepingSourceChangesMenuItem;
        MenuItem mMergeKeepingWorkspaceChangesMenuItem;

        MenuItem mDiffSourceWithDestinationMenuItem;
        MenuItem mDiffDestinationWithAncestorMenuItem;
        MenuItem mDiffSourceWithAncestorMenuItem;

        MenuItem mCopyFilePathMenuItem;
        MenuItem mCopyRelativeFilePathMenuItem;

        MenuItem mHistoryMenuItem;
        MenuItem mAnnotateMenuItem;

        /// <summary>
        /// Assigned last in BuildComponents; Popup and ProcessKeyEvent both use it.
        /// </summary>
        ContextMenu mMenu;

        readonly IMergeViewMenuOperations mMergeViewMenuOperations;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
