// Stand-in for the client library's current user: the one client.conf names, else the OS user.
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class UserInfo
    {
        public static UserInfo Get()
        {
            return new UserInfo();
        }

        public SEID GetCurrentSEID()
        {
            return new SEID(StandInServer.ClientConfiguration.GetUser());
        }
    }
}
