// Stand-in for the GUI library's description of the object a diff view shows.
using Codice.CM.Common;

namespace PlasticGui.Diff
{
    public class DiffViewObjectMetadata
    {
        public RepObjectInfo RepObject { get; private set; }
        public RepositorySpec RepSpec { get; set; }

        public DiffViewObjectMetadata(RepObjectInfo repObject)
        {
            RepObject = repObject;
        }
    }
}
