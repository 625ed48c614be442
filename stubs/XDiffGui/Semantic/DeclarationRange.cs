// Stands in for the diff library's line range of a declaration in a text pane.
namespace XDiffGui.Semantic
{
    public class DeclarationRange
    {
        public int StartLine;
        public int EndLine;
    }
}
