/*
 * Updates a file based on the conflict container passed in as the current conflict.
 */
using Codice.CM.SemanticMerge.Gui.Model;

namespace SemanticMergeAvalonia.Merge
{
    public interface IMultiFileUpdater
    {
        void UpdateFile(ConflictContainer currentConflict);
    }
}
