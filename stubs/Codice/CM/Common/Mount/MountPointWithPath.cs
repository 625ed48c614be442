// Stands in for the client library's mount point with its repository path: where an item's repository is loaded in the workspace.
namespace Codice.CM.Common.Mount
{
    public class MountPointWithPath
    {
        public MountPoint Mount { get; private set; }
        public RepositorySpec RepSpec { get { return Mount.RepSpec; } }
        public MountPointId Id { get; private set; }

        public MountPointWithPath(MountPoint mount)
        {
            Mount = mount;
            Id = new MountPointId(mount.RepSpec, mount.Path);
        }

        /// <summary>
        /// A repository path of this mount as a path of the workspace's tree.
        /// </summary>
        public string GetFullCmPath(string path)
        {
            if (Mount.Path == "/" || string.IsNullOrEmpty(Mount.Path))
                return path;
            return Mount.Path.TrimEnd('/') + path;
        }
    }

    public class MountPointId
    {
        public MountPointId(RepositorySpec repSpec, string path)
        {
            mRepSpec = repSpec;
            mPath = path;
        }

        public override bool Equals(object obj)
        {
            MountPointId other = obj as MountPointId;
            return other != null && Equals(mRepSpec, other.mRepSpec) && mPath == other.mPath;
        }

        public override int GetHashCode()
        {
            return (mPath ?? string.Empty).GetHashCode();
        }

        readonly RepositorySpec mRepSpec;
        readonly string mPath;
    }
}
