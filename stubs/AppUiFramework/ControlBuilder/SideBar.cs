// Stands in for the UI framework's side bar factory: the flat buttons of the top and side bars,
// and the tab strip a dialog lists its pages in.
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace AppUiFramework.ControlBuilder
{
    public static class SideBar
    {
        public static TabStrip CreateSideBar()
        {
            TabStrip result = new TabStrip();
            result.Classes.Add("sidebar");
            return result;
        }

        public static TabStripItem CreateSideBarItem()
        {
            TabStripItem result = new TabStripItem();
            result.Classes.Add("sidebar");
            return result;
        }

        public static Button CreateSideBarButton()
        {
            Button result = new Button();
            result.Classes.Add("sidebar");
            result.Background = Avalonia.Media.Brushes.Transparent;
            return result;
        }

        public static TabStripItem CreateDialogSideBarItem()
        {
            TabStripItem result = new TabStripItem();
            result.Classes.Add("sidebar");
            return result;
        }

        public static Controls.DropDownButton CreateSideBarDropDownButton(
            Avalonia.Media.IImage image, ContextMenu menu)
        {
            return Buttons.CreateSmallFlatDropDownButton(image, menu);
        }
    }
}
