// Stands in for the semantic engine's explanation of a moved/moved conflict: where each side moved the declaration.
namespace Codice.CM.SemanticMerge
{
    public class MoveMoveExplanation
    {
        public string SrcContainer;
        public string DstContainer;
    }
}
