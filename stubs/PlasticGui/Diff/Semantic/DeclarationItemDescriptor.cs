// Stands in for the GUI library's link from a semantic declaration to the diff list item of its file: the root declaration names the file.
using Codice.Tree;

namespace PlasticGui.Diff.Semantic
{
    public static class DeclarationItemDescriptor
    {
        public static DiffViewEntryDescriptor GetEntryDescriptor(Declaration declaration)
        {
            Declaration root = declaration;
            while (root.Parent != null)
                root = root.Parent;

            return new DiffViewEntryDescriptor(
                StandInServer.Revisions.GetItemId(root.Name), root.Name);
        }
    }
}
