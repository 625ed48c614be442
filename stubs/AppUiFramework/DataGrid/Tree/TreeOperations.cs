// Stands in for the UI framework's tree helpers: the expand rule that opens every node.
using System;

using PlasticGui;

namespace AppUiFramework.DataGrid.Tree
{
    public static class TreeOperations
    {
        public static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandAllFunction()
        {
            return (tree, node) => true;
        }
    }
}
