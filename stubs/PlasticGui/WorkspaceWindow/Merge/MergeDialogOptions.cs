// Stands in for the GUI library's merge options: what contributors to take, how conflicts are resolved, and merge tracking.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeDialogOptions
    {
        public MergeContributorType Contributor { get; set; }
        public MergeResolutionType ResolutionType { get; set; }
        public bool IgnoreMergeTracking { get; set; }
    }
}
