// Stand-in for the client library's security id: a user or group name.
namespace Codice.CM.Common
{
    public class SEID
    {
        public string Data { get; set; }
        public bool IsGroup { get; set; }

        public SEID()
        {
        }

        public SEID(string data) : this(data, false)
        {
        }

        public SEID(string data, bool isGroup)
        {
            Data = data;
            IsGroup = isGroup;
        }

        public override bool Equals(object obj)
        {
            SEID other = obj as SEID;

            if (other == null)
                return false;

            return Data == other.Data && IsGroup == other.IsGroup;
        }

        public override int GetHashCode()
        {
            return (Data ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return Data;
        }
    }
}
