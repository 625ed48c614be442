// Stand-in for the app library's keeper of the settings files: saves the ones held in memory.
using PlasticGui;

namespace CodiceApp
{
    public static class ConfigurationManager
    {
        public static void SaveAll()
        {
            PlasticGuiConfig.Get().Save();
        }
    }
}
