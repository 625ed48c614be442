using Avalonia;
using Avalonia.Input;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// Shortcut texts as the platform writes them (Ctrl+R, F5), and bounds with no area yet.
    /// </summary>
    internal static class AvaloniaExtensions
    {
        internal static string ToDisplayString(this KeyGesture gesture)
        {
            return gesture.ToString("p", null);
        }

        internal static bool IsEmpty(this Rect rect)
        {
            return rect.Width <= 0 || rect.Height <= 0;
        }
    }
}
