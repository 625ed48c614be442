// Stand-in for the client library's path helpers between local paths and workspace ("cm") paths.
using System.IO;

namespace Codice.Client.Common
{
    public static class WorkspacePath
    {
        public static string GetWorkspacePathFromCmPath(string wkPath, string cmPath, char separator)
        {
            string relative = cmPath.TrimStart('/').Replace('/', separator);
            return string.IsNullOrEmpty(relative)
                ? wkPath
                : wkPath.TrimEnd(separator) + separator + relative;
        }

        public static string ClientToCM(string path, string wkPath)
        {
            return StandInServer.Workspaces.ToWorkspacePath(wkPath, path);
        }

        // A workspace path ("/dir/file") under the workspace folder.
        public static string ConcatWorkspacePath(string wkPath, string workspacePath)
        {
            return StandInServer.Workspaces.ToLocalPath(wkPath, workspacePath);
        }

        public static string GetWorkspaceRelativePath(string wkPath, string path)
        {
            return Path.GetRelativePath(wkPath, path);
        }

        // the folder of an item, with the item's own name given back
        public static string GetWorkspaceItemDirectory(string path, string wkPath, ref string name)
        {
            string fullPath = Path.GetFullPath(path.TrimEnd(Path.DirectorySeparatorChar));
            name = Path.GetFileName(fullPath);
            return Path.GetDirectoryName(fullPath);
        }

        public static string ToCMFormat(string path)
        {
            return path.Replace('\\', '/');
        }
    }
}
