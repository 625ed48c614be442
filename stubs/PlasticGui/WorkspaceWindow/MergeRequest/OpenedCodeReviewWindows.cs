// Stand-in for the GUI library's list of the code review windows open in the application, which
// the client brings up to date when the reviewed branch changes.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public interface IRefreshableCodeReviewWindow
    {
        bool NeedsToBeUpdated(RepositorySpec repSpec, long workingBrId);
        void Update(bool areChangeRequestsApplied);
    }

    public class OpenedCodeReviewWindows
    {
        public void Add(IRefreshableCodeReviewWindow window)
        {
            lock (mWindows)
                mWindows.Add(window);
        }

        public void Remove(IRefreshableCodeReviewWindow window)
        {
            lock (mWindows)
                mWindows.Remove(window);
        }

        // The windows reviewing the branch show its changes again once a changeset is made on it.
        public void UpdateWindows(RepositorySpec repSpec, long branchId, bool areChangeRequestsApplied)
        {
            List<IRefreshableCodeReviewWindow> windows;

            lock (mWindows)
                windows = mWindows.Where(w => w.NeedsToBeUpdated(repSpec, branchId)).ToList();

            foreach (IRefreshableCodeReviewWindow window in windows)
                window.Update(areChangeRequestsApplied);
        }

        readonly List<IRefreshableCodeReviewWindow> mWindows = new List<IRefreshableCodeReviewWindow>();
    }
}
