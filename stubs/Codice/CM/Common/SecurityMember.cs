// Stand-in for the client library's security member: a user or a group, by name.
namespace Codice.CM.Common
{
    public class SecurityMember
    {
        public string Name { get; private set; }
        public bool IsGroup { get; private set; }

        public SecurityMember(string name, bool isGroup)
        {
            Name = name;
            IsGroup = isGroup;
        }

        public override bool Equals(object obj)
        {
            SecurityMember other = obj as SecurityMember;

            return other != null && other.Name == Name && other.IsGroup == IsGroup;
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
