// Stand-in for the logging wrapper's setup: loads a log4net XML config file.
using System.IO;
using System.Reflection;

namespace Codice.LogWrapper
{
    public static class Configurator
    {
        public static void Configure(string configFile)
        {
            log4net.Config.XmlConfigurator.Configure(
                log4net.LogManager.GetRepository(Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()),
                new FileInfo(configFile));
        }
    }
}
