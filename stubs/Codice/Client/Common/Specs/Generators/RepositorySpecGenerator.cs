// Stand-in for the client library's spec parser: "[rep:]name[@server]" to a repository spec.
using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    public static class RepositorySpecGenerator
    {
        public static RepositorySpec Parse(bool bIsCloud, string spec)
        {
            if (spec.StartsWith("rep:", System.StringComparison.Ordinal))
                spec = spec.Substring(4);

            return StandInServer.Store.ParseRepSpec(spec, StandInServer.ClientConfiguration.GetServer());
        }
    }
}
