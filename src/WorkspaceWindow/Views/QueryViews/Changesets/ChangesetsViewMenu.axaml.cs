/*
 * Builds and drives the right-click menu for changesets, shared by a changesets list and a branch
 * explorer. A factory picks which optional operations object is supplied, and the constructor
 * stores the operations and builds the items once. Each click handler forwards to the matching
 * operations object through an exception-catching wrapper. Before the menu opens or a keyboard
 * shortcut is dispatched, UpdateMenuItems recomputes which items are enabled from the current
 * selection count, so enablement follows the selection at that moment. Dispose detaches the click
 * handlers and disposes the external tools submenu.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;

using AppUiFramework.Exceptions;
using static AppUiFramework.DataGrid.ProcessDataGridEvent;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.ExternalTools;
using AppUiFramework.Menu;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets
{
    /// <summary>
    /// Items that belong to only one host (go to parent, show in branch explorer), or that need
    /// server-side merge enabled when the menu is built (merge to), stay null otherwise, and the
    /// code that updates them guards against that first.
    /// </summary>
    internal class ChangesetsViewMenu : IPlasticContextMenu
    {
        /// <summary>
        /// Built by the constructor through BuildComponents, so it is set once construction
        /// finishes.
        /// </summary>
        internal ContextMenu Menu { get { return mMenu; } }
        /// <summary>
        /// Returns the same object typed as the interface, because Popup is implemented explicitly
        /// and cannot be called through a ChangesetsViewMenu reference.
        /// </summary>
        internal IPlasticContextMenu PlasticMenu { get { return this; } }

        /// <summary>
        /// Passes null branch explorer operations, so no go-to-parent item is built, and passes
        /// show-in-branch-explorer operations, so that item is added.
        /// </summary>
        internal static ChangesetsViewMenu BuildForChangesetsView(
            IChangesetMenuOperations changesetsViewMenuOperations,
            IShowInBranchExplorerMenuOperations showInBranchExplorerMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            bool isTemporaryWorkspace)
        {
            return new ChangesetsViewMenu(
                changesetsViewMenuOperations,
                null,
                showInBranchExplorerMenuOperations,
                externalToolsMenuOperations,
                isTemporaryWorkspace);
        }

        /// <summary>
        /// The mirror of BuildForChangesetsView: branch explorer operations are set, which adds the
        /// go-to-parent item, while show-in-branch-explorer operations are null, so that item is
        /// never built.
        /// </summary>
        internal static ChangesetsViewMenu BuildForBranchExplorer(
            IChangesetMenuOperations changesetsViewMenuOperations,
            IBranchExplorerChangesetMenuOperations branchExplorerChangesetMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            bool isTemporaryWorkspace)
        {
            return new ChangesetsViewMenu(
                changesetsViewMenuOperations,
                branchExplorerChangesetMenuOperations,
                null,
                externalToolsMenuOperations,
                isTemporaryWorkspace);
        }

        /// <summary>
        /// Private, so instances come only from the two factories, which fix which of the two
        /// optional operations objects is null.
        /// </summary>
        ChangesetsViewMenu(
            IChangesetMenuOperations changesetsViewMenuOperations,
            IBranchExplorerChangesetMenuOperations branchExplorerChangesetMenuOperations,
            IShowInBranchExplorerMenuOperations showInBranchExplorerMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            bool isTemporaryWorkspace)
        {
            // All fields must be assigned before BuildComponents runs, since it reads both
            // optional operations objects and mExternalToolsMenu to decide and add items.
            mChangesetsViewMenuOperations = changesetsViewMenuOperations;
            mBranchExplorerChangesetMenuOperations = branchExplorerChangesetMenuOperations;
            mShowInBranchExplorerMenuOperations = showInBranchExplorerMenuOperations;

            // The external tools submenu is owned by this menu; its separator and submenu item are
            // placed last in the list, and it is disposed in Dispose.
            mExternalToolsMenu = new ExternalToolsMenu(
                GlobalConfig.Instance,
                externalToolsMenuOperations);

            mIsTemporaryWorkspace = isTemporaryWorkspace;

            // Runs last so every dependency it reads is already stored.
            BuildComponents();
        }

        //IPlasticContextMenu
        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            // Refreshes enabled states just before showing, so they match the selection at click
            // time rather than at construction.
            UpdateMenuItems();

            // A 1x1 rectangle at the requested point anchors the popup at that spot relative to
            // the control instead of at the control's bounds.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // Returns false when no item in this menu has a shortcut for the key, leaving the
            // event for the caller to handle elsewhere.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // Enabled states are refreshed before dispatching so the shortcut acts on the current
            // selection, the same as when the menu is opened.
            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Call once when the host view goes away; it releases the external tools submenu and
        /// removes the click handlers attached in BuildComponents and its submenu builders.
        /// </summary>
        internal void Dispose()
        {
            mExternalToolsMenu.Dispose();

            // Handlers are removed through the same catcher that attached them; the two submenu
            // parents never had a click handler, so they are not listed.
            mEventExceptionsCatcher.UnsetClickEvent(mDiffChangesetMenuItem, DiffChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffWithAnotherChangesetMenuItem, DiffWithAnotherChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffSelectedChangesetsMenuItem, DiffSelectedChangesets_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mBrowseRepositoryOnChangesetMenuItem, BrowseRepositoryOnChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCreateBranchMenuItem, CreateBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mLabelChangesetMenuItem, LabelChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSwitchToChangesetMenuItem, SwitchToChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMergeChangesetMenuItem, MergeChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCherrypickChangesetMenuItem, CherrypickChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSubtractiveChangesetMenuItem, SubtractiveChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSubtractiveChangesetIntervalMenuItem, SubtractiveChangesetInterval_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCherrypickChangesetIntervalMenuItem, CherrypickChangesetInterval_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMergeToChangesetMenuItem, MergeToChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mGoToParentChangesetMenuItem, GoToParentChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mShowInBranchExplorerMenuItem, ShowInBranchExplorer_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMoveChangesetMenuItem, MoveChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteChangesetMenuItem, DeleteChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCreateCodeReviewMenuItem, CreateCodeReview_Click);
        }

        void UpdateMenuItems()
        {
            // The only live input is the selected changeset count plus the temporary workspace
            // flag; the other three arguments are fixed here. The result is a flags value, one bit
            // per allowed operation.
            ChangesetMenuOperations menuOps = ChangesetMenuUpdater.GetAvailableMenuOperations(
                mChangesetsViewMenuOperations.GetSelectedChangesetsCount(),
                false, 0, 0, mIsTemporaryWorkspace);

            mDiffChangesetMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.Diff);
            mDiffWithAnotherChangesetMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.DiffWithAnotherChangeset);
            mDiffSelectedChangesetsMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.MultipleDiff);
            mBrowseRepositoryOnChangesetMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.BrowseRepository);
            mCreateBranchMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.CreateBranch);
            mLabelChangesetMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.Label);
            mSwitchToChangesetMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.Switch);
            mMergeChangesetMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.Merge);
            mCherrypickChangesetMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.Cherrypick);

            // Merge to exists only if server-side merge was enabled at build time, hence the null
            // check; the setting is read again here, and the item is enabled only if the operation
            // flag is set and the setting is still on.
            if (mMergeToChangesetMenuItem != null)
                mMergeToChangesetMenuItem.IsEnabled =
                    menuOps.HasFlag(ChangesetMenuOperations.MergeTo) &&
                    ClientConfig.Get().GetClientConfigData().IsServerSideMergeEnabled();

            // The submenu parent is enabled when at least one of its children is allowed; for
            // example, if only SubtractiveInterval is set, HasAny finds a shared bit with
            // ADVANCED_MERGE_OPTS and enables the parent.
            mAdvancedMergeMenuItem.IsEnabled = HasAny(menuOps, ADVANCED_MERGE_OPTS);

            mSubtractiveChangesetMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.Subtractive);
            mSubtractiveChangesetIntervalMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.SubtractiveInterval);
            mCherrypickChangesetIntervalMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.CherrypickInterval);

            mCreateCodeReviewMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.CreateCodeReview);

            // Same rule for the Move/Delete submenu: the parent is enabled if either child
            // operation is allowed.
            mAdvancedOptionsMenuItem.IsEnabled = HasAny(menuOps, ADVANCED_BREX_OPTS);
            mMoveChangesetMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.MoveChangeset);
            mDeleteChangesetMenuItem.IsEnabled = menuOps.HasFlag(ChangesetMenuOperations.DeleteChangeset);

            // The external tools submenu refreshes its own items.
            mExternalToolsMenu.UpdateMenuItems();

            // Only present in the changesets view; enablement comes from its own operations
            // object, not from the selection flags.
            if (mShowInBranchExplorerMenuItem != null)
                mShowInBranchExplorerMenuItem.IsEnabled = mShowInBranchExplorerMenuOperations.CanShowInBranchExplorer();

            // The go-to-parent item is built only for branch explorer menus, so this return keeps
            // the changesets view from touching a null field.
            if (!IsBranchExplorerChangesetMenu())
                return;

            // Reached only in branch explorer menus, where this evaluates to true, so the item is
            // enabled whenever the menu is refreshed.
            mGoToParentChangesetMenuItem.IsEnabled = IsBranchExplorerChangesetMenu();
        }

        /// <summary>
        /// True only for menus made by BuildForBranchExplorer, the one factory that passes non-null
        /// branch explorer operations.
        /// </summary>
        bool IsBranchExplorerChangesetMenu()
        {
            return mBranchExplorerChangesetMenuOperations != null;
        }

        /// <summary>
        /// Each handler forwards straight to its operations object; any exception it throws goes
        /// through mEventExceptionsCatcher, which attached the handler.
        /// </summary>
        void DiffChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.DiffChangeset();
        }

        void DiffWithAnotherChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.DiffWithAnotherChangeset();
        }

        void DiffSelectedChangesets_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.DiffSelectedChangesets();
        }

        void BrowseRepositoryOnChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.BrowseRepositoryOnChangeset();
        }

        void CreateBranch_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.CreateBranch();
        }

        void LabelChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.LabelChangeset();
        }

        void SwitchToChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.SwitchToChangeset();
        }

        void MergeChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.MergeChangeset();
        }

        void CherrypickChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.CherryPickChangeset();
        }

        void SubtractiveChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.SubtractiveChangeset();
        }

        void SubtractiveChangesetInterval_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.SubtractiveChangesetInterval();
        }

        void CherrypickChangesetInterval_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.CherryPickChangesetInterval();
        }

        void MergeToChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.MergeToChangeset();
        }

        /// <summary>
        /// Attached only when branch explorer operations are non-null, so this field is set
        /// whenever the handler can run.
        /// </summary>
        void GoToParentChangeset_Click(object sender, System.EventArgs args)
        {
            mBranchExplorerChangesetMenuOperations.NavigateToParent();
        }

        /// <summary>
        /// Likewise attached only when show-in-branch-explorer operations were supplied.
        /// </summary>
        void ShowInBranchExplorer_Click(object sender, System.EventArgs args)
        {
            mShowInBranchExplorerMenuOperations.ShowInBranchExplorer();
        }

        void CreateCodeReview_Click(object sender, System.EventArgs args)
        {
            mChangesetsViewMenuOperations.CreateCodeReview();
        }

        void MoveChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.MoveChangeset();
        }

        void DeleteChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.DeleteChangeset();
        }

        /// <summary>
        /// Unlike HasFlag, which needs every bit of the target, this is true when any one bit is
        /// shared: Subtractive|Diff against ADVANCED_MERGE_OPTS shares Subtractive, giving true;
        /// Diff alone shares none, giving false.
        /// </summary>
        static bool HasAny(
            ChangesetMenuOperations current, ChangesetMenuOperations target)
        {
            return (current & target) != 0;
        }

        void BuildComponents()
        {
            // Each item follows the same pattern: localized text, a click handler wired through
            // the exception catcher, and for some items a keyboard shortcut that ProcessKeyEvent
            // can match.
            mDiffChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffChangesetMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mDiffChangesetMenuItem, DiffChangeset_Click);
            mDiffChangesetMenuItem.InputGesture = GetPlasticShortcut.ForDiff();

            mDiffWithAnotherChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffWithAnotherChangeset));
            mEventExceptionsCatcher.SetClickEvent(mDiffWithAnotherChangesetMenuItem, DiffWithAnotherChangeset_Click);

            mDiffSelectedChangesetsMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffSelectedChangesetsMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mDiffSelectedChangesetsMenuItem, DiffSelectedChangesets_Click);
            // Uses the same Diff shortcut as the single-changeset diff item, so one key
            // combination is bound to both items.
            mDiffSelectedChangesetsMenuItem.InputGesture = GetPlasticShortcut.ForDiff();

            mBrowseRepositoryOnChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.BrowseRepositoryOnChangeset));
            mEventExceptionsCatcher.SetClickEvent(mBrowseRepositoryOnChangesetMenuItem, BrowseRepositoryOnChangeset_Click);

            mCreateBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreateBranchMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mCreateBranchMenuItem, CreateBranch_Click);
            mCreateBranchMenuItem.InputGesture = GetPlasticShortcut.ForNew();

            mLabelChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetLabelMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mLabelChangesetMenuItem, LabelChangeset_Click);
            mLabelChangesetMenuItem.InputGesture = GetPlasticShortcut.ForLabel();

            mSwitchToChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.SwitchToChangesetMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mSwitchToChangesetMenuItem, SwitchToChangeset_Click);
            mSwitchToChangesetMenuItem.InputGesture = GetPlasticShortcut.ForSwitch();

            mMergeChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeChangesetMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mMergeChangesetMenuItem, MergeChangeset_Click);
            mMergeChangesetMenuItem.InputGesture = GetPlasticShortcut.ForMerge();

            mCherrypickChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CherrypickChangesetMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mCherrypickChangesetMenuItem, CherrypickChangeset_Click);

            mCreateCodeReviewMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreateCodeReviewMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mCreateCodeReviewMenuItem, CreateCodeReview_Click);

            // These must run before the list is assembled, because they set mAdvancedMergeMenuItem
            // and mAdvancedOptionsMenuItem, which are added below; their return values are not
            // used.
            BuildAdvancedMergeSubMenuItem();
            BuildAdvancedOptionsSubMenuItem();

            // The order of additions is the order shown in the menu, with separators splitting
            // diff, branch/label/switch, merge, code review, the optional host items, and advanced
            // options.
            List<Control> menuItems = new List<Control>();
            menuItems.Add(mDiffChangesetMenuItem);
            menuItems.Add(mDiffWithAnotherChangesetMenuItem);
            menuItems.Add(mDiffSelectedChangesetsMenuItem);
            menuItems.Add(mBrowseRepositoryOnChangesetMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mCreateBranchMenuItem);
            menuItems.Add(mLabelChangesetMenuItem);
            menuItems.Add(mSwitchToChangesetMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mMergeChangesetMenuItem);
            menuItems.Add(mCherrypickChangesetMenuItem);

            // The setting is read once here: if it is off, the merge-to item is never created and
            // stays null for this menu's lifetime, even if the setting later turns on.
            if (ClientConfig.Get().GetClientConfigData().IsServerSideMergeEnabled())
            {
                mMergeToChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeToChangesetMenuOption));
                mEventExceptionsCatcher.SetClickEvent(mMergeToChangesetMenuItem, MergeToChangeset_Click);
                menuItems.Add(mMergeToChangesetMenuItem);
            }

            menuItems.Add(mAdvancedMergeMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mCreateCodeReviewMenuItem);

            // Only branch explorer menus get the go-to-parent item, preceded by its own separator.
            if (IsBranchExplorerChangesetMenu())
            {
                mGoToParentChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.GoToParentMenuOption));
                mEventExceptionsCatcher.SetClickEvent(mGoToParentChangesetMenuItem, GoToParentChangeset_Click);
                menuItems.Add(new Separator());
                menuItems.Add(mGoToParentChangesetMenuItem);
            }

            // Only the changesets view supplies these operations, so only it gets the
            // show-in-branch-explorer item.
            if (mShowInBranchExplorerMenuOperations != null)
            {
                mShowInBranchExplorerMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ShowInBranchExplorerMenuOption));
                mEventExceptionsCatcher.SetClickEvent(mShowInBranchExplorerMenuItem, ShowInBranchExplorer_Click);
                menuItems.Add(new Separator());
                menuItems.Add(mShowInBranchExplorerMenuItem);
            }

            menuItems.Add(new Separator());
            menuItems.Add(mAdvancedOptionsMenuItem);
            // The separator and submenu come from the external tools menu itself and are placed at
            // the end.
            menuItems.Add(mExternalToolsMenu.GetSeparator());
            menuItems.Add(mExternalToolsMenu.GetExternalToolsSubmenuItem());

            // The finished list becomes the context menu exposed through Menu.
            mMenu = MenuBuilder.BuildMenu(menuItems);
        }

        /// <summary>
        /// Creates the three advanced merge children, wires their handlers, and nests them under
        /// one parent item that has no click handler of its own.
        /// </summary>
        MenuItem BuildAdvancedMergeSubMenuItem()
        {
            mSubtractiveChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.SubtractiveChangesetMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mSubtractiveChangesetMenuItem, SubtractiveChangeset_Click);

            mSubtractiveChangesetIntervalMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.SubtractiveChangesetIntervalMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mSubtractiveChangesetIntervalMenuItem, SubtractiveChangesetInterval_Click);

            mCherrypickChangesetIntervalMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CherrypickChangesetIntervalMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mCherrypickChangesetIntervalMenuItem, CherrypickChangesetInterval_Click);

            mAdvancedMergeMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
               PlasticLocalization.Name.AdvancedMergeUI));

            // Setting ItemsSource makes these items children of the parent, so they appear as a
            // submenu.
            mAdvancedMergeMenuItem.ItemsSource = new List<Control>
            {
                mSubtractiveChangesetMenuItem,
                mSubtractiveChangesetIntervalMenuItem,
                mCherrypickChangesetIntervalMenuItem
            };
            return mAdvancedMergeMenuItem;
        }

        /// <summary>
        /// Builds the Move/Delete submenu in the same way; UpdateMenuItems enables its parent
        /// through ADVANCED_BREX_OPTS.
        /// </summary>
        MenuItem BuildAdvancedOptionsSubMenuItem()
        {
            mMoveChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MoveChangesetMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mMoveChangesetMenuItem, MoveChangeset_Click);

            mDeleteChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.DeleteChangesetMenuOption));
            mEventExceptionsCatcher.SetClickEvent(mDeleteChangesetMenuItem, DeleteChangeset_Click);

            mAdvancedOptionsMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AdvancedOptionsMenuOption));
            mAdvancedOptionsMenuItem.ItemsSource = new List<Control>
            {
                mMoveChangesetMenuItem,
                mDeleteChangesetMenuItem
            };

            return mAdvancedOptionsMenuItem;
        }

        /// <summary>
        /// Built once in BuildComponents and opened either by Popup or used for shortcut lookup.
        /// </summary>
        ContextMenu mMenu;
        MenuItem mDiffChangesetMenuItem;
        MenuItem mDiffWithAnotherChangesetMenuItem;
        MenuItem mDiffSelectedChangesetsMenuItem;
        MenuItem mBrowseRepositoryOnChangesetMenuItem;
        MenuItem mCreateBranchMenuItem;
        MenuItem mLabelChangesetMenuItem;
        MenuItem mSwitchToChangesetMenuItem;
        MenuItem mMergeChangesetMenuItem;
        MenuItem mCherrypickChangesetMenuItem;
        MenuItem mAdvancedMergeMenuItem;
        MenuItem mSubtractiveChangesetMenuItem;
        MenuItem mSubtractiveChangesetIntervalMenuItem;
        MenuItem mCherrypickChangesetIntervalMenuItem;

        /// <summary>
        /// These three may stay null: merge-to depends on the server-side merge setting at build
        /// time, go-to-parent on branch explorer operations, and show-in-branch-explorer on its own
        /// operations.
        /// </summary>
        MenuItem mMergeToChangesetMenuItem;
        MenuItem mGoToParentChangesetMenuItem;
        MenuItem mShowInBranchExplorerMenuItem;

        MenuItem mAdvancedOptionsMenuItem;
        MenuItem mCreateCodeReviewMenuItem;
        MenuItem mMoveChangesetMenuItem;
        MenuItem mDeleteChangesetMenuItem;

        /// <summary>
        /// Required for every menu; the two fields below it are mutually exclusive, with exactly
        /// one non-null depending on which factory built the menu.
        /// </summary>
        readonly IChangesetMenuOperations mChangesetsViewMenuOperations;
        readonly IBranchExplorerChangesetMenuOperations mBranchExplorerChangesetMenuOperations;
        readonly IShowInBranchExplorerMenuOperations mShowInBranchExplorerMenuOperations;
        readonly ExternalToolsMenu mExternalToolsMenu;

        /// <summary>
        /// Attaches and detaches every click handler, so exceptions from operations are handled by
        /// it rather than escaping the event.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Forwarded to ChangesetMenuUpdater on every refresh, where it can change which operations
        /// are allowed.
        /// </summary>
        readonly bool mIsTemporaryWorkspace;

        /// <summary>
        /// The operations under the advanced merge submenu; any one of them being allowed enables
        /// the parent.
        /// </summary>
        const ChangesetMenuOperations ADVANCED_MERGE_OPTS = ChangesetMenuOperations.Subtractive
            | ChangesetMenuOperations.SubtractiveInterval
            | ChangesetMenuOperations.CherrypickInterval;

        /// <summary>
        /// The operations under the advanced options submenu, used the same way for its parent
        /// item.
        /// </summary>
        const ChangesetMenuOperations ADVANCED_BREX_OPTS = ChangesetMenuOperations.DeleteChangeset
            | ChangesetMenuOperations.MoveChangeset;
    }
}
