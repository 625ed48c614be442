// Stand-in for the GUI library's cut and paste of workspace items: the items cut and not yet
// pasted, drawn faded in the workspace explorer, are moved into the folder pasted on.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Items
{
    /// <summary>
    /// Keeps one static, locked set of cut paths that Cut replaces; Paste empties it, then via
    /// ItemOperationRunner moves each item into the destination folder under its own name, a folder
    /// file by file before its source tree is deleted.
    /// </summary>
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

        public static void ClearCut()
        {
            lock (mCutPaths)
                mCutPaths.Clear();
        }

        public static bool IsPathCut(string path)
        {
            lock (mCutPaths)
                return mCutPaths.Contains(path);
        }

        public static void Paste(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            string destinationPath,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater)
        {
            List<string> sources;
            lock (mCutPaths)
            {
                sources = mCutPaths.ToList();
                mCutPaths.Clear();
            }

            List<string> destinations = sources
                .Select(s => Path.Combine(destinationPath, Path.GetFileName(s))).ToList();

            ItemOperationRunner.Run(
                workspaceWindow, itemsView, progressControls,
                () =>
                {
                    for (int i = 0; i < sources.Count; i++)
                        MoveItem(wkInfo, sources[i], destinations[i]);
                },
                destinations, pendingChangesUpdater, null);
        }

        // A folder moves file by file, so each controlled file keeps its move as a pending change.
        internal static void MoveItem(WorkspaceInfo wkInfo, string src, string dst)
        {
            if (!Directory.Exists(src))
            {
                Workspaces.Move(wkInfo, src, dst);
                return;
            }

            foreach (string file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
                Workspaces.Move(wkInfo, file, Path.Combine(dst, Path.GetRelativePath(src, file)));

            Directory.CreateDirectory(dst);
            Directory.Delete(src, true);
        }

        static readonly HashSet<string> mCutPaths = new HashSet<string>();
    }
}
