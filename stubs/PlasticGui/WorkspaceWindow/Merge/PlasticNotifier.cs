// Stands in for the GUI library's notifier shared by a merge controller and its view: a merge's progress and its cancel request.
namespace PlasticGui.WorkspaceWindow.Merge
{
    public class PlasticNotifier
    {
        public bool IsCancelRequested { get { lock (mLock) return mbCancelRequested; } }

        public void RequestCancel()
        {
            lock (mLock)
                mbCancelRequested = true;
        }

        public void Reset()
        {
            lock (mLock)
                mbCancelRequested = false;
        }

        readonly object mLock = new object();
        bool mbCancelRequested;
    }
}
