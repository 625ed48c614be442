/*
 * Picks the directory-conflict context menu that fits the conflict currently selected in the merge
 * view, creating each kind's menu at most once and reusing it afterward. The selection is read
 * fresh on every GetMenu call, so the result follows the user's current choice. Dispose releases
 * only the menus that were ever created.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using Codice.Client.BaseCommands.Merge;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge.DirectoryConflicts
{
    /// <summary>
    /// The context menu of a directory conflict: each kind of conflict has its own.
    /// </summary>
    internal class MergeViewDirectoryConflictMenu
    {
        /// <summary>
        /// Common face of the per-kind menus, so callers can show, or pass keys to, whichever one
        /// GetMenu returns.
        /// </summary>
        internal interface IDirectoryConflictMenu
        {
            ContextMenu Menu { get; }
            void Popup(Control control, Point position);
            bool ProcessKeyEvent(KeyEventArgs keyEvent);
        }

        internal MergeViewDirectoryConflictMenu(IMergeViewMenuOperations mergeViewMenuOperations)
        {
            mOperations = mergeViewMenuOperations;
        }

        /// <summary>
        /// The selected conflict's menu; null when no single directory conflict is selected.
        /// </summary>
        internal IDirectoryConflictMenu GetMenu()
        {
            PlasticGui.WorkspaceWindow.Merge.MergeChangeInfo conflict =
                mOperations.GetSelectedMergeChangesGroupInfo().SelectedConflict;

            // A selected file conflict has no directory conflict and also yields null, letting the
            // caller fall back to another menu.
            if (conflict == null || conflict.DirectoryConflict == null)
                return null;

            // Five kinds have dedicated menus; any other type, including any not listed here, gets
            // the move-delete menu.
            switch (conflict.DirectoryConflict.Type)
            {
                case DirectoryConflict.ConflictType.EvilTwin:
                    // The null-coalescing assignment builds the menu on the first request for this
                    // kind and returns the same instance afterward.
                    return mEvilTwinMenu ?? (mEvilTwinMenu = new EvilTwinMenu(mOperations));
                case DirectoryConflict.ConflictType.MovedEvilTwin:
                    return mMovedEvilTwinMenu ?? (mMovedEvilTwinMenu = new MovedEvilTwinMenu(mOperations));
                case DirectoryConflict.ConflictType.MoveAdd:
                    return mMoveAddMenu ?? (mMoveAddMenu = new MoveAddMenu(mOperations));
                case DirectoryConflict.ConflictType.CycleMove:
                    return mCycleMoveMenu ?? (mCycleMoveMenu = new CycleMoveMenu(mOperations));
                case DirectoryConflict.ConflictType.DivergentMove:
                    return mDivergentMoveMenu ?? (mDivergentMoveMenu = new DivergentMoveMenu(mOperations));
                default:
                    // A change against a deletion offers what a move against a deletion does:
                    // open either side, and diff them when both exist.
                    return mMoveDeleteMenu ?? (mMoveDeleteMenu = new MoveDeleteMenu(mOperations));
            }
        }

        internal void Dispose()
        {
            // Null-conditional calls skip the kinds never requested, whose fields are still null.
            mEvilTwinMenu?.Dispose();
            mMovedEvilTwinMenu?.Dispose();
            mMoveAddMenu?.Dispose();
            mMoveDeleteMenu?.Dispose();
            mCycleMoveMenu?.Dispose();
            mDivergentMoveMenu?.Dispose();
        }

        EvilTwinMenu mEvilTwinMenu;
        MovedEvilTwinMenu mMovedEvilTwinMenu;
        MoveAddMenu mMoveAddMenu;
        MoveDeleteMenu mMoveDeleteMenu;
        CycleMoveMenu mCycleMoveMenu;
        DivergentMoveMenu mDivergentMoveMenu;

        readonly IMergeViewMenuOperations mOperations;
    }
}
