// Stand-in for the GUI library's cut and paste of workspace items: the items cut and not yet
// pasted, drawn faded in the workspace explorer.
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class MoveOperation
    {
        public static void Cut(IEnumerable<string> paths)
        {
            lock (mCutPaths)
            {
                mCutPaths.Clear();
                mCutPaths.UnionWith(paths);
            }
        }

        public static bool IsPathCut(string path)
        {
            lock (mCutPaths)
                return mCutPaths.Contains(path);
        }

        static readonly HashSet<string> mCutPaths = new HashSet<string>();
    }
}
