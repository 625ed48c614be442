/*
 * Sets the current conflict together with its contributor declaration ranges and the declaration
 * range in the result.
 */
using Codice.CM.SemanticMerge.Gui.Model;

namespace SemanticMergeAvalonia.Merge
{
    interface IConflictsNavigator
    {
        void SetCurrentConflict(
            ConflictContainer conflict,
            CurrentConflictContributorDeclarationRanges contributorRanges,
            XDiffGui.Semantic.DeclarationRange resultRange);
    }
}
