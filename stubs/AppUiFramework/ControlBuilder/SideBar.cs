// Stands in for the UI framework's side bar factory: the flat buttons of the top and side bars.
using Avalonia.Controls;

namespace AppUiFramework.ControlBuilder
{
    public static class SideBar
    {
        public static Button CreateSideBarButton()
        {
            Button result = new Button();
            result.Classes.Add("sidebar");
            result.Background = Avalonia.Media.Brushes.Transparent;
            return result;
        }

        public static Controls.DropDownButton CreateSideBarDropDownButton(
            Avalonia.Media.IImage image, ContextMenu menu)
        {
            return Buttons.CreateSmallFlatDropDownButton(image, menu);
        }
    }
}
