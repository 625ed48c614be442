// Stands in for the UI framework's grouped buttons: buttons laid side by side with no gap, as one
// control.
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;

namespace AppUiFramework.Controls
{
    public static class GroupedButtonPanel
    {
        public static StackPanel CreateGroupedButtonPanel(List<Button> buttons, Orientation orientation)
        {
            StackPanel result = new StackPanel();
            result.Orientation = orientation;

            foreach (Button button in buttons)
                result.Children.Add(button);

            return result;
        }
    }
}
