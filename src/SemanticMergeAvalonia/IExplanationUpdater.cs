/*
 * Updates an explanation for a given GUIOption and, through a separate call, restores it.
 */
using Codice.CM.SemanticMerge.Gui.Model;

namespace SemanticMergeAvalonia
{
    interface IExplanationUpdater
    {
        void UpdateExplanation(GUIOption sender);

        void RestoreExplanation();
    }
}
