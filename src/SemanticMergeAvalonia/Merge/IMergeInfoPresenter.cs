/*
 * Shows or hides merge information according to the boolean flag.
 */
namespace SemanticMergeAvalonia.Merge
{
    interface IMergeInfoPresenter
    {
        void SetMergeInfoVisibility(bool isVisible);
    }
}
