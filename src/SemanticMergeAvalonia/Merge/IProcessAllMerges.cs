/*
 * Single parameterless entry point that processes all merges.
 */
namespace SemanticMergeAvalonia.Merge
{
    public interface IProcessAllMerges
    {
        void ProcessAllMerges();
    }
}
