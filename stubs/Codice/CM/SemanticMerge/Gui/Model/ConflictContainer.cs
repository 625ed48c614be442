// Stands in for the semantic tool's view model pieces the window interfaces name: a conflict with its file, the declaration ranges of the current conflict, a toolbar option with its explanation.
using Codice.Tree;

using XDiffGui.Semantic;

namespace Codice.CM.SemanticMerge.Gui.Model
{
    public class ConflictContainer
    {
        public Conflict Conflict;
        public string FileName;
    }

    public class CurrentConflictContributorDeclarationRanges
    {
        public DeclarationRange Src;
        public DeclarationRange Base;
        public DeclarationRange Dst;
    }

    public class GUIOption
    {
        public string Name;
        public string Explanation;
    }
}
