// Stand-in for the GUI library's check a diff panel makes before it shows other diffs: unsaved
// edits or comments the user chooses to keep cancel it.
namespace PlasticGui.WorkspaceWindow.Diff.Type
{
    public interface IBeforeShowDiffs
    {
        bool IsCanceledByUnsavedChanges();
    }
}
