/*
 * Moves navigation to the given integer line.
 */
namespace SemanticMergeAvalonia.Scroll
{
    public interface IScrollNavigator
    {
        void GoToLine(int line);
    }
}
