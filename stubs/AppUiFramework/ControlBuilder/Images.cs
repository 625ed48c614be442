// Stands in for the UI framework's image control factory.
using Avalonia.Controls;
using Avalonia.Media;

namespace AppUiFramework.ControlBuilder
{
    public static class Images
    {
        public static Image CreateImage(IImage source)
        {
            return CreateImage(source, DEFAULT_SIZE);
        }

        public static Image CreateImage(IImage source, double size)
        {
            Image result = new Image();
            result.Source = source;
            result.Width = size;
            result.Height = size;
            return result;
        }

        public static Image CreateMenuImage(IImage source)
        {
            return CreateImage(source, MENU_SIZE);
        }

        const double DEFAULT_SIZE = 16;
        const double MENU_SIZE = 14;
    }
}
