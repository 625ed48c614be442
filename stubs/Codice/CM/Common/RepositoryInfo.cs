// Stand-in for the client library's repository info: id, name, guid and server of a repository.
using System;

namespace Codice.CM.Common
{
    public class RepositoryInfo
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Server { get; set; }
        public Guid GUID { get; set; }

        public RepositorySpec GetRepSpec()
        {
            return RepositorySpec.BuildFromNameAndResolvedServer(Name, Server);
        }

        public override string ToString()
        {
            return GetRepSpec().ToString();
        }

        public override bool Equals(object obj)
        {
            RepositoryInfo other = obj as RepositoryInfo;

            if (other == null)
                return false;

            return GetRepSpec().Equals(other.GetRepSpec());
        }

        public override int GetHashCode()
        {
            return GetRepSpec().GetHashCode();
        }
    }
}
