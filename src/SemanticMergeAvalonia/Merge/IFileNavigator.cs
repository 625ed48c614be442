/*
 * Navigates to a declaration in the left or the right view, with one method per side.
 */
using Codice.Tree;

namespace SemanticMergeAvalonia.Merge
{
    public interface IFileNavigator
    {
        void GoToDeclarationOnLeft(Declaration declaration);
        void GoToDeclarationOnRight(Declaration declaration);
    }
}
