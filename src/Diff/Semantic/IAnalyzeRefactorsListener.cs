/*
 * Listener contract: one call starts refactor analysis, another receives the list of refactor
 * groups to toggle.
 */
using System.Collections.Generic;

using Codice.CM.SemanticMerge.MultiFile;

namespace PlasticAvalonia.Diff.Semantic
{
    interface IAnalyzeRefactorsListener
    {
        void AnalyzeRefactors();
        void ToggleRefactors(List<RefactorGroup> refactorGroups);
    }
}
