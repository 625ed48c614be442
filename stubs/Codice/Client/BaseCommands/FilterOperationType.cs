// Stands in for the client library's operation done on a files filter: adding patterns to it or ignoring them.
namespace Codice.Client.BaseCommands
{
    public enum FilterOperationType
    {
        Add,
        Ignore
    }
}
