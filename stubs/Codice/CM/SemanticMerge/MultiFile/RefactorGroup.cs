// Stands in for the semantic library's group of related refactors found across the files of a diff.
namespace Codice.CM.SemanticMerge.MultiFile
{
    public class RefactorGroup
    {
    }
}
