// Stands in for the GUI library's entries a check box click in the merge view reaches: the clicked entries, and every entry of a clicked category.
using System.Collections.Generic;

using Codice.Client.BaseCommands.Merge;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class GetRelatedChanges
    {
        public static List<IPlasticTreeNode> ForNodes(MergeChangesTree tree, List<IPlasticTreeNode> nodes)
        {
            List<IPlasticTreeNode> result = new List<IPlasticTreeNode>();
            foreach (IPlasticTreeNode node in nodes)
            {
                if (!result.Contains(node))
                    result.Add(node);

                MergeChangesCategory category = node as MergeChangesCategory;
                if (category == null)
                    continue;

                foreach (MergeChangeInfo change in category.Changes)
                    if (!result.Contains(change))
                        result.Add(change);
            }
            return result;
        }
    }
}
