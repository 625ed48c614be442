/*
 * Builds and drives the right-click menu for the workspace items view: it creates every menu item
 * once, wires clicks through a shared exception catcher, and forwards each click to the matching
 * operation on the injected IItemsViewMenuOperations. Before the menu opens or a keyboard shortcut
 * is dispatched, UpdateMenuItems asks for the current selection and enables or disables each item
 * from the resulting ItemMenuOperations flags. The Open submenu, the external tools menu and the
 * ignored/cloaked/hidden-changes filter submenus are built by helper objects that this class
 * creates, refreshes and disposes. Dispose must run when the view goes away so the click handlers
 * and helper menus are released.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia;

using Codice.Client.BaseCommands.Config;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using PlasticGui;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.Open;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.ExternalTools;

using Separator = Avalonia.Controls.Separator;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items
{
    /// <summary>
    /// Context menu for the items view, shown by mouse through IPlasticContextMenu.Popup and
    /// triggered from the keyboard through ProcessKeyEvent.
    /// </summary>
    internal class ItemsViewMenu : IPlasticContextMenu
    {
        /// <summary>
        /// The built ContextMenu, assigned at the end of BuildComponents, so it is already set once
        /// the constructor returns.
        /// </summary>
        internal ContextMenu Menu { get { return mMenu; } }
        /// <summary>
        /// The four operation interfaces are the only outside dependencies; item clicks, filter
        /// actions, external tools and the Open submenu each report to their own interface.
        /// </summary>
        internal ItemsViewMenu(
            IItemsViewMenuOperations itemsViewMenuOperations,
            IFilesFilterPatternsMenuOperations filterMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            IOpenMenuOperations openMenuOperations)
        {
            // mEventExceptionsCatcher is a field initializer, so it already exists here and can be
            // handed to OpenMenu; both menus therefore route clicks through the same catcher.
            mItemsViewMenuOperations = itemsViewMenuOperations;
            mFilterMenuBuilder = new FilesFilterPatternsMenuBuilder(filterMenuOperations);
            // External tools are read from the global client configuration; the same menu object
            // is later passed to mOpenMenu on each refresh.
            mExternalToolsMenu = new ExternalToolsMenu(GlobalConfig.Instance, externalToolsMenuOperations);
            mOpenMenu = new OpenMenu(openMenuOperations, mEventExceptionsCatcher);

            // Must come after the helpers are created, because BuildComponents asks mOpenMenu and
            // mFilterMenuBuilder for their submenu controls.
            BuildComponents();
        }

        /// <summary>
        /// Opens the menu at a pointer position after refreshing the enabled state from the current
        /// selection.
        /// </summary>
        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            // Refresh first, so the items shown match the selection at the moment the menu appears
            // and not the one from the previous popup.
            UpdateMenuItems();

            // A 1x1 placement rectangle anchors the popup at exactly the given point relative to
            // the control.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns true when the key matches a shortcut of this menu and it was dispatched, false
        /// when the key is not a menu shortcut so the caller can let other handlers process it.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // Checking availability first avoids querying the selection for every key press that
            // has nothing to do with this menu.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // The menu may never have been opened, so the enabled state is recomputed before the
            // shortcut is dispatched against mMenu.
            UpdateMenuItems();
            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Releases the helper menus and removes the click handlers that were attached through
        /// mEventExceptionsCatcher in BuildComponents and its submenu builders.
        /// </summary>
        internal void Dispose()
        {
            // The external tools and Open menus are disposed before the handlers of this class are
            // removed; mFilterMenuBuilder is disposed last.
            mExternalToolsMenu.Dispose();
            mOpenMenu.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffWithPreviousMenuItem, DiffWithPrevious_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mAddMenuItem, Add_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mAddRecursiveMenuItem, AddRecursive_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCheckinMenuItem, Checkin_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCheckoutMenuItem, Checkout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mLockAndCheckoutMenuItem, LockAndCheckout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mUndoCheckoutMenuItem, UndoCheckout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mChangeRevTypeSubmenuItem, UndoCheckout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mTxtTypeMenuItem, ChangeRevisionTypeToText_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mBinTypeMenuItem, ChangeRevisionTypeToBin_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyFilePathMenuItem, CopyFilePath_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyLinkMenuItem, CopyLink_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyLinkOnCurrentBranchMenuItem, CopyLinkOnCurrentBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyLinkOnCurrentChangesetMenuItem, CopyLinkOnCurrentChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyRelativeFilePathMenuItem, CopyRelativeFilePath_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCutMenuItem, Cut_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mPasteMenuItem, Paste_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRenameMenuItem, Rename_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDeleteMenuItem, Delete_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mNewFileMenuItem, NewFile_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mNewDirectoryMenuItem, NewDirectory_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateXlinkMenuItem, CreateXlink_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mEditXlinkMenuItem, EditXlink_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mHistoryMenuItem, History_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mAnnotateMenuItem, Annotate_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mPathPermissionsMenuItem, PathPermissions_Click);

            mFilterMenuBuilder.Dispose();
        }

        /// <summary>
        /// Recomputes which items are enabled from the selected paths: the selection is turned into
        /// a flags value, and each item is enabled when its bit is present (for example flags Add |
        /// Checkin enable Add and Checkin and disable Add recursive).
        /// </summary>
        void UpdateMenuItems()
        {
            // One snapshot of the selection feeds the item flags, the Open menu operations and the
            // filter actions, so all three parts of the menu agree.
            SelectedPathsGroupInfo selectedPathsGroupInfo =
                mItemsViewMenuOperations.GetSelectedPathsGroupInfo();

            ItemMenuOperations itemMenuOperations =
                ItemsMenuUpdater.GetAvailableMenuOperations(selectedPathsGroupInfo);

            OpenMenuOperations openMenuOperations = GetOpenMenuOperations.ForItemsView(selectedPathsGroupInfo);

            // The Open submenu refreshes its own items; it receives mExternalToolsMenu so the
            // external tools entries are refreshed together with it.
            mOpenMenu.UpdateMenuItems(openMenuOperations, mExternalToolsMenu);
            mDiffWithPreviousMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.DiffWithPrevious) != 0;
            mAddMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.Add) != 0;
            mAddRecursiveMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.AddRecursive) != 0;
            mCheckinMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.Checkin) != 0;
            mCheckoutMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.Checkout) != 0;
            mLockAndCheckoutMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.LockAndCheckout) != 0;
            mUndoCheckoutMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.UndoCheckout) != 0;
            mTxtTypeMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.ChangeRevisionTypeToText) != 0;
            mBinTypeMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.ChangeRevisionTypeToBin) != 0;
            // A submenu parent is enabled when at least one child is; with only
            // ChangeRevisionTypeToBin set, Binary is enabled, Text is disabled and Set revision
            // type stays enabled. This line must follow the two child lines because it reads their
            // new IsEnabled values.
            mChangeRevTypeSubmenuItem.IsEnabled = mBinTypeMenuItem.IsEnabled || mTxtTypeMenuItem.IsEnabled;

            // Absolute and relative path copy share the CopyFilePath flag, so they are always
            // enabled or disabled together.
            mCopyFilePathMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.CopyFilePath) != 0;
            mCopyRelativeFilePathMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.CopyFilePath) != 0;
            // All three copy-link variants depend on the single CopyLink flag; they differ only in
            // the CopyLinkMode passed when clicked.
            mCopyLinkMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.CopyLink) != 0;
            mCopyLinkOnCurrentBranchMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.CopyLink) != 0;
            mCopyLinkOnCurrentChangesetMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.CopyLink) != 0;
            mCutMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.Cut) != 0;
            mPasteMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.Paste) != 0;
            mRenameMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.Rename) != 0;
            mDeleteMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.Delete) != 0;
            mNewFileMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.NewFile) != 0;
            mNewDirectoryMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.NewDirectory) != 0;
            // Same rule as the revision type submenu: New is enabled if New file or New directory
            // is, and it must be computed after both.
            mNewMenuItem.IsEnabled = mNewFileMenuItem.IsEnabled || mNewDirectoryMenuItem.IsEnabled;

            mCreateXlinkMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.CreateExternalReference) != 0;
            mEditXlinkMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.EditExternalReferences) != 0;

            mHistoryMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.History) != 0;
            mAnnotateMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.Annotate) != 0;

            mPathPermissionsMenuItem.IsEnabled = (itemMenuOperations & ItemMenuOperations.PermissionsManagement) != 0;

            // The ignored, cloaked and hidden-changes submenus are refreshed from their own action
            // set, computed from the same selection.
            FilterMenuActions filterMenuActions = FilterMenuUpdater.GetMenuActions(selectedPathsGroupInfo);
            mFilterMenuBuilder.SetApplicableMenuItems(filterMenuActions);
        }

        /// <summary>
        /// The click handlers below each forward to one method of mItemsViewMenuOperations;
        /// exceptions they raise are handled by mEventExceptionsCatcher, which attached them.
        /// </summary>
        void DiffWithPrevious_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.DiffWithPrevious();
        }

        void Add_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.Add();
        }

        void AddRecursive_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.AddRecursive();
        }

        void Checkin_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.Checkin();
        }

        void Checkout_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.Checkout();
        }

        void LockAndCheckout_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.LockAndCheckout();
        }

        void UndoCheckout_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.UndoCheckout();
        }

        void ChangeRevisionTypeToText_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.ChangeRevisionTypeToText();
        }

        void ChangeRevisionTypeToBin_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.ChangeRevisionTypeToBin();
        }

        /// <summary>
        /// false asks for the full file path; CopyRelativeFilePath_Click passes true for the path
        /// relative to the workspace.
        /// </summary>
        void CopyFilePath_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.CopyFilePath(false);
        }

        void CopyRelativeFilePath_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.CopyFilePath(true);
        }

        /// <summary>
        /// The three copy-link handlers call the same operation and choose the link target through
        /// CopyLinkMode: repository, current branch or current changeset.
        /// </summary>
        void CopyLink_Click(object sender, RoutedEventArgs e)
        {
            mItemsViewMenuOperations.CopyLink(CopyLinkMode.OnRepository);
        }

        void CopyLinkOnCurrentBranch_Click(object sender, RoutedEventArgs e)
        {
            mItemsViewMenuOperations.CopyLink(CopyLinkMode.OnCurrentBranch);
        }

        void CopyLinkOnCurrentChangeset_Click(object sender, RoutedEventArgs e)
        {
            mItemsViewMenuOperations.CopyLink(CopyLinkMode.OnCurrentChangeset);
        }

        void Cut_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.Cut();
        }

        void Paste_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.Paste();
        }

        void Rename_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.Rename();
        }

        void Delete_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.Delete();
        }

        void NewFile_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.NewFile();
        }

        void NewDirectory_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.NewDirectory();
        }

        void CreateXlink_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.CreateXlink();
        }

        void EditXlink_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.EditXlink();
        }

        void History_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.ShowHistory();
        }

        void Annotate_Click(object sender, EventArgs args)
        {
            mItemsViewMenuOperations.ShowAnnotate();
        }

        void PathPermissions_Click(object sender, EventArgs e)
        {
            mItemsViewMenuOperations.ViewPathPermissions();
        }

        /// <summary>
        /// Creates every item, gives most of them a shortcut gesture and click handler, then
        /// assembles them in display order with separators and builds mMenu from the list.
        /// </summary>
        void BuildComponents()
        {
            // Each item takes its localized label from PlasticLocalization, so the text follows
            // the client's language.
            mDiffWithPreviousMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffWithPreviousMenuItem));
            // The gesture is set on the item; the shortcuts of this menu are dispatched through
            // ProcessKeyEvent, which works from mMenu.
            mDiffWithPreviousMenuItem.InputGesture = GetPlasticShortcut.ForDiff();
            // Clicks are attached through the catcher rather than directly, so an exception thrown
            // by an operation is caught there instead of propagating out of the UI event.
            mEventExceptionsCatcher.SetClickEvent(
                mDiffWithPreviousMenuItem, DiffWithPrevious_Click);

            mAddMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AddMenuItem));
            mAddMenuItem.InputGesture = GetPlasticShortcut.ForAdd();
            mEventExceptionsCatcher.SetClickEvent(mAddMenuItem, Add_Click);

            mAddRecursiveMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AddRecursiveMenuItem));
            mAddRecursiveMenuItem.InputGesture = GetPlasticShortcut.ForAddRecursive();
            mEventExceptionsCatcher.SetClickEvent(mAddRecursiveMenuItem, AddRecursive_Click);

            mCheckinMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CheckinMenuItemName));
            mCheckinMenuItem.InputGesture = GetPlasticShortcut.ForCheckin();
            mEventExceptionsCatcher.SetClickEvent(mCheckinMenuItem, Checkin_Click);

            mCheckoutMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CheckoutMenuItem));
            mCheckoutMenuItem.InputGesture = GetPlasticShortcut.ForCheckout();
            mEventExceptionsCatcher.SetClickEvent(mCheckoutMenuItem, Checkout_Click);

            // Lock and checkout, like the Xlink and copy items, gets no shortcut gesture and is
            // reachable only by clicking.
            mLockAndCheckoutMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.LockAndCheckout));
            mEventExceptionsCatcher.SetClickEvent(mLockAndCheckoutMenuItem, LockAndCheckout_Click);

            mUndoCheckoutMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.UndoCheckout));
            mUndoCheckoutMenuItem.InputGesture = GetPlasticShortcut.ForUndo();
            mEventExceptionsCatcher.SetClickEvent(mUndoCheckoutMenuItem, UndoCheckout_Click);

            mCutMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.Cut));
            mCutMenuItem.InputGesture = GetPlasticShortcut.ForCut();
            mEventExceptionsCatcher.SetClickEvent(mCutMenuItem, Cut_Click);

            mPasteMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.PasteMenuItem));
            mPasteMenuItem.InputGesture = GetPlasticShortcut.ForPaste();
            mEventExceptionsCatcher.SetClickEvent(mPasteMenuItem, Paste_Click);

            mRenameMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.RenameMenuItem));
            mRenameMenuItem.InputGesture = GetPlasticShortcut.ForRename();
            mEventExceptionsCatcher.SetClickEvent(mRenameMenuItem, Rename_Click);

            mDeleteMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.DeleteMenuItem));
            mDeleteMenuItem.InputGesture = GetPlasticShortcut.ForDelete();
            mEventExceptionsCatcher.SetClickEvent(mDeleteMenuItem, Delete_Click);

            mCreateXlinkMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreateNewXlink));
            mEventExceptionsCatcher.SetClickEvent(mCreateXlinkMenuItem, CreateXlink_Click);

            mEditXlinkMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.EditXlinks));
            mEventExceptionsCatcher.SetClickEvent(mEditXlinkMenuItem, EditXlink_Click);

            mHistoryMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.HistoryMenuItem));
            mHistoryMenuItem.InputGesture = GetPlasticShortcut.ForHistory();
            mEventExceptionsCatcher.SetClickEvent(mHistoryMenuItem, History_Click);

            mAnnotateMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateMenuItem));
            mAnnotateMenuItem.InputGesture = GetPlasticShortcut.ForAnnotate();
            mEventExceptionsCatcher.SetClickEvent(mAnnotateMenuItem, Annotate_Click);

            mPathPermissionsMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.PermissionsButton));
            mPathPermissionsMenuItem.InputGesture = GetPlasticShortcut.ForPermissions();
            mEventExceptionsCatcher.SetClickEvent(mPathPermissionsMenuItem, PathPermissions_Click);

            // Items are grouped as: Open and diff; source control actions; filter submenus;
            // clipboard; rename and delete; creation and Xlinks; history and annotate;
            // permissions.
            List<Control> menuItemsList = new List<Control>();
            // The Open submenu comes first and is built by OpenMenu itself, which also owns its
            // items' handlers.
            menuItemsList.Add(mOpenMenu.BuildComponents());
            menuItemsList.Add(mDiffWithPreviousMenuItem);
            menuItemsList.Add(new Separator());
            menuItemsList.Add(mAddMenuItem);
            menuItemsList.Add(mAddRecursiveMenuItem);
            menuItemsList.Add(mCheckinMenuItem);
            menuItemsList.Add(mCheckoutMenuItem);
            menuItemsList.Add(mLockAndCheckoutMenuItem);
            menuItemsList.Add(mUndoCheckoutMenuItem);
            // The submenu builders also assign the child item fields read by UpdateMenuItems and
            // Dispose, so they must run here, before any refresh.
            menuItemsList.Add(BuildChangeRevTypeSubmenuItem());

            menuItemsList.Add(new Separator());
            // The three filter submenus are owned by mFilterMenuBuilder; this class only places
            // them and feeds them actions in UpdateMenuItems.
            menuItemsList.Add(mFilterMenuBuilder.GetIgnoredSubmenuItem());
            menuItemsList.Add(mFilterMenuBuilder.GetCloakedSubmenuItem());
            menuItemsList.Add(mFilterMenuBuilder.GetHiddenChangesSubmenuItem());

            menuItemsList.Add(new Separator());
            menuItemsList.Add(BuildCopyMenuItem());
            menuItemsList.Add(mCutMenuItem);
            menuItemsList.Add(mPasteMenuItem);

            menuItemsList.Add(new Separator());
            menuItemsList.Add(mRenameMenuItem);
            menuItemsList.Add(mDeleteMenuItem);

            menuItemsList.Add(new Separator());
            menuItemsList.Add(BuildNewSubmenuItem());
            menuItemsList.Add(mCreateXlinkMenuItem);
            menuItemsList.Add(mEditXlinkMenuItem);

            menuItemsList.Add(new Separator());
            menuItemsList.Add(mHistoryMenuItem);
            menuItemsList.Add(mAnnotateMenuItem);

            menuItemsList.Add(new Separator());
            menuItemsList.Add(mPathPermissionsMenuItem);

            // mMenu is assigned only after the full list exists, so Menu and the popup never see a
            // partly built menu.
            mMenu = MenuBuilder.BuildMenu(menuItemsList);
        }

        /// <summary>
        /// Builds the Set revision type submenu with Binary and Text children and stores all three
        /// items in fields for later enabling.
        /// </summary>
        MenuItem BuildChangeRevTypeSubmenuItem()
        {
            mBinTypeMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.SwitchToBinaryTypeMenuItem));
            mBinTypeMenuItem.InputGesture = GetPlasticShortcut.ForBinType();
            mEventExceptionsCatcher.SetClickEvent(mBinTypeMenuItem, ChangeRevisionTypeToBin_Click);

            mTxtTypeMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.SwitchToTextTypeMenuItem));
            mTxtTypeMenuItem.InputGesture = GetPlasticShortcut.ForTxtType();
            mEventExceptionsCatcher.SetClickEvent(mTxtTypeMenuItem, ChangeRevisionTypeToText_Click);

            mChangeRevTypeSubmenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.SetRevisionType));
            // The parent gets no click handler of its own; its ItemsSource holds the two children,
            // Binary listed first.
            mChangeRevTypeSubmenuItem.ItemsSource = new List<MenuItem> {
                mBinTypeMenuItem,
                mTxtTypeMenuItem
            };

            return mChangeRevTypeSubmenuItem;
        }

        /// <summary>
        /// Builds the Copy submenu: two path copies, a separator, then three link copies, each
        /// child wired to its own handler.
        /// </summary>
        MenuItem BuildCopyMenuItem()
        {
            mCopyFilePathMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CopyFilePath));
            mEventExceptionsCatcher.SetClickEvent(mCopyFilePathMenuItem, CopyFilePath_Click);

            mCopyRelativeFilePathMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CopyRelativeFilePath));
            mEventExceptionsCatcher.SetClickEvent(mCopyRelativeFilePathMenuItem, CopyRelativeFilePath_Click);

            mCopyLinkMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CopyFileLink));
            mEventExceptionsCatcher.SetClickEvent(mCopyLinkMenuItem, CopyLink_Click);

            mCopyLinkOnCurrentBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CopyFileLinkOnCurrentBranch));
            mEventExceptionsCatcher.SetClickEvent(mCopyLinkOnCurrentBranchMenuItem, CopyLinkOnCurrentBranch_Click);

            mCopyLinkOnCurrentChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CopyFileLinkOnCurrentChangeset));
            mEventExceptionsCatcher.SetClickEvent(mCopyLinkOnCurrentChangesetMenuItem, CopyLinkOnCurrentChangeset_Click);

            mCopyMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CopyMenuItem));
            // The list is typed as Control so the Separator can sit between the path group and the
            // link group.
            mCopyMenuItem.ItemsSource = new List<Control> {
                mCopyFilePathMenuItem,
                mCopyRelativeFilePathMenuItem,
                new Separator(),
                mCopyLinkMenuItem,
                mCopyLinkOnCurrentBranchMenuItem,
                mCopyLinkOnCurrentChangesetMenuItem
            };

            return mCopyMenuItem;
        }

        /// <summary>
        /// Builds the New submenu with New file and New directory; the parent itself has no handler
        /// and is only enabled or disabled in UpdateMenuItems.
        /// </summary>
        MenuItem BuildNewSubmenuItem()
        {
            mNewFileMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AddNewFileMenuItem));
            mNewFileMenuItem.InputGesture = GetPlasticShortcut.ForNewFile();
            mEventExceptionsCatcher.SetClickEvent(mNewFileMenuItem, NewFile_Click);

            mNewDirectoryMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreateDirectoryMenuItem));
            mNewDirectoryMenuItem.InputGesture = GetPlasticShortcut.ForNewDirectory();
            mEventExceptionsCatcher.SetClickEvent(mNewDirectoryMenuItem, NewDirectory_Click);

            mNewMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.NewMenuItem));
            mNewMenuItem.ItemsSource = new List<MenuItem> {
                mNewFileMenuItem,
                mNewDirectoryMenuItem
            };

            return mNewMenuItem;
        }

        /// <summary>
        /// The assembled popup; assigned once in BuildComponents.
        /// </summary>
        ContextMenu mMenu;

        /// <summary>
        /// The item fields are assigned in BuildComponents or its submenu builders and then reused
        /// for enabling in UpdateMenuItems and for unhooking in Dispose.
        /// </summary>
        MenuItem mDiffWithPreviousMenuItem;
        MenuItem mAddMenuItem;
        MenuItem mAddRecursiveMenuItem;
        MenuItem mCheckinMenuItem;
        MenuItem mCheckoutMenuItem;
        MenuItem mLockAndCheckoutMenuItem;
        MenuItem mUndoCheckoutMenuItem;

        /// <summary>
        /// Parent of the text/binary revision type items; its enabled state is derived from those
        /// two children.
        /// </summary>
        MenuItem mChangeRevTypeSubmenuItem;
        MenuItem mTxtTypeMenuItem;
        MenuItem mBinTypeMenuItem;

        /// <summary>
        /// Parent of the copy path and copy link items.
        /// </summary>
        MenuItem mCopyMenuItem;
        MenuItem mCopyFilePathMenuItem;
        MenuItem mCopyRelativeFilePathMenuItem;
        MenuItem mCopyLinkMenuItem;
        MenuItem mCopyLinkOnCurrentBranchMenuItem;
        MenuItem mCopyLinkOnCurrentChangesetMenuItem;
        MenuItem mCutMenuItem;
        MenuItem mPasteMenuItem;
        MenuItem mRenameMenuItem;
        MenuItem mDeleteMenuItem;

        /// <summary>
        /// Parent of New file and New directory; its enabled state is derived from those two
        /// children.
        /// </summary>
        MenuItem mNewMenuItem;
        MenuItem mNewFileMenuItem;
        MenuItem mNewDirectoryMenuItem;

        MenuItem mCreateXlinkMenuItem;
        MenuItem mEditXlinkMenuItem;

        MenuItem mHistoryMenuItem;
        MenuItem mAnnotateMenuItem;

        MenuItem mPathPermissionsMenuItem;

        /// <summary>
        /// Builds the Open submenu and shares mEventExceptionsCatcher with this class.
        /// </summary>
        readonly OpenMenu mOpenMenu;
        /// <summary>
        /// Supplies the ignored, cloaked and hidden-changes submenus and decides which of their
        /// entries apply.
        /// </summary>
        readonly FilesFilterPatternsMenuBuilder mFilterMenuBuilder;
        /// <summary>
        /// Receives every item click; also reports the selection that drives UpdateMenuItems.
        /// </summary>
        readonly IItemsViewMenuOperations mItemsViewMenuOperations;

        /// <summary>
        /// Shared by all click handlers of this menu and by mOpenMenu; SetClickEvent and
        /// UnsetClickEvent must be called with the same item and handler pair.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        /// <summary>
        /// Created from the global configuration in the constructor, refreshed together with the
        /// Open menu and disposed in Dispose.
        /// </summary>
        readonly ExternalToolsMenu mExternalToolsMenu;
    }
}
