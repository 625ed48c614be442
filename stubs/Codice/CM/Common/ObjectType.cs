// Stand-in for the client library's kinds of repository object a review can target.
namespace Codice.CM.Common
{
    public enum ObjectType
    {
        Branch,
        Changeset,
        Label,
        Shelve
    }
}
