// Stands in for the GUI library's choice of what the annotate view shows beside each line.
namespace PlasticGui.WorkspaceWindow.Annotate
{
    public class AnnotateMetadataOptions
    {
        public bool ShowChangeset { get; set; } = true;
        public bool ShowAuthor { get; set; } = true;
        public bool ShowDate { get; set; } = true;
        public bool ShowBranch { get; set; }
    }
}
