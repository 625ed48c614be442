// Stands in for the GUI library's sidebar settings: the view each workspace was last left on,
// kept in plasticgui.conf.
using System;
using System.Linq;

namespace PlasticGui.WorkspaceWindow
{
    public static class SidebarSettings
    {
        // A workspace never opened before starts on its items.
        public static ViewType GetLoadedView(string configFile, Guid workspaceId)
        {
            WorkspaceLoadedView entry = PlasticGuiConfig.Get().Configuration.LoadedViews
                .FirstOrDefault(v => v.WorkspaceId == workspaceId);

            return entry == null ? ViewType.ItemsView : entry.View;
        }

        public static void SaveLoadedView(string configFile, Guid workspaceId, ViewType viewType)
        {
            PlasticGuiConfig config = PlasticGuiConfig.Get();

            config.Configuration.LoadedViews.RemoveAll(v => v.WorkspaceId == workspaceId);
            config.Configuration.LoadedViews.Add(
                new WorkspaceLoadedView { WorkspaceId = workspaceId, View = viewType });
            config.Save();
        }
    }
}
