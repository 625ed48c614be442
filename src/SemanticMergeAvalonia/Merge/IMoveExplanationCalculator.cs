/*
 * Computes a MoveMoveExplanation for a given MovedMovedConflict and returns it to the caller.
 */
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Model;

namespace SemanticMergeAvalonia.Merge
{
    interface IMoveExplanationCalculator
    {
        MoveMoveExplanation GetMoveMoveExplanation(
            MovedMovedConflict conflict);
    }
}
