using Avalonia;

namespace PlasticAvalonia
{
    /// <summary>
    /// Bounds with no area yet, as a control has before its first layout.
    /// </summary>
    internal static class RectExtensions
    {
        internal static bool IsEmpty(this Rect rect)
        {
            return rect.Width <= 0 || rect.Height <= 0;
        }
    }
}
