// Stands in for the client library's merge strategies: the ancestor found automatically, or one the user gives; the spellings callers use share values.
namespace Codice.CM.Common
{
    public enum MergeStrategy
    {
        Recursive,
        UBaseMerge,
        Merge = UBaseMerge
    }
}
