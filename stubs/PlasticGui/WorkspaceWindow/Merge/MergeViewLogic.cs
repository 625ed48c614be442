// Stands in for the GUI library's merge view logic: the controller it drives the merge view with.
namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeViewLogic
    {
        public interface IMergeController
        {
            MergeSolvedFileConflicts SolvedFileConflicts { get; }
        }
    }
}
