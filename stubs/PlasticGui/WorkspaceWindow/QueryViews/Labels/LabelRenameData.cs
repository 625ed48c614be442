// Stands in for the GUI library's answer of the rename-label dialog.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Labels
{
    public class LabelRenameData
    {
        public RepositorySpec RepSpec { get; }
        public MarkerInfo LabelInfo { get; }
        public string NewName { get; }
        public bool Result { get; set; }

        public LabelRenameData(RepositorySpec repSpec, MarkerInfo labelInfo, string newName)
        {
            RepSpec = repSpec;
            LabelInfo = labelInfo;
            NewName = newName;
        }
    }
}
