// Stands in for the GUI library's changelist a pending changes tree node belongs to.
namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public static class GetChangelistAncestor
    {
        // null when the node is in no changelist (or the tree shows none)
        public static ChangelistNode ForNode(IPlasticTreeNode node)
        {
            while (node != null)
            {
                ChangelistNode changelist = node as ChangelistNode;
                if (changelist != null)
                    return changelist;

                node = node.GetParent();
            }

            return null;
        }
    }
}
