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

        public ItemHandler GetItemHandler(string server)
        {
            return new ItemHandler(server);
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

namespace Codice.Client.Common
{
    // the objects of a server's repositories, found by the repository id
    public class ItemHandler
    {
        internal ItemHandler(string server)
        {
            mServer = server;
        }

        // null when the repository has no changeset with that guid
        public ChangesetInfo GetChangesetInfo(long repId, System.Guid changesetGuid)
        {
            RepositoryInfo repInfo = StandInServer.Store.GetRepositories(mServer).Find(r => r.Id == repId);

            if (repInfo == null)
                return null;

            return StandInServer.Store.Load(repInfo.GetRepSpec()).Changesets.Find(c => c.GUID == changesetGuid);
        }

        readonly string mServer;
    }
}
