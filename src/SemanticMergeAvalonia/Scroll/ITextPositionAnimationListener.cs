/*
 * Two callbacks: one while a text position animation updates, and one when it finishes.
 */
namespace SemanticMergeAvalonia.Scroll
{
    public interface ITextPositionAnimationListener
    {
        void OnAnimationUpdated();
        void OnAnimationFinished();
    }
}
