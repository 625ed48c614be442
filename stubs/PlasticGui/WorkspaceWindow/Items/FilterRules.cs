// Stands in for the GUI library's files filter rules: the patterns made from selected paths, the user's confirmed choice, and their writing to the workspace's ignore.conf, cloaked.conf or hidden_changes.conf.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class FilterRulesConfirmationData
    {
        public string[] Rules { get; private set; }

        /// <summary>
        /// The rules leave the list instead of joining it.
        /// </summary>
        public bool IsRemove { get; private set; }

        public FilterRulesConfirmationData(string[] rules, bool bIsRemove)
        {
            Rules = rules;
            IsRemove = bIsRemove;
        }
    }

    public static class FilterRulesGenerator
    {
        /// <summary>
        /// By name "file.txt", by extension "*.txt" (paths with no extension give none), by full
        /// path "/dir/file.txt" from the workspace root; each rule once.
        /// </summary>
        public static string[] GenerateRules(
            List<string> paths, string wkPath, FilterActions action, FilterOperationType operation)
        {
            List<string> result = new List<string>();

            foreach (string path in paths)
            {
                string rule = GenerateRule(path, wkPath, action);

                if (!string.IsNullOrEmpty(rule) && !result.Contains(rule))
                    result.Add(rule);
            }

            return result.ToArray();
        }

        static string GenerateRule(string path, string wkPath, FilterActions action)
        {
            string trimmed = path.TrimEnd('/', Path.DirectorySeparatorChar);

            switch (action)
            {
                case FilterActions.ByName:
                    return Path.GetFileName(trimmed);
                case FilterActions.ByExtension:
                    string extension = Path.GetExtension(trimmed);
                    return extension.Length == 0 ? null : "*" + extension;
                default:
                    return ToWorkspacePath(trimmed, wkPath);
            }
        }

        /// <summary>
        /// A path already from the workspace root (the repository browser's) stays as it is.
        /// </summary>
        static string ToWorkspacePath(string path, string wkPath)
        {
            string root = Path.GetFullPath(wkPath).TrimEnd(Path.DirectorySeparatorChar);

            if (!path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                return path;

            return path.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
        }
    }

    public static class AddFilesFilterPatternsOperation
    {
        /// <summary>
        /// Nothing happens when the user cancelled the confirmation (null data).
        /// </summary>
        public static void Run(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            FilterTypes type,
            FilterOperationType operation,
            FilterRulesConfirmationData confirmationData,
            IPendingChangesUpdater pendingChangesUpdater)
        {
            if (confirmationData == null || confirmationData.Rules.Length == 0)
                return;

            string file = Path.Combine(wkInfo.ClientPath, GetFileName(type));

            List<string> rules = File.Exists(file) ?
                File.ReadAllLines(file).ToList() : new List<string>();

            foreach (string rule in confirmationData.Rules)
            {
                if (confirmationData.IsRemove)
                    rules.RemoveAll(r => r.Trim() == rule);
                else if (!rules.Any(r => r.Trim() == rule))
                    rules.Add(rule);
            }

            File.WriteAllLines(file, rules);

            workspaceWindow.RefreshView(ViewType.ItemsView);

            if (pendingChangesUpdater != null)
                pendingChangesUpdater.Update(DateTime.Now);
        }

        static string GetFileName(FilterTypes type)
        {
            switch (type)
            {
                case FilterTypes.Ignored:
                    return "ignore.conf";
                case FilterTypes.Cloaked:
                    return "cloaked.conf";
                default:
                    return "hidden_changes.conf";
            }
        }
    }
}
