// Stands in for the UI framework's one-call dock panel filler on Avalonia's DockPanel: each
// slot takes a control or an array of controls, and the order says which side docks first.
using System.Collections.Generic;

namespace Avalonia.Controls
{
    public enum DockPanelChildrenOrder
    {
        Default,
        Normal,
        XamlOrder,
        Fill,
        Left,
        RightToLeft,
        Anticlockwise,
        LeftStatusRightTop
    }
}

// The framework puts the filler beside DockPanel, so callers reach it through Avalonia.Controls.
namespace Avalonia.Controls
{
    using AppUiFramework;

    public static class DockPanelExtensions
    {
        public static DockPanel AddChildren(
            this DockPanel panel,
            object top = null,
            object left = null,
            object fill = null,
            object right = null,
            object bottom = null,
            DockPanelChildrenOrder order = DockPanelChildrenOrder.Default)
        {
            switch (order)
            {
                case DockPanelChildrenOrder.Left:
                    AddDocked(panel, left, Dock.Left);
                    AddDocked(panel, top, Dock.Top);
                    AddDocked(panel, bottom, Dock.Bottom);
                    AddDocked(panel, right, Dock.Right);
                    break;
                case DockPanelChildrenOrder.RightToLeft:
                    AddDocked(panel, top, Dock.Top);
                    AddDocked(panel, bottom, Dock.Bottom);
                    AddDocked(panel, right, Dock.Right);
                    AddDocked(panel, left, Dock.Left);
                    break;
                case DockPanelChildrenOrder.Anticlockwise:
                    AddDocked(panel, top, Dock.Top);
                    AddDocked(panel, left, Dock.Left);
                    AddDocked(panel, bottom, Dock.Bottom);
                    AddDocked(panel, right, Dock.Right);
                    break;
                case DockPanelChildrenOrder.LeftStatusRightTop:
                    AddDocked(panel, left, Dock.Left);
                    AddDocked(panel, bottom, Dock.Bottom);
                    AddDocked(panel, right, Dock.Right);
                    AddDocked(panel, top, Dock.Top);
                    break;
                default:
                    AddDocked(panel, top, Dock.Top);
                    AddDocked(panel, bottom, Dock.Bottom);
                    AddDocked(panel, left, Dock.Left);
                    AddDocked(panel, right, Dock.Right);
                    break;
            }

            foreach (Control control in ToControls(fill, false))
                panel.Children.Add(control);

            return panel;
        }

        // The type argument names the kind of the controls given; they are placed as above.
        public static DockPanel AddChildren<T>(
            this DockPanel panel,
            object top = null,
            object left = null,
            object fill = null,
            object right = null,
            object bottom = null,
            DockPanelChildrenOrder order = DockPanelChildrenOrder.Default) where T : Control
        {
            return AddChildren(panel, top, left, fill, right, bottom, order);
        }

        static void AddDocked(DockPanel panel, object slot, Dock dock)
        {
            foreach (Control control in ToControls(slot, dock == Dock.Right || dock == Dock.Bottom))
            {
                DockPanel.SetDock(control, dock);
                panel.Children.Add(control);
            }
        }

        /// <summary>
        /// Controls docked right or bottom are added last-first, so that an array reads in order
        /// from the left (or top) on screen.
        /// </summary>
        static List<Control> ToControls(object slot, bool reversed)
        {
            List<Control> result = new List<Control>();

            if (slot is Control control)
                result.Add(control);

            if (slot is IEnumerable<Control> controls)
            {
                foreach (Control item in controls)
                {
                    if (item != null)
                        result.Add(item);
                }
            }

            if (reversed)
                result.Reverse();

            return result;
        }
    }
}
