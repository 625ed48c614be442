using Avalonia.Input;

namespace PlasticAvalonia
{
    /// <summary>
    /// A shortcut's text as the platform writes it (Ctrl+R, F5).
    /// </summary>
    internal static class KeyGestureExtensions
    {
        internal static string ToDisplayString(this KeyGesture gesture)
        {
            return gesture.ToString("p", null);
        }
    }
}
