// Stand-in for the client library's platform helpers: the path a symbolic link points to.
using System.IO;

namespace Codice.Client.Common
{
    public static class Platform
    {
        public static string GetPath(string path)
        {
            FileSystemInfo target = new FileInfo(path).ResolveLinkTarget(true);
            return target == null ? path : target.FullName;
        }

        // the path with its nearest linked folder replaced by the folder it points to
        public static string GetSymLinkPath(string path)
        {
            for (DirectoryInfo dir = new DirectoryInfo(path).Parent; dir != null; dir = dir.Parent)
            {
                if (dir.LinkTarget == null)
                    continue;

                return Path.Combine(GetPath(dir.FullName), Path.GetRelativePath(dir.FullName, path));
            }

            return path;
        }
    }
}
