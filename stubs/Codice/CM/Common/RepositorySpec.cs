// Stand-in for the client library's repository spec: a repository name on a server.
using System;

namespace Codice.CM.Common
{
    public class RepositorySpec
    {
        public string Name { get; set; }
        public string Server { get; set; }

        public static RepositorySpec BuildFromNameAndResolvedServer(string name, string server)
        {
            return new RepositorySpec { Name = name, Server = server };
        }

        public string ToDisplayString()
        {
            return ToString();
        }

        public override string ToString()
        {
            return string.Format("{0}@{1}", Name, Server);
        }

        public override bool Equals(object obj)
        {
            RepositorySpec other = obj as RepositorySpec;

            if (other == null)
                return false;

            return string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Server, other.Server, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
        }
    }
}
