// Stands in for the client library's ways of turning a selected path into a files filter pattern.
namespace Codice.Client.BaseCommands
{
    public enum FilterActions
    {
        ByName,
        ByExtension,
        ByFullPath
    }
}
