// Stand-in for the client library's repository id, as a review comment or a summary row names the
// repository it belongs to.
namespace Codice.CM.Common
{
    public struct RepId
    {
        public long Id { get; private set; }

        public RepId(long id)
        {
            Id = id;
        }

        public static implicit operator RepId(long id)
        {
            return new RepId(id);
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
