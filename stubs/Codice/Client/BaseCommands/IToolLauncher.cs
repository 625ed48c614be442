// Stands in for the client library's merge tool launcher: runs the configured tool for one file and says whether a result is there.
namespace Codice.Client.BaseCommands
{
    public interface IToolLauncher
    {
        bool Launch(string tool, string arguments, string fileExtensions);
    }
}
