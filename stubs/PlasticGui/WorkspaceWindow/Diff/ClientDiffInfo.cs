// Stands in for the GUI library's row of a diff tree: a file difference with the mount it belongs to.
using System.Collections.Generic;

using Codice.CM.Common.Mount;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class ClientDiffInfo : IPlasticTreeNode
    {
        public DiffWithMount DiffWithMount { get; private set; }

        public ClientDiffInfo(MountPointWithPath mount, FileDifference difference)
        {
            DiffWithMount = new DiffWithMount(mount, difference);
        }

        // A row of a flat list: no children, no parent.
        public List<IPlasticTreeNode> GetChildren()
        {
            return new List<IPlasticTreeNode>();
        }

        public IPlasticTreeNode GetParent()
        {
            return null;
        }
    }

    public class DiffWithMount
    {
        public MountPointWithPath Mount { get; private set; }
        public FileDifference Difference { get; private set; }

        public DiffWithMount(MountPointWithPath mount, FileDifference difference)
        {
            Mount = mount;
            Difference = difference;
        }
    }
}
