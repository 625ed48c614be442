/*
 * For a contributor, Match links a source Difference to a target Difference; UnMatch takes a
 * DiffChanged to separate them.
 */
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Model;

namespace SemanticMergeAvalonia.Merge
{
    interface IDiffMatcher
    {
        void Match(Contributor contributor, Difference source, Difference target);
        void UnMatch(Contributor contributor, DiffChanged diff);
    }
}
