// Stands in for the client library's base of every object a view can act on (branches, changesets, labels, ...).
namespace Codice.CM.Common
{
    public class ObjectInfo
    {
    }
}
