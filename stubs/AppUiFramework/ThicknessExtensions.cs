// Stands in for the UI framework's helpers that change one side of a thickness.
using Avalonia;

namespace AppUiFramework
{
    public static class ThicknessExtensions
    {
        public static Thickness WithBottom(this Thickness thickness, double bottom)
        {
            return new Thickness(thickness.Left, thickness.Top, thickness.Right, bottom);
        }
    }
}
