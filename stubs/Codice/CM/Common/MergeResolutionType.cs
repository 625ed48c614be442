// Stands in for the client library's merge resolution types: only what is not merged yet, or everything again.
namespace Codice.CM.Common
{
    public enum MergeResolutionType
    {
        FindingConflicts,
        Forced
    }
}
