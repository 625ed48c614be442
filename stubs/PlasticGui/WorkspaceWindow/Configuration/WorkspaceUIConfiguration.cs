// Stand-in for the GUI library's per-workspace view settings (display filters of the query views
// and the saved filters), kept as JSON in the workspace's metadata folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

using Codice.CM.Common;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.Client.BaseCommands.LayoutFilters;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Configuration
{
    public class DisplayFilters
    {
        public DateFilter DateFilter { get; set; }
        public BranchFilter BranchFilter { get; set; }
        public UserFilter UserFilter { get; set; }
    }

    public class WorkspaceUIConfiguration
    {
        public DisplayFilters BranchesViewFilters { get; set; } = new DisplayFilters();
        public DisplayFilters ChangesetsViewFilters { get; set; } = new DisplayFilters();
        public DisplayFilters LabelsViewFilters { get; set; } = new DisplayFilters();
        public DisplayFilters ShelvesViewFilters { get; set; } = new DisplayFilters();
        public DisplayFilters AttributesViewFilters { get; set; } = new DisplayFilters();
        public DisplayFilters MergeRequestsViewFilters { get; set; } = new DisplayFilters();
        public List<BranchFilter> BranchFilters { get; set; } = new List<BranchFilter>();
        public List<UserFilter> UserFilters { get; set; } = new List<UserFilter>();
        public DisplayOptions DisplayOptions { get; set; } = new DisplayOptions();
        public List<Rule> Rules { get; set; } = new List<Rule>();

        public static WorkspaceUIConfiguration Get(WorkspaceInfo wkInfo)
        {
            string file = GetFile(wkInfo);

            if (!File.Exists(file))
            {
                // a new workspace lists its user's own shelves, as a reset of the shelves filters does
                WorkspaceUIConfiguration result = new WorkspaceUIConfiguration();
                result.ShelvesViewFilters.UserFilter = new UserFilter(
                    new List<SEID> { new SEID(ClientConfiguration.GetUser()) },
                    PlasticLocalization.GetString(PlasticLocalization.Name.CurrentUserFilterName));
                return result;
            }

            return JsonSerializer.Deserialize<WorkspaceUIConfiguration>(File.ReadAllText(file));
        }

        public void Save(WorkspaceInfo wkInfo)
        {
            File.WriteAllText(GetFile(wkInfo), JsonSerializer.Serialize(this));
        }

        static string GetFile(WorkspaceInfo wkInfo)
        {
            return Path.Combine(wkInfo.ClientPath, WorkspaceMetadata.DIRECTORY, "workspaceui.conf");
        }
    }
}
