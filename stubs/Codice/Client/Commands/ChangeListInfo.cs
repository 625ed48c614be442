// Stand-in for the client library's changelist of a workspace: a named group of pending changes.
namespace Codice.Client.Commands
{
    public enum ChangeListType
    {
        Regular,
        Default,
        Hidden
    }

    public class ChangeListInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsPersistent { get; set; }
        public ChangeListType Type { get; set; }
    }
}
