// Stands in for the client library's watch over a workspace folder: whether files changed there since last asked (its metadata folder left out).
using System;
using System.IO;

using Codice.CM.Common;
using StandInServer;

namespace Codice.Client.Common.FsNodeReaders
{
    public interface INewChangesInWk
    {
        bool Detected();
    }

    public class BuildWorkspacekIsRelevantNewChange
    {
        public bool IsRelevant(string wkPath, string changedPath)
        {
            string relative = Path.GetRelativePath(wkPath, changedPath);
            return relative.Split(Path.DirectorySeparatorChar)[0] != WorkspaceMetadata.DIRECTORY;
        }
    }

    public class NewChangesInWk : INewChangesInWk, IDisposable
    {
        public static INewChangesInWk Build(
            WorkspaceInfo wkInfo, BuildWorkspacekIsRelevantNewChange isRelevantNewChange)
        {
            return new NewChangesInWk(wkInfo.ClientPath, isRelevantNewChange);
        }

        NewChangesInWk(string wkPath, BuildWorkspacekIsRelevantNewChange isRelevantNewChange)
        {
            mWkPath = wkPath;
            mIsRelevantNewChange = isRelevantNewChange;

            if (!Directory.Exists(wkPath))
                return;

            mWatcher = new FileSystemWatcher(wkPath);
            mWatcher.IncludeSubdirectories = true;
            mWatcher.Changed += (sender, e) => OnChange(e.FullPath);
            mWatcher.Created += (sender, e) => OnChange(e.FullPath);
            mWatcher.Deleted += (sender, e) => OnChange(e.FullPath);
            mWatcher.Renamed += (sender, e) => OnChange(e.FullPath);
            mWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Asking clears the mark.
        /// </summary>
        public bool Detected()
        {
            lock (mLock)
            {
                bool result = mbDetected;
                mbDetected = false;
                return result;
            }
        }

        // The workspace window lets its watch go when it closes.
        public void Dispose()
        {
            if (mWatcher != null)
                mWatcher.Dispose();
        }

        void OnChange(string path)
        {
            if (!mIsRelevantNewChange.IsRelevant(mWkPath, path))
                return;

            lock (mLock)
                mbDetected = true;
        }

        readonly string mWkPath;
        readonly BuildWorkspacekIsRelevantNewChange mIsRelevantNewChange;
        readonly FileSystemWatcher mWatcher;
        readonly object mLock = new object();
        bool mbDetected;
    }
}
