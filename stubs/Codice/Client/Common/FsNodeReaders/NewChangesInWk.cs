// Stands in for the client library's watch over a workspace folder: whether files changed there since last asked (its metadata folder left out).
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

    public class NewChangesInWk : INewChangesInWk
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
            mLastState = ReadState();
        }

        /// <summary>
        /// Whether the relevant files (names, sizes, write times) changed since last asked; asking
        /// clears the mark. The folder is read again on each call rather than watched, so no OS
        /// watch is held by a window that is never disposed.
        /// </summary>
        public bool Detected()
        {
            lock (mLock)
            {
                long state = ReadState();
                bool result = state != mLastState;
                mLastState = state;
                return result;
            }
        }

        long ReadState()
        {
            if (!Directory.Exists(mWkPath))
                return 0;

            long result = 17;

            foreach (FileSystemInfo entry in new DirectoryInfo(mWkPath).EnumerateFileSystemInfos(
                "*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true }))
            {
                if (!mIsRelevantNewChange.IsRelevant(mWkPath, entry.FullName))
                    continue;

                long length = entry is FileInfo file ? file.Length : -1;
                result = unchecked(result * 31 +
                    (entry.FullName.GetHashCode() ^ entry.LastWriteTimeUtc.Ticks ^ length));
            }

            return result;
        }

        readonly string mWkPath;
        readonly BuildWorkspacekIsRelevantNewChange mIsRelevantNewChange;
        readonly object mLock = new object();
        long mLastState;
    }
}
