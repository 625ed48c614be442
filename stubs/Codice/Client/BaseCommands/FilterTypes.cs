// Stands in for the client library's kinds of files filter a pattern is added to (the ignored, cloaked and hidden changes lists).
namespace Codice.Client.BaseCommands
{
    public enum FilterTypes
    {
        Ignored,
        Cloaked,
        HiddenChanges
    }
}
