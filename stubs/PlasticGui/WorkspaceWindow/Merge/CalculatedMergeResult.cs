// Stands in for the GUI library's merge already calculated elsewhere (an update or a shelve applied with conflicts), for the merge view to show and apply.
namespace PlasticGui.WorkspaceWindow.Merge
{
    public class CalculatedMergeResult
    {
        public MergeCalculation Merge { get; private set; }

        public CalculatedMergeResult(MergeCalculation merge)
        {
            Merge = merge;
        }
    }
}
