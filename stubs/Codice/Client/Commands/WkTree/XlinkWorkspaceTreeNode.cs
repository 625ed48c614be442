// Stands in for the client library's xlink of a controlled workspace folder.
using Codice.Client.BaseCommands.XLinkCmdImpl;

namespace Codice.Client.Commands.WkTree
{
    public static class XlinkWorkspaceTreeNode
    {
        // null when the node is no xlink
        public static Xlink GetXlink(WorkspaceTreeNode node)
        {
            return node == null ? null : node.Xlink;
        }
    }
}
