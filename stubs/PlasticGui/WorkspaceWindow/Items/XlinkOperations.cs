// Stands in for the GUI library's creation and edition of xlinks: the workspace keeps each xlink
// (target repository, changeset, root, options, branch expansion rules) and its folder gets the
// target changeset's files below the root.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands.XLinkCmdImpl;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class XlinkOperations
    {
        public static void CreateXlink(
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            XlinkParams xlinkParams,
            IPendingChangesUpdater pendingChangesUpdater)
        {
            Run(workspaceWindow, itemsView, xlinkParams, pendingChangesUpdater, false);
        }

        public static void EditXlink(
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            XlinkParams xlinkParams,
            IPendingChangesUpdater pendingChangesUpdater)
        {
            Run(workspaceWindow, itemsView, xlinkParams, pendingChangesUpdater, true);
        }

        static void Run(
            IWorkspaceWindow workspaceWindow,
            IItemsRefreshableView itemsView,
            XlinkParams xlinkParams,
            IPendingChangesUpdater pendingChangesUpdater,
            bool bIsEdition)
        {
            ItemOperationRunner.Run(
                workspaceWindow, itemsView, null,
                () => Save(xlinkParams, bIsEdition),
                new List<string> { xlinkParams.path }, pendingChangesUpdater, null);
        }

        static void Save(XlinkParams xlinkParams, bool bIsEdition)
        {
            WorkspaceInfo wkInfo = xlinkParams.wkInfo;
            WorkspaceMetadata metadata = Workspaces.GetMetadata(wkInfo);
            string path = Workspaces.ToWorkspacePath(wkInfo.ClientPath, xlinkParams.path);

            XlinkData xlink = metadata.Xlinks.Find(x => x.Path == path);

            if (xlink == null && bIsEdition)
                throw new Codice.Client.Common.CmClientException("{0} is not an xlink.", path);

            if (xlink != null && !bIsEdition)
                throw new Codice.Client.Common.CmClientException("{0} is an xlink already.", path);

            if (!bIsEdition && (Directory.Exists(xlinkParams.path) || File.Exists(xlinkParams.path)))
                throw new Codice.Client.Common.CmClientException("{0} exists already.", xlinkParams.path);

            if (xlink == null)
            {
                xlink = new XlinkData { Path = path };
                metadata.Xlinks.Add(xlink);
            }

            RepositorySpec target = xlinkParams.csetSpec.repSpec;
            SortedDictionary<string, string> tree;
            if (!Store.Load(target).Trees.TryGetValue(xlinkParams.csetSpec.csNumber, out tree))
                throw new Codice.Client.Common.CmClientException(
                    "The changeset {0} does not exist.", xlinkParams.csetSpec.csNumber);

            xlink.Server = target.Server;
            xlink.Repository = target.Name;
            xlink.ChangesetId = xlinkParams.csetSpec.csNumber;
            xlink.Root = xlinkParams.rootPath;
            xlink.Writable = xlinkParams.bWritable;
            xlink.RelativeServer = xlinkParams.bRelativeServer;
            xlink.ExpansionRules = (xlinkParams.expansionRules ?? new List<ExpansionRuleData>())
                .ToDictionary(r => r.SourceBranch.GUID.ToString(), r => r.DestinationBranch.GUID.ToString());

            // an edited xlink loads its new changeset alone
            if (bIsEdition && Directory.Exists(xlinkParams.path))
                Directory.Delete(xlinkParams.path, true);

            LoadFiles(target, tree, xlink.Root, xlinkParams.path);

            metadata.Save(wkInfo.ClientPath);
        }

        static void LoadFiles(
            RepositorySpec target, SortedDictionary<string, string> tree, string root, string localPath)
        {
            string prefix = root == "/" ? "/" : root.TrimEnd('/') + "/";

            Directory.CreateDirectory(localPath);

            foreach (KeyValuePair<string, string> file in tree)
            {
                if (!file.Key.StartsWith(prefix, System.StringComparison.Ordinal))
                    continue;

                string filePath = Workspaces.ToLocalPath(localPath, file.Key.Substring(prefix.Length - 1));
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllBytes(filePath, Store.GetBlob(target, file.Value));
            }
        }
    }
}
