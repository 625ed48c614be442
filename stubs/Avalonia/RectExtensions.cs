// Stands in for the Avalonia helper that tells an empty rectangle (no width and no height), as the
// views' first-layout checks use it.
namespace Avalonia
{
    public static class RectExtensions
    {
        public static bool IsEmpty(Rect rect)
        {
            return rect.Width == 0 && rect.Height == 0;
        }
    }
}
