// Stand-in for the diff tool library's callbacks of a diff viewer: which entry is selected, a file
// saved from the viewer, and the viewer done showing new content.
using Codice.CM.Common;

namespace XDiffGui
{
    public interface ISelectedDiffViewEntryProvider
    {
        DiffViewEntry GetSelectedDiffViewEntry();
    }

    public interface IAfterSaveChangesListener
    {
        void AfterSaveChanges(string file);
    }

    public interface IRunAfterSetDifferencesInfo
    {
        void Run();
    }
}
