// Stand-in for the client library's security member: a user or group of the server.
namespace Codice.CM.Common
{
    public class SecurityMember
    {
        public string Name { get; set; }
        public bool IsGroup { get; set; }

        public SecurityMember()
        {
        }

        public SecurityMember(string name, bool isGroup)
        {
            Name = name;
            IsGroup = isGroup;
        }

        public override bool Equals(object obj)
        {
            SecurityMember other = obj as SecurityMember;

            if (other == null)
                return false;

            return Name == other.Name && IsGroup == other.IsGroup;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ IsGroup.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
