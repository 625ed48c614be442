// Stand-in for the GUI library's external tools: the user's own programs, listed in
// externaltools.conf of the user config folder, that the menus run on the selected objects.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.ExternalTools
{
    public class ExternalTool
    {
        [Flags]
        public enum ExternalToolTarget
        {
            Items = 1,
            Files = 2,
            FilesAndDirectories = 4,
            ChangeInPendingChanges = 8,
            Branch = 16,
            Branches = 32,
            Changesets = 64,
            SelectedChangesets = 128,
            Labels = 256,
            Group = 512
        }

        public string Name { get; set; }
        public ExternalToolTarget Target { get; set; }
        public string Command { get; set; }
        public string Arguments { get; set; }
    }

    public interface IExternalToolsMenuOperations
    {
        void LaunchExternalTool(ExternalTool tool);
        WorkspaceInfo GetWorkspaceInfo();
        ExternalTool.ExternalToolTarget GetExternalToolTarget();
    }

    public static class LoadExternalTools
    {
        /// <summary>
        /// One tool a line: "target | name | command | arguments", where target is a name of
        /// ExternalToolTarget (several joined by commas); lines starting with # are comments.
        /// The arguments may use @object, @repository and @wkpath.
        /// </summary>
        public static List<ExternalTool> GetAllConfiguredExternalTools(
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            ExternalTool.ExternalToolTarget target,
            bool bIncludeDisabled)
        {
            string file = UserConfigFolder.GetConfigFile(CONFIG_FILE);

            if (!File.Exists(file))
                return new List<ExternalTool>();

            List<ExternalTool> result = new List<ExternalTool>();

            foreach (string line in File.ReadAllLines(file))
            {
                ExternalTool tool = Parse(line);

                if (tool != null && (tool.Target & target) != 0)
                    result.Add(tool);
            }

            return result;
        }

        static ExternalTool Parse(string line)
        {
            if (line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                return null;

            string[] fields = line.Split('|').Select(f => f.Trim()).ToArray();
            ExternalTool.ExternalToolTarget target;

            if (fields.Length < 3 || !Enum.TryParse(fields[0], true, out target))
                return null;

            return new ExternalTool
            {
                Target = target,
                Name = fields[1],
                Command = fields[2],
                Arguments = fields.Length > 3 ? fields[3] : "@object"
            };
        }

        const string CONFIG_FILE = "externaltools.conf";
    }

    public static class LaunchExternalToolOperation
    {
        /// <summary>
        /// Starts the tool on one object; false (and the error shown) when it can't be started.
        /// </summary>
        public static bool Run(ExternalTool tool, string objectName, string repSpec, string wkPath)
        {
            string arguments = tool.Arguments
                .Replace("@object", Quote(objectName))
                .Replace("@repository", Quote(repSpec))
                .Replace("@wkpath", Quote(wkPath));

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(tool.Command, arguments);
                startInfo.UseShellExecute = false;

                if (!string.IsNullOrEmpty(wkPath) && Directory.Exists(wkPath))
                    startInfo.WorkingDirectory = wkPath;

                Process.Start(startInfo);
                return true;
            }
            catch (Exception ex)
            {
                GuiMessage.ShowError(tool.Name, ex.Message);
                return false;
            }
        }

        static string Quote(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }
    }
}
