// Stands in for the GUI library's configuration API: the workspace last opened.
namespace PlasticGui
{
    public class PlasticConfigAPI
    {
        public void SaveLastOpenedWorkspace(string wkPath)
        {
            PlasticGuiConfig config = PlasticGuiConfig.Get();
            config.Configuration.LastOpenedWorkspace = wkPath;
            config.Save();
        }
    }
}
