// Stands in for the GUI library's text of the chosen items' paths for the clipboard: one a line, full or relative to the workspace.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Codice.Client.Common;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticGui.WorkspaceWindow
{
    public static class GetFilePathList
    {
        public static string FromMergeChangeInfos(
            List<MergeChangeInfo> changes, bool relativePath, string wkPath)
        {
            List<string> result = new List<string>();
            foreach (MergeChangeInfo change in changes)
            {
                string fullPath = WorkspacePath.GetWorkspacePathFromCmPath(
                    wkPath, change.GetPath(), Path.DirectorySeparatorChar);
                result.Add(relativePath ?
                    WorkspacePath.GetWorkspaceRelativePath(wkPath, fullPath) : fullPath);
            }
            return string.Join(Environment.NewLine, result);
        }

        public static string FromSelectedPaths(List<string> paths, bool relativePath, string wkPath)
        {
            return string.Join(Environment.NewLine, paths.Select(p => relativePath ?
                WorkspacePath.GetWorkspaceRelativePath(wkPath, p) : p));
        }
    }
}
