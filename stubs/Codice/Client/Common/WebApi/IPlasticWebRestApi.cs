// Stands in for the client's web REST API; the stand-in is offline and offers no calls.
namespace Codice.Client.Common.WebApi
{
    public interface IPlasticWebRestApi
    {
    }
}
