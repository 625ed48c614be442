// Stands in for the GUI library's names of checkable tree nodes (the item's path), used when
// their check boxes are toggled.
using System;

using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui.WorkspaceWindow
{
    public static class BuildGetNodeNameFunction
    {
        public static Func<IPlasticTreeNode, string> ForPendingChangeInfo()
        {
            return node =>
            {
                PendingChangeInfo change = node as PendingChangeInfo;
                return change != null ? change.ChangeInfo.Path : node.ToString();
            };
        }

        public static Func<IPlasticTreeNode, string> ForMergeChangeInfo()
        {
            return node =>
            {
                MergeChangeInfo change = node as MergeChangeInfo;
                return change != null ? change.GetPath() : node.ToString();
            };
        }
    }
}
