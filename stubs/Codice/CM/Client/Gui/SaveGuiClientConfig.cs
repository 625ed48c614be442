// Stands in for the client library's saver of the GUI client configuration, handed to the
// operations that may change it; the diff of two selections changes none here.
namespace Codice.CM.Client.Gui
{
    public class SaveGuiClientConfig
    {
    }
}
