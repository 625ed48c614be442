/*
 * Applies an action to one conflict; optional rename strings pass as params, possibly none.
 */
using Codice.CM.SemanticMerge;

namespace SemanticMergeAvalonia.Merge
{
    interface IConflictResolver
    {
        void ResolveConflict(
            Conflict conflict,
            ResolveConflictAction action,
            params string[] renameParams);
    }
}
