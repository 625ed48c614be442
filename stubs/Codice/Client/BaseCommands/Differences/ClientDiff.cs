// Stand-in for the client library's difference of a diff list: a file difference with the mount
// it belongs to.
using Codice.CM.Common.Mount;
using PlasticGui.WorkspaceWindow.Diff;

namespace Codice.Client.BaseCommands.Differences
{
    public class ClientDiff
    {
        public MountPointWithPath Mount { get; private set; }
        public FileDifference Diff { get; private set; }

        public ClientDiff(MountPointWithPath mount, FileDifference diff)
        {
            Mount = mount;
            Diff = diff;
        }
    }
}
