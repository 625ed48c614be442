// Stands in for the UI framework's popup content panel: its parts stacked top to bottom.
using Avalonia.Controls;

namespace AppUiFramework.Controls
{
    public class StackPopupPanel : StackPanel
    {
    }
}
