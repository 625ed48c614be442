/*
 * Picks which of two context menus to use each time one is needed, by asking the IGetSelectedNodes
 * provider for the tree's current selection in Menu, Popup and ProcessKeyEvent. Nothing about the
 * selection is cached, so the choice always matches the rows selected at the moment of the call.
 * Both menus are built once in the constructor and kept until Dispose, so switching between them
 * only changes which one is shown or receives the key.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    /// <summary>
    /// The context menu of the pending changes tree: the changelist menu when only changelist
    /// rows are selected, the pending change menu otherwise.
    /// </summary>
    internal class PendingChangesViewMenu : IPlasticContextMenu
    {
        /// <summary>
        /// Lets the menu read the live selection without holding the tree itself; it is called
        /// again on every Menu read, popup and key event.
        /// </summary>
        internal interface IGetSelectedNodes
        {
            List<IPlasticTreeNode> GetSelectedNodes();
        }

        /// <summary>
        /// Evaluated on each read, so a caller that keeps the returned ContextMenu keeps the one
        /// that matched the selection at that time.
        /// </summary>
        internal ContextMenu Menu
        {
            get { return IsChangelistSelection() ? mChangelistMenu.Menu : mPendingChangeMenu.Menu; }
        }

        internal PendingChangesViewMenu(
            WorkspaceInfo wkInfo,
            IPendingChangesMenuOperations pendingChangesMenuOperations,
            IFilesFilterPatternsMenuOperations filterMenuOperations,
            IOpenMenuOperations openMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            IChangelistMenuOperations changelistMenuOperations,
            IGetSelectedNodes getSelectedNodes)
        {
            mGetSelectedNodes = getSelectedNodes;

            mPendingChangeMenu = new PendingChangesViewPendingChangeMenu(
                wkInfo,
                pendingChangesMenuOperations,
                changelistMenuOperations,
                filterMenuOperations,
                externalToolsMenuOperations,
                openMenuOperations);

            // The changelist menu shares the same changelist operations as the pending change
            // menu.
            mChangelistMenu = new ChangelistMenu(changelistMenuOperations, PlasticFlavor.Plastic);
        }

        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            if (IsChangelistSelection())
            {
                mChangelistMenu.PlasticMenu.Popup(control, position);
                return;
            }

            mPendingChangeMenu.PlasticMenu.Popup(control, position);
        }

        /// <summary>
        /// The key goes to only one menu, so the shortcuts that answer are those of the menu
        /// matching the selection; the result is that menu's own result.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (IsChangelistSelection())
                return mChangelistMenu.ProcessKeyEvent(keyEvent);

            return mPendingChangeMenu.ProcessKeyEvent(keyEvent);
        }

        /// <summary>
        /// Both menus are owned here, so both are disposed, whichever one was last shown.
        /// </summary>
        internal void Dispose()
        {
            mPendingChangeMenu.Dispose();
            mChangelistMenu.Dispose();
        }

        /// <summary>
        /// An empty selection is checked first because TrueForAll on an empty list returns true.
        /// Without it, no selection would pick the changelist menu. With one changelist row and one
        /// file row selected the result is false, so the pending change menu is used.
        /// </summary>
        bool IsChangelistSelection()
        {
            List<IPlasticTreeNode> nodes = mGetSelectedNodes.GetSelectedNodes();

            if (nodes.Count == 0)
                return false;

            return nodes.TrueForAll(n => n is ChangelistNode);
        }

        readonly PendingChangesViewPendingChangeMenu mPendingChangeMenu;
        readonly ChangelistMenu mChangelistMenu;
        readonly IGetSelectedNodes mGetSelectedNodes;
    }
}
