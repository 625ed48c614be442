// Stand-in for the client library's server-wide configuration (issue trackers, external tools);
// the stand-in server keeps none, so nothing is read from it.
namespace Codice.Client.BaseCommands.Config
{
    public interface IGlobalConfig
    {
    }

    public class GlobalConfig : IGlobalConfig
    {
        public static IGlobalConfig Instance { get { return mInstance; } }

        static readonly GlobalConfig mInstance = new GlobalConfig();
    }
}
