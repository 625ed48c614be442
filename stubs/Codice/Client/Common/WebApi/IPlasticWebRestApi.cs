// Stand-in for the client library's web REST API handed through the windows and dialogs; no
// member of it is called, and offline there is no service behind it.
namespace Codice.Client.Common.WebApi
{
    public interface IPlasticWebRestApi
    {
    }
}
