// Stands in for the GUI library's request of an annotate view: the revision of a path to annotate.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Annotate
{
    public class AnnotateViewParams
    {
        public RepositorySpec RepSpec { get; private set; }
        public RevisionInfo RevInfo { get; private set; }
        public string CmPath { get; private set; }
        // the workspace file, when there is one, for the semantic history of its methods
        public string LocalPath { get; private set; }

        public AnnotateViewParams(
            RepositorySpec repSpec, RevisionInfo revInfo, string cmPath, string localPath)
        {
            RepSpec = repSpec;
            RevInfo = revInfo;
            CmPath = cmPath;
            LocalPath = localPath;
        }
    }
}
