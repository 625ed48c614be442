/*
 * Three ways to set the current conflict: directly from a Conflict, from a contributor and a line,
 * or from a line in the result.
 */
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Model;

namespace SemanticMergeAvalonia.ToolBar
{
    public interface ICurrentConflictUpdater
    {
        void SetCurrentConflict(Conflict conflict);
        void SetCurrentConflictFromContributors(Contributor contributor, int line);
        void SetCurrentConflictFromResult(int line);
    }
}
