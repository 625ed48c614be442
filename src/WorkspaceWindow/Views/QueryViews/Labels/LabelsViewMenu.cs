/*
 * Builds the label view's menu items, either as a standalone context menu or as the items of an
 * existing parent menu item, and keeps a field for each item it creates. Before a popup or
 * keyboard shortcut is handled, UpdateMenuItems enables or disables each item. It does this from
 * the operation flags LabelMenuUpdater computes from the number of selected labels and the
 * temporary-workspace flag. Click handlers only forward to the operations interfaces supplied at
 * construction, and every handler is registered through one EventExceptionsCatcher. BuildMenuItems
 * has to run before UpdateMenuItems or Dispose, because those dereference the item fields it
 * fills.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Labels;

using PlasticAvalonia.WorkspaceWindow.Views.ExternalTools;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels
{
    internal class LabelsViewMenu : IPlasticContextMenu
    {
        /// <summary>
        /// Only BuildForContextMenu assigns mMenu, so this is null for instances created by
        /// BuildForSubMenu.
        /// </summary>
        internal ContextMenu Menu { get { return mMenu; } }

        /// <summary>
        /// Produces an instance whose items are wrapped in a ContextMenu, which Popup and
        /// ProcessKeyEvent rely on.
        /// </summary>
        internal static LabelsViewMenu BuildForContextMenu(
            ILabelMenuOperations labelsViewMenuOperations,
            IShowInBranchExplorerMenuOperations showInBranchExplorerMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            bool isTemporaryWorkspace)
        {
            LabelsViewMenu result = new LabelsViewMenu(
                labelsViewMenuOperations,
                showInBranchExplorerMenuOperations,
                externalToolsMenuOperations,
                isTemporaryWorkspace);

            // BuildMenuItems has to run first, because it creates the MenuItem fields that later
            // updates and Dispose use.
            result.mMenu = MenuBuilder.BuildMenu(result.BuildMenuItems());
            return result;
        }

        /// <summary>
        /// Passes null for the branch-explorer operations, so the Show-in-Branch-Explorer item and
        /// its separator are left out. The items become the parent's ItemsSource and no ContextMenu
        /// is created, so mMenu stays null.
        /// </summary>
        internal static LabelsViewMenu BuildForSubMenu(
            ILabelMenuOperations labelsViewMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            bool isTemporaryWorkspace,
            MenuItem parentMenu)
        {
            LabelsViewMenu result = new LabelsViewMenu(
                labelsViewMenuOperations,
                null,
                externalToolsMenuOperations,
                isTemporaryWorkspace);

            parentMenu.ItemsSource = result.BuildMenuItems();
            return result;
        }

        /// <summary>
        /// Stores the dependencies only. The items are built later by whichever factory method is
        /// used.
        /// </summary>
        LabelsViewMenu(
            ILabelMenuOperations labelsViewMenuOperations,
            IShowInBranchExplorerMenuOperations showInBranchExplorerMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            bool isTemporaryWorkspace)
        {
            mLabelsViewMenuOperations = labelsViewMenuOperations;
            mShowInBranchExplorerMenuOperations = showInBranchExplorerMenuOperations;
            mExternalToolsMenu = new ExternalToolsMenu(
                GlobalConfig.Instance,
                externalToolsMenuOperations);
            mIsTemporaryWorkspace = isTemporaryWorkspace;
        }

        /// <summary>
        /// Refreshes enabled states before showing, so they reflect the current selection. A 1x1
        /// placement rectangle at the given position anchors the menu at that point relative to the
        /// control.
        /// </summary>
        void IPlasticContextMenu.Popup(Control control, Avalonia.Point position)
        {
            UpdateMenuItems();

            mMenu.PlacementRect = new Avalonia.Rect(
                position,
                new Avalonia.Size(1, 1));

            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false without touching the items when the key is not a shortcut of this menu, so
        /// the caller can keep handling it. Otherwise it refreshes enabled states, dispatches the
        /// shortcut and reports the key as handled.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Detaches every click handler that BuildMenuItems attached, using the same catcher
        /// instance that attached them. It also disposes the external tools menu. This method is
        /// not IDisposable, so the owner must call it explicitly.
        /// </summary>
        internal void Dispose()
        {
            mExternalToolsMenu.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(mCreateLabelMenuItem, CreateLabel_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mApplyLabelToWorkspaceMenuItem, ApplyLabelToWorkspace_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSwitchToLabelMenuItem, SwitchToLabel_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mBrowseRepositoryOnLabelMenuItem, BrowseRepositoryOnLabel_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffWithAnotherLabelMenuItem, DiffWithAnotherLabel_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffSelectedLabelsMenuItem, DiffSelectedLabels_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMergeLabelMenuItem, MergeLabel_Click);
            // This item exists only when server-side merge was enabled at build time.
            if (mMergeToLabelMenuItem != null)
                mEventExceptionsCatcher.UnsetClickEvent(mMergeToLabelMenuItem, MergeToLabel_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCreateBranchFromLabelMenuItem, CreateBranchFromLabel_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRenameLabelMenuItem, RenameLabel_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteLabelMenuItem, DeleteLabel_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mPermissionsMenuItem, Permissions_Click);
            // This item exists only when branch-explorer operations were supplied, that is, when
            // built by BuildForContextMenu.
            if (mShowInBranchExplorerMenuItem != null)
                mEventExceptionsCatcher.UnsetClickEvent(mShowInBranchExplorerMenuItem, ShowInBranchExplorer_Click);
        }

        /// <summary>
        /// Asks LabelMenuUpdater for the set of allowed operations, given the current selection
        /// count and whether the workspace is temporary. Each item is then enabled exactly when its
        /// matching flag is present, so an item whose flag is missing is disabled.
        /// </summary>
        void UpdateMenuItems()
        {
            LabelMenuOperations labelMenuAvailableOperations =
                LabelMenuUpdater.GetAvailableMenuOperations(
                    mLabelsViewMenuOperations.GetSelectedLabelsCount(),
                    mIsTemporaryWorkspace);

            mCreateLabelMenuItem.IsEnabled =
                labelMenuAvailableOperations.HasFlag(LabelMenuOperations.Create);
            mApplyLabelToWorkspaceMenuItem.IsEnabled =
                labelMenuAvailableOperations.HasFlag(LabelMenuOperations.Apply);
            mSwitchToLabelMenuItem.IsEnabled =
                labelMenuAvailableOperations.HasFlag(LabelMenuOperations.SwitchToLabel);
            mBrowseRepositoryOnLabelMenuItem.IsEnabled =
                labelMenuAvailableOperations.HasFlag(LabelMenuOperations.BrowseRepositoryOnLabel);
            mDiffWithAnotherLabelMenuItem.IsEnabled =
                labelMenuAvailableOperations.HasFlag(LabelMenuOperations.DiffWithAnotherLabel);
            mDiffSelectedLabelsMenuItem.IsEnabled =
                labelMenuAvailableOperations.HasFlag(LabelMenuOperations.DiffSelectedLabels);
            mMergeLabelMenuItem.IsEnabled =
                labelMenuAvailableOperations.HasFlag(LabelMenuOperations.Merge);
            // Guarded because the Merge-to item is built only under server-side merge
            // configuration.
            if(mMergeToLabelMenuItem != null)
            {
                mMergeToLabelMenuItem.IsEnabled =
                    labelMenuAvailableOperations.HasFlag(LabelMenuOperations.MergeTo);
            }
            mCreateBranchFromLabelMenuItem.IsEnabled =
                labelMenuAvailableOperations.HasFlag(LabelMenuOperations.CreateBranch);
            mRenameLabelMenuItem.IsEnabled =
                labelMenuAvailableOperations.HasFlag(LabelMenuOperations.Rename);
            mDeleteLabelMenuItem.IsEnabled =
                labelMenuAvailableOperations.HasFlag(LabelMenuOperations.Delete);

            // The external tools submenu decides its own state instead of using the label flags.
            mExternalToolsMenu.UpdateMenuItems();

            mPermissionsMenuItem.IsEnabled =
                labelMenuAvailableOperations.HasFlag(LabelMenuOperations.Permissions);

            // Show in Branch Explorer is gated by its own interface, not by the label operation
            // flags.
            if (mShowInBranchExplorerMenuItem != null)
            {
                mShowInBranchExplorerMenuItem.IsEnabled =
                    mShowInBranchExplorerMenuOperations.CanShowInBranchExplorer();
            }
        }

        /// <summary>
        /// Each click handler only forwards to the matching operation on the interface passed in,
        /// so the operation itself decides what acts on the selection.
        /// </summary>
        void CreateLabel_Click(object sender, EventArgs e)
        {
            mLabelsViewMenuOperations.CreateLabel();
        }

        void ApplyLabelToWorkspace_Click(object sender, EventArgs e)
        {
            mLabelsViewMenuOperations.ApplyLabelToWorkspace();
        }

        void SwitchToLabel_Click(object sender, EventArgs e)
        {
            mLabelsViewMenuOperations.SwitchToLabel();
        }

        void BrowseRepositoryOnLabel_Click(object sender, EventArgs e)
        {
            mLabelsViewMenuOperations.BrowseRepositoryOnLabel();
        }

        void DiffWithAnotherLabel_Click(object sender, EventArgs e)
        {
            mLabelsViewMenuOperations.DiffWithAnotherLabel();
        }

        void DiffSelectedLabels_Click(object sender, EventArgs e)
        {
            mLabelsViewMenuOperations.DiffSelectedLabels();
        }

        void MergeLabel_Click(object sender, EventArgs e)
        {
            mLabelsViewMenuOperations.MergeLabel();
        }

        void MergeToLabel_Click(object sender, EventArgs e)
        {
            mLabelsViewMenuOperations.MergeToLabel();
        }

        void CreateBranchFromLabel_Click(object sender, EventArgs e)
        {
            mLabelsViewMenuOperations.CreateBranchFromLabel();
        }

        void RenameLabel_Click(object sender, EventArgs e)
        {
            mLabelsViewMenuOperations.RenameLabel();
        }

        void DeleteLabel_Click(object sender, EventArgs e)
        {
            mLabelsViewMenuOperations.DeleteLabel();
        }

        /// <summary>
        /// The Permissions item maps to ViewPermissions on the label operations.
        /// </summary>
        void Permissions_Click(object sender, EventArgs e)
        {
            mLabelsViewMenuOperations.ViewPermissions();
        }

        /// <summary>
        /// This is hooked up only when branch-explorer operations were supplied, so the field it
        /// uses is non-null whenever this can fire.
        /// </summary>
        void ShowInBranchExplorer_Click(object sender, EventArgs e)
        {
            mShowInBranchExplorerMenuOperations.ShowInBranchExplorer();
        }

        /// <summary>
        /// Creates every item, registers its click handler through the catcher and assigns
        /// shortcuts to most items. It returns the controls in display order, with separators
        /// between groups. Each call overwrites the item fields and registers new handlers, and
        /// Dispose only detaches the handlers of the items currently stored in those fields.
        /// </summary>
        List<Control> BuildMenuItems()
        {
            mCreateLabelMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateLabel));

            mEventExceptionsCatcher.SetClickEvent(mCreateLabelMenuItem, CreateLabel_Click);
            mCreateLabelMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForNew();

            mApplyLabelToWorkspaceMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyLabelToWorkspace));

            mEventExceptionsCatcher.SetClickEvent(mApplyLabelToWorkspaceMenuItem, ApplyLabelToWorkspace_Click);
            mApplyLabelToWorkspaceMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForApplyLabel();

            mSwitchToLabelMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.SwitchToThisLabel));

            mEventExceptionsCatcher.SetClickEvent(mSwitchToLabelMenuItem, SwitchToLabel_Click);
            mSwitchToLabelMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForSwitch();

            mBrowseRepositoryOnLabelMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.BrowseRepositoryOnLabel));

            mEventExceptionsCatcher.SetClickEvent(mBrowseRepositoryOnLabelMenuItem, BrowseRepositoryOnLabel_Click);

            mDiffWithAnotherLabelMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffWithAnotherLabel));

            mEventExceptionsCatcher.SetClickEvent(mDiffWithAnotherLabelMenuItem, DiffWithAnotherLabel_Click);

            mDiffSelectedLabelsMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffSelectedChangesetContextMenuItem));

            mEventExceptionsCatcher.SetClickEvent(mDiffSelectedLabelsMenuItem, DiffSelectedLabels_Click);
            mDiffSelectedLabelsMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForDiff();

            mMergeLabelMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeContextMenuItem));

            mEventExceptionsCatcher.SetClickEvent(mMergeLabelMenuItem, MergeLabel_Click);
            mMergeLabelMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForMerge();

            // Client config is read once, here. When server-side merge is disabled, the item is
            // neither created nor added, and its field stays null.
            if (ClientConfig.Get().GetClientConfigData().IsServerSideMergeEnabled())
            {
                mMergeToLabelMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeToMenuItem));

                mEventExceptionsCatcher.SetClickEvent(mMergeToLabelMenuItem, MergeToLabel_Click);
            }

            mCreateBranchFromLabelMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MakeBranchFromLabel));

            mEventExceptionsCatcher.SetClickEvent(mCreateBranchFromLabelMenuItem, CreateBranchFromLabel_Click);
            mCreateBranchFromLabelMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForBranch();

            mRenameLabelMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.RenameMenuOption));

            mEventExceptionsCatcher.SetClickEvent(mRenameLabelMenuItem, RenameLabel_Click);
            mRenameLabelMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForRename();

            mDeleteLabelMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteMenuOption));

            mEventExceptionsCatcher.SetClickEvent(mDeleteLabelMenuItem, DeleteLabel_Click);
            mDeleteLabelMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForDelete();

            mPermissionsMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsMenuItem));

            mEventExceptionsCatcher.SetClickEvent(mPermissionsMenuItem, Permissions_Click);
            mPermissionsMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForPermissions();

            // The order of additions is the order shown in the menu. Separators split the items
            // into create, apply/switch, browse/diff, merge/branch and rename/delete groups.
            List<Control> items = new List<Control>();
            items.Add(mCreateLabelMenuItem);
            items.Add(new Separator());
            items.Add(mApplyLabelToWorkspaceMenuItem);
            items.Add(mSwitchToLabelMenuItem);
            items.Add(new Separator());
            items.Add(mBrowseRepositoryOnLabelMenuItem);
            items.Add(mDiffWithAnotherLabelMenuItem);
            items.Add(mDiffSelectedLabelsMenuItem);
            items.Add(new Separator());
            items.Add(mMergeLabelMenuItem);
            if (mMergeToLabelMenuItem != null)
                items.Add(mMergeToLabelMenuItem);
            items.Add(mCreateBranchFromLabelMenuItem);
            items.Add(new Separator());
            items.Add(mRenameLabelMenuItem);
            items.Add(mDeleteLabelMenuItem);

            // The extra group is appended only for context-menu instances, after Rename and Delete
            // and before the external tools section.
            if (mShowInBranchExplorerMenuOperations != null)
            {
                mShowInBranchExplorerMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ShowInBranchExplorer));

                mEventExceptionsCatcher.SetClickEvent(mShowInBranchExplorerMenuItem, ShowInBranchExplorer_Click);

                items.Add(new Separator());
                items.Add(mShowInBranchExplorerMenuItem);
            }

            // The external tools section comes from ExternalToolsMenu, which supplies its own
            // separator and submenu item.
            items.Add(mExternalToolsMenu.GetSeparator());
            items.Add(mExternalToolsMenu.GetExternalToolsSubmenuItem());

            // Permissions always comes last, after its own separator.
            items.Add(new Separator());
            items.Add(mPermissionsMenuItem);

            return items;
        }

        /// <summary>
        /// Null unless the instance was created by BuildForContextMenu.
        /// </summary>
        ContextMenu mMenu;
        MenuItem mCreateLabelMenuItem;
        MenuItem mApplyLabelToWorkspaceMenuItem;
        MenuItem mSwitchToLabelMenuItem;
        MenuItem mBrowseRepositoryOnLabelMenuItem;
        MenuItem mDiffWithAnotherLabelMenuItem;
        MenuItem mDiffSelectedLabelsMenuItem;
        MenuItem mMergeLabelMenuItem;
        /// <summary>
        /// Null when server-side merge is disabled at build time. Every use checks for null first.
        /// </summary>
        MenuItem mMergeToLabelMenuItem;
        MenuItem mCreateBranchFromLabelMenuItem;
        MenuItem mRenameLabelMenuItem;
        MenuItem mDeleteLabelMenuItem;
        MenuItem mPermissionsMenuItem;
        /// <summary>
        /// Null when no branch-explorer operations were supplied. Every use checks for null first.
        /// </summary>
        MenuItem mShowInBranchExplorerMenuItem;

        readonly ILabelMenuOperations mLabelsViewMenuOperations;
        readonly IShowInBranchExplorerMenuOperations mShowInBranchExplorerMenuOperations;
        readonly ExternalToolsMenu mExternalToolsMenu;
        readonly bool mIsTemporaryWorkspace;
        /// <summary>
        /// The same instance both sets and unsets every click handler of this menu.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
