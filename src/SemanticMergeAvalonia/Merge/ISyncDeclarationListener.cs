/*
 * Callback for a click on a sync declaration, carrying the SyncDeclarationFrom value and a line
 * number.
 */
using Codice.CM.SemanticMerge.Gui.Model.Sync;

namespace SemanticMergeAvalonia.Merge
{
    interface ISyncDeclarationListener
    {
        void OnSyncDeclarationClicked(
            SyncDeclarationFrom syncDeclarationFrom,
            int line);
    }
}
