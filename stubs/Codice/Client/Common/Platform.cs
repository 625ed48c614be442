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
    }
}
