// Stands in for the GUI library's opening of repository revisions: each file's content is written to a temporary file that the desktop's default program, a chosen one or an external tool opens.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using PlasticGui.WorkspaceWindow.ExternalTools;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Open
{
    public static class OpenRevisionOperation
    {
        public static void Open(List<RepositorySpec> repSpecs, List<TreeNode> nodes)
        {
            OpenOperation.Open(WriteRevisions(repSpecs, nodes));
        }

        public static void OpenWith(
            List<RepositorySpec> repSpecs, string exePath, List<TreeNode> nodes, string args = null)
        {
            OpenOperation.OpenWith(exePath, WriteRevisions(repSpecs, nodes), args);
        }

        public static void OpenRevision(RepositorySpec repSpec, TreeNode node)
        {
            Open(new List<RepositorySpec> { repSpec }, new List<TreeNode> { node });
        }

        public static void LaunchExternalToolOnRevisions(
            List<RepositorySpec> repSpecs, string wkPath, List<TreeNode> nodes, ExternalTool tool)
        {
            List<string> files = WriteRevisions(repSpecs, nodes);

            for (int i = 0; i < files.Count; i++)
                LaunchExternalToolOperation.Run(tool, files[i], repSpecs[i].ToString(), wkPath);
        }

        /// <summary>
        /// Directories have no content to write and are left out.
        /// </summary>
        static List<string> WriteRevisions(List<RepositorySpec> repSpecs, List<TreeNode> nodes)
        {
            List<string> result = new List<string>();

            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].IsDirectory())
                    continue;

                string directory = Path.Combine(
                    Path.GetTempPath(), "revision-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(directory);

                string file = Path.Combine(directory, nodes[i].Name);
                File.WriteAllBytes(file, Store.GetBlob(repSpecs[i], nodes[i].RevInfo.Hash));
                result.Add(file);
            }

            return result;
        }
    }
}
