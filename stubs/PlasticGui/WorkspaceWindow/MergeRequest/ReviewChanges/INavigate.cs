// Stand-in for the GUI library's navigation of a review: to the revision and line of a comment, or
// to the changeset that applied a change request.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges
{
    public interface INavigate
    {
        void ToComment(
            RepId repId,
            long itemId,
            long revisionId,
            long changesetId,
            long commentId,
            int line);
        void ToAppliedChangeset(RepId repId, long changesetId);
    }
}
