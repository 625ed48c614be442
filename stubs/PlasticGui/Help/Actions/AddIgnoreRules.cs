// Stands in for the GUI library's help actions that add a well-known set of ignore rules to the
// workspace's ignore.conf, then refresh the view.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.Help.Actions
{
    public static class AddIgnoreRules
    {
        public static void ForUnity(WorkspaceInfo wkInfo, IRefreshableView view)
        {
            Add(wkInfo, view, new[] { "Library", "Temp", "Obj", "Build", "Builds", "Logs", "UserSettings", "*.csproj", "*.sln" });
        }

        public static void ForVisualStudio(WorkspaceInfo wkInfo, IRefreshableView view)
        {
            Add(wkInfo, view, new[] { "bin", "obj", ".vs", "*.user", "*.suo", "*.cache", "packages" });
        }

        // Rules the file already has are not written twice.
        static void Add(WorkspaceInfo wkInfo, IRefreshableView view, string[] rules)
        {
            string file = Path.Combine(wkInfo.ClientPath, "ignore.conf");

            List<string> existing = File.Exists(file) ?
                File.ReadAllLines(file).Select(l => l.Trim()).ToList() : new List<string>();

            File.AppendAllLines(file, rules.Where(r => !existing.Contains(r)));

            view.Refresh();
        }
    }
}
