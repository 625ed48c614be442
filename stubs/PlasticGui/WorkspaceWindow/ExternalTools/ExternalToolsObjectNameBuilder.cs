// Stands in for the GUI library's object names handed to an external tool: the object's spec.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.ExternalTools
{
    public static class ExternalToolsObjectNameBuilder
    {
        public static string GetObjectName(RepObjectInfo repObject)
        {
            if (repObject is BranchInfo)
                return "br:" + ((BranchInfo)repObject).BranchName;

            if (repObject is MarkerInfo)
                return "lb:" + ((MarkerInfo)repObject).Name;

            return "cs:" + ((ChangesetInfo)repObject).ChangesetId;
        }
    }
}
