// Stands in for the GUI library's channel between a running workspace update, which reports its
// progress here, and the progress panel that shows it and may ask it to stop.
namespace PlasticGui.WorkspaceWindow
{
    public class UpdateNotifier
    {
        public bool IsCancelRequested
        {
            get { lock (mLock) return mbCancelRequested; }
        }

        public void Notify(string status, long processedFiles, long totalFiles)
        {
            lock (mLock)
            {
                mStatus = status;
                mProcessedFiles = processedFiles;
                mTotalFiles = totalFiles;
            }
        }

        public void GetProgress(out string status, out long processedFiles, out long totalFiles)
        {
            lock (mLock)
            {
                status = mStatus;
                processedFiles = mProcessedFiles;
                totalFiles = mTotalFiles;
            }
        }

        public void Cancel()
        {
            lock (mLock)
                mbCancelRequested = true;
        }

        readonly object mLock = new object();
        string mStatus;
        long mProcessedFiles;
        long mTotalFiles;
        bool mbCancelRequested;
    }
}
