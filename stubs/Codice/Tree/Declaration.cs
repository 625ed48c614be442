// Stands in for the semantic engine's declaration tree: a file split into nested declarations, each owning the lines it spans (its header and footer lines around its children).
using System.Collections.Generic;
using System.Text;

namespace Codice.Tree
{
    public class LocationSpan
    {
        /// <summary>1-based, inclusive.</summary>
        public int StartLine;
        public int EndLine;
    }

    public class Declaration
    {
        public string Type;
        public string Name;
        public LocationSpan LocationSpan = new LocationSpan();
        public Declaration Parent;
        public List<Declaration> Children = new List<Declaration>();

        /// <summary>Lines before the first child (all the lines of a declaration with no children).</summary>
        public List<string> HeaderLines = new List<string>();
        /// <summary>Lines after the last child.</summary>
        public List<string> FooterLines = new List<string>();

        public string Key { get { return Type + " " + Name; } }

        public string FullName
        {
            get
            {
                if (Parent == null || Parent.Parent == null)
                    return Name;
                return Parent.FullName + "." + Name;
            }
        }

        /// <summary>The text of the declaration without its children's.</summary>
        public string OwnText
        {
            get { return string.Concat(HeaderLines) + string.Concat(FooterLines); }
        }

        public string GetText()
        {
            StringBuilder result = new StringBuilder();
            AppendText(result);
            return result.ToString();
        }

        public IEnumerable<Declaration> GetDescendants()
        {
            foreach (Declaration child in Children)
            {
                yield return child;
                foreach (Declaration descendant in child.GetDescendants())
                    yield return descendant;
            }
        }

        public bool IsDescendantOf(Declaration declaration)
        {
            for (Declaration parent = Parent; parent != null; parent = parent.Parent)
                if (parent == declaration)
                    return true;
            return false;
        }

        public override string ToString()
        {
            return Key;
        }

        void AppendText(StringBuilder result)
        {
            foreach (string line in HeaderLines)
                result.Append(line);
            foreach (Declaration child in Children)
                child.AppendText(result);
            foreach (string line in FooterLines)
                result.Append(line);
        }
    }
}
