// Stand-in for the client library's mount point: a repository loaded at a path of a workspace
// ("/" for the workspace's own repository).
namespace Codice.CM.Common.Mount
{
    public class MountPoint
    {
        public RepositorySpec RepSpec { get; private set; }
        public string Path { get; private set; }

        public MountPoint(RepositorySpec repSpec, string path)
        {
            RepSpec = repSpec;
            Path = path;
        }

        public override bool Equals(object obj)
        {
            MountPoint other = obj as MountPoint;
            return other != null && Equals(RepSpec, other.RepSpec) && Path == other.Path;
        }

        public override int GetHashCode()
        {
            return (Path ?? string.Empty).GetHashCode();
        }
    }
}
