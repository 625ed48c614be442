// Stand-in for the GUI library's contract of whoever opens a code review or merge request
// window.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public interface ILaunchCodeReviewWindow
    {
        void Show(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ReviewInfo reviewInfo,
            RepObjectInfo repObjectInfo,
            bool bShowReviewChangesTab);
    }
}
