/*
 * Creates the plain flat filter button, left-aligned with a hand cursor and no minimum height. It
 * also owns the padding that built-in filter buttons share.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;

using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    internal static class BuildSavedFilterButton
    {
        /// <summary>
        /// 6 pixels left and right, 3 on top and 4 on the bottom.
        /// </summary>
        internal static Thickness FilterButtonPadding { get => new Thickness(6, 3, 6, 4); }

        internal static Button Build()
        {
            Button button = ControlBuilder.Buttons.CreateFlatButton();
            button.MinHeight = 0;
            button.Padding = FilterButtonPadding;
            button.HorizontalAlignment = HorizontalAlignment.Left;
            button.Cursor = Cursors.Hand;
            return button;
        }
    }
}
