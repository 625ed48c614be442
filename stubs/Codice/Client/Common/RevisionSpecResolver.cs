// Stands in for the client library's spec of a revision by its id: revid:<id>@<repository>.
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public static class RevisionSpecResolver
    {
        public static string GetRevSpecBasedOnId(RepositorySpec repSpec, RevisionInfo revInfo)
        {
            return string.Format("revid:{0}@{1}", revInfo.Id, repSpec);
        }
    }
}
