// Stand-in for the UI framework's visual tree lookup: the nearest ancestor of a given type.
using Avalonia;
using Avalonia.VisualTree;

namespace AppUiFramework
{
    public static class VisualTreeFinder
    {
        public static T FindParent<T>(Visual visual) where T : class
        {
            for (Visual current = visual?.GetVisualParent(); current != null; current = current.GetVisualParent())
            {
                if (current is T result)
                    return result;
            }

            return null;
        }
    }
}
