// Stands in for the GUI library's merge parameters of a new merge view: its kind over its repository, with the default options.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeSourceBuilder
    {
        public static MergeDialogParameters BuildMergeDialogParameters(
            EnumMergeType mergeType, RepositorySpec repSpec)
        {
            return new MergeDialogParameters(repSpec, mergeType);
        }
    }
}
