// Stands in for the diff library's comparison methods: what two lines may differ in and still match.
namespace Codice.CM.Client.Differences
{
    public enum ComparisonMethod
    {
        IgnoreNone,
        IgnoreEol,
        IgnoreWhitespace,
        IgnoreEolAndWhitespace
    }
}
