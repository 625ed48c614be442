// Stand-in for the GUI library's list of the code review windows open in the application, which
// the client brings up to date when the reviewed branch changes.
using System.Collections.Generic;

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

        readonly List<IRefreshableCodeReviewWindow> mWindows = new List<IRefreshableCodeReviewWindow>();
    }
}
