// Stands in for the GUI library's change of the revision type (text or binary) of workspace
// files, kept in the workspace and carried by their next revisions.
using System.Collections.Generic;

using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class ChangeRevisionTypeOperation
    {
        public static void Run(
            WorkspaceInfo wkInfo,
            IItemsRefreshableView itemsView,
            IProgressControls progressControls,
            EnumRevisionType revisionType,
            List<string> paths)
        {
            ItemOperationRunner.Run(
                null, itemsView, progressControls,
                () =>
                {
                    WorkspaceMetadata metadata = Workspaces.GetMetadata(wkInfo);

                    foreach (string localPath in paths)
                    {
                        string path = Workspaces.ToWorkspacePath(wkInfo.ClientPath, localPath);

                        metadata.BinaryFiles.Remove(path);

                        if (revisionType == EnumRevisionType.enBinaryFile)
                            metadata.BinaryFiles.Add(path);
                    }

                    metadata.Save(wkInfo.ClientPath);
                },
                paths, null, null);
        }
    }
}
