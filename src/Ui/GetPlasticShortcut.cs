/*
 * Builds Avalonia key gestures for the program's commands on demand, so each call or property read
 * returns a new gesture. Most gestures are Ctrl or Ctrl+Shift with a key, made by the two helpers
 * at the end. The branch moves use Alt, and a few commands use a key with no modifier. ForShowView
 * maps a view type and product flavor to a gesture and returns null where no shortcut applies, so
 * callers need a null check before binding its result.
 */
using Avalonia.Input;

using PlasticGui;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// The program's keyboard shortcuts, one place for the menus that show them and the views
    /// that handle them.
    /// </summary>
    internal static class GetPlasticShortcut
    {
        /// <summary>
        /// Takes a key with no modifier, as do Delete and F2 below.
        /// </summary>
        internal static KeyGesture ForRefresh() { return new KeyGesture(Key.F5); }
        /// <summary>
        /// Zoom and a few others are properties rather than methods, but each read still builds a
        /// new gesture. D0 is the 0 key of the main row, not of the numeric keypad.
        /// </summary>
        internal static KeyGesture ForZoomReset { get { return Ctrl(Key.D0); } }
        /// <summary>
        /// OemPlus and OemMinus are the plus and minus keys of the main keyboard.
        /// </summary>
        internal static KeyGesture ForZoomIn { get { return Ctrl(Key.OemPlus); } }
        internal static KeyGesture ForZoomOut { get { return Ctrl(Key.OemMinus); } }
        internal static KeyGesture ForDelete() { return new KeyGesture(Key.Delete); }
        internal static KeyGesture ForRename() { return new KeyGesture(Key.F2); }
        internal static KeyGesture ForSearch() { return Ctrl(Key.F); }
        internal static KeyGesture ForFindInFiles() { return CtrlShift(Key.F); }
        internal static KeyGesture ForDiff() { return Ctrl(Key.D); }
        internal static KeyGesture ForHistory() { return Ctrl(Key.H); }
        internal static KeyGesture ForAnnotate() { return CtrlShift(Key.A); }
        internal static KeyGesture ForSwitch() { return CtrlShift(Key.S); }
        internal static KeyGesture ForMerge() { return Ctrl(Key.M); }
        internal static KeyGesture ForPermissions() { return CtrlShift(Key.P); }
        internal static KeyGesture ForNew() { return Ctrl(Key.N); }
        internal static KeyGesture ForNewFile() { return Ctrl(Key.N); }
        internal static KeyGesture ForNewDirectory() { return CtrlShift(Key.N); }
        internal static KeyGesture ForOpen() { return Ctrl(Key.O); }
        internal static KeyGesture ForCheckout() { return CtrlShift(Key.O); }
        internal static KeyGesture ForCheckin() { return Ctrl(Key.Enter); }
        internal static KeyGesture ForUndo() { return CtrlShift(Key.U); }
        internal static KeyGesture ForAdd() { return CtrlShift(Key.D); }
        internal static KeyGesture ForAddRecursive() { return CtrlShift(Key.R); }
        internal static KeyGesture ForCut() { return Ctrl(Key.X); }
        internal static KeyGesture ForPaste() { return Ctrl(Key.V); }
        internal static KeyGesture ForBranch() { return Ctrl(Key.B); }
        internal static KeyGesture ForLabel() { return Ctrl(Key.L); }
        internal static KeyGesture ForApplyLabel() { return CtrlShift(Key.L); }
        internal static KeyGesture ForHideUnhide() { return CtrlShift(Key.H); }
        internal static KeyGesture ForExpandAll() { return CtrlShift(Key.E); }
        internal static KeyGesture ForCollapseAll() { return CtrlShift(Key.C); }
        /// <summary>
        /// Moving branches uses Alt with the arrow keys, Home and End.
        /// </summary>
        internal static KeyGesture ForMoveBranchUp() { return new KeyGesture(Key.Up, KeyModifiers.Alt); }
        internal static KeyGesture ForMoveBranchDown() { return new KeyGesture(Key.Down, KeyModifiers.Alt); }
        internal static KeyGesture ForMoveBranchTop() { return new KeyGesture(Key.Home, KeyModifiers.Alt); }
        internal static KeyGesture ForMoveBranchBottom() { return new KeyGesture(Key.End, KeyModifiers.Alt); }
        internal static KeyGesture ForClearBranchLayout() { return CtrlShift(Key.K); }
        internal static KeyGesture ForBinType() { return CtrlShift(Key.B); }
        internal static KeyGesture ForTxtType() { return CtrlShift(Key.T); }
        /// <summary>
        /// OemComma is the comma key, so preferences is Ctrl+comma.
        /// </summary>
        internal static KeyGesture ForAppMenuPreferences() { return Ctrl(Key.OemComma); }
        internal static KeyGesture ForToggleShelvesView { get { return CtrlShift(Key.V); } }
        // The tabs of the code review window.
        internal static KeyGesture ForReviewConversation { get { return Ctrl(Key.D1); } }
        /// <summary>
        /// Ctrl+1 and Ctrl+2 are also what ForShowView returns for the items and pending changes
        /// views.
        /// </summary>
        internal static KeyGesture ForReviewChanges { get { return Ctrl(Key.D2); } }

        /// <summary>
        /// Ctrl+1 to Ctrl+9 show the workspace views in the sidebar's order, Ctrl+Alt+R and
        /// Ctrl+Alt+W the repositories and workspaces; the companion app has none of them.
        /// </summary>
        internal static KeyGesture ForShowView(ViewType viewType, PlasticFlavor flavor)
        {
            // The flavor is checked before the view type, so this flavor gets null even for the
            // views listed below.
            if (flavor.IsGluon())
                return null;

            switch (viewType)
            {
                // The digit follows the view's place in this switch, from items on 1 to sync on 9.
                case ViewType.ItemsView: return Ctrl(Key.D1);
                case ViewType.PendingChangesView: return Ctrl(Key.D2);
                case ViewType.BranchExplorer: return Ctrl(Key.D3);
                case ViewType.ChangesetsView: return Ctrl(Key.D4);
                case ViewType.BranchesView: return Ctrl(Key.D5);
                case ViewType.LabelsView: return Ctrl(Key.D6);
                case ViewType.AttributesView: return Ctrl(Key.D7);
                case ViewType.CodeReviewsView: return Ctrl(Key.D8);
                case ViewType.SyncView: return Ctrl(Key.D9);
                // Repositories and workspaces use Ctrl+Alt with a letter instead of a digit.
                case ViewType.Repositories: return new KeyGesture(Key.R, KeyModifiers.Control | KeyModifiers.Alt);
                case ViewType.Workspaces: return new KeyGesture(Key.W, KeyModifiers.Control | KeyModifiers.Alt);
                // Any view type not listed has no shortcut.
                default: return null;
            }
        }

        /// <summary>
        /// Control only, with no Shift.
        /// </summary>
        static KeyGesture Ctrl(Key key)
        {
            return new KeyGesture(key, KeyModifiers.Control);
        }

        /// <summary>
        /// Control and Shift held together.
        /// </summary>
        static KeyGesture CtrlShift(Key key)
        {
            return new KeyGesture(key, KeyModifiers.Control | KeyModifiers.Shift);
        }
    }
}
