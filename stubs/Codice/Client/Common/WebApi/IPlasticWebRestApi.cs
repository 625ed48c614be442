// Stand-in for the client library's web (cloud) REST API; the stand-in works offline, so nothing
// is asked of it.
namespace Codice.Client.Common.WebApi
{
    public interface IPlasticWebRestApi
    {
    }
}
