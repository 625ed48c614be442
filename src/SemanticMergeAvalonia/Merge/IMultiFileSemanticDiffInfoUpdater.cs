using Codice.CM.SemanticMerge;

namespace SemanticMergeAvalonia.Merge
{
    /// <summary>
    /// Keeps the semantic differences of the files of a multi-file diff, so a diff viewer can read
    /// and refresh them while it moves from one file to another.
    /// </summary>
    public interface IMultiFileSemanticDiffInfoUpdater
    {
        SemanticDiffInfo GetSemanticDiffInfo();
        void UpdateSemanticDiffInfo(SemanticDiffInfo semanticDiffInfo);
    }
}
