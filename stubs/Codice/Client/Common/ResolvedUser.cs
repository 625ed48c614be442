// Stand-in for the client library's resolved user: a security id with its display name.
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class ResolvedUser
    {
        public SEID User { get; private set; }
        public string Name { get; private set; }

        public ResolvedUser(SEID user, string name)
        {
            User = user;
            Name = name;
        }

        public override bool Equals(object obj)
        {
            ResolvedUser other = obj as ResolvedUser;
            return other != null && Equals(User, other.User);
        }

        public override int GetHashCode()
        {
            return User == null ? 0 : User.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
