// Stands in for the GUI library's item search: the items of a workspace or of a changeset's tree whose name holds a text, and how their paths read in the results.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.Tree;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Items
{
    public interface IItemSearchProvider
    {
        /// <summary>
        /// At most maxResults items whose name holds the text, ignoring case.
        /// </summary>
        List<PathSearchResult> Search(string text, int maxResults);
    }

    /// <summary>
    /// The files and directories on disk in a workspace; full paths are local paths.
    /// </summary>
    public class WorkspaceTreeSearchProvider : IItemSearchProvider
    {
        public WorkspaceTreeSearchProvider(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public List<PathSearchResult> Search(string text, int maxResults)
        {
            List<PathSearchResult> result = new List<PathSearchResult>();
            Search(mWkInfo.ClientPath, text, maxResults, result);
            return result;
        }

        static void Search(string directory, string text, int maxResults, List<PathSearchResult> result)
        {
            foreach (string entry in Directory.EnumerateFileSystemEntries(directory))
            {
                if (result.Count >= maxResults)
                    return;

                string name = Path.GetFileName(entry);
                if (name == WorkspaceMetadata.DIRECTORY)
                    continue;

                bool bIsDirectory = Directory.Exists(entry);

                if (name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    result.Add(new PathSearchResult { Name = name, FullPath = entry, IsDirectory = bIsDirectory });

                if (bIsDirectory)
                    Search(entry, text, maxResults, result);
            }
        }

        readonly WorkspaceInfo mWkInfo;
    }

    /// <summary>
    /// The items of a changeset's tree; full paths are repository paths ("/dir/file").
    /// </summary>
    public class SelectorContentSearchProvider : IItemSearchProvider
    {
        public SelectorContentSearchProvider(TreeContent treeContent)
        {
            mTreeContent = treeContent;
        }

        public List<PathSearchResult> Search(string text, int maxResults)
        {
            List<PathSearchResult> result = new List<PathSearchResult>();
            Search(mTreeContent.Root, string.Empty, text, maxResults, result);
            return result;
        }

        static void Search(
            TreeNode directory, string path, string text, int maxResults, List<PathSearchResult> result)
        {
            foreach (TreeNode child in directory.Children)
            {
                if (result.Count >= maxResults)
                    return;

                string childPath = path + "/" + child.Name;

                if (child.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    result.Add(new PathSearchResult
                    {
                        Name = child.Name, FullPath = childPath, IsDirectory = child.IsDirectory()
                    });

                if (child.IsDirectory())
                    Search(child, childPath, text, maxResults, result);
            }
        }

        readonly TreeContent mTreeContent;
    }

    /// <summary>
    /// A workspace item's path as it reads from the workspace root.
    /// </summary>
    public class WorkspaceSearchResultPathResolver : ISearchResultPathFormatter
    {
        public WorkspaceSearchResultPathResolver(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public string GetPath(PathSearchResult result)
        {
            return Workspaces.ToWorkspacePath(mWkInfo.ClientPath, result.FullPath);
        }

        readonly WorkspaceInfo mWkInfo;
    }

    /// <summary>
    /// A repository item's path as the repository names it.
    /// </summary>
    public class CmSearchResultPathResolver : ISearchResultPathFormatter
    {
        public string GetPath(PathSearchResult result)
        {
            return result.FullPath;
        }
    }
}
