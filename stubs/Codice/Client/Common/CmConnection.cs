// Stand-in for the client library's server connection: who the current user is on a server, and
// the connection profiles.
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class CmConnection
    {
        public static CmConnection Get()
        {
            return mInstance;
        }

        public SEID GetRemoteSEIDForServer(string server)
        {
            return new SEID(StandInServer.ClientConfiguration.GetUser());
        }

        public UnityOrgResolver UnityOrgResolver
        {
            get { return mUnityOrgResolver; }
        }

        public ProfileManager GetProfileManager()
        {
            return mProfileManager;
        }

        static readonly CmConnection mInstance = new CmConnection();
        readonly ProfileManager mProfileManager = new ProfileManager();
        readonly UnityOrgResolver mUnityOrgResolver = new UnityOrgResolver();
    }
}
