// Stands in for the GUI library's record of a merge's solved file conflicts and the one being solved now.
using System.Collections.Generic;

using Codice.CM.Common.Mount;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeSolvedFileConflicts
    {
        public class CurrentConflict
        {
            public string Path { get; private set; }
            public MountPointId MountId { get; private set; }
            public long ItemId { get; private set; }

            public CurrentConflict(string path, MountPointId mountId, long itemId)
            {
                Path = path;
                MountId = mountId;
                ItemId = itemId;
            }
        }

        public int GetCount()
        {
            return mSolved.Count;
        }

        public bool IsSolved(string path)
        {
            return mSolved.Contains(path);
        }

        public void SetSolved(string path)
        {
            mSolved.Add(path);
            if (mCurrent != null && mCurrent.Path == path)
                mCurrent = null;
        }

        /// <summary>
        /// The conflict the merge tool is solving now; null when none is.
        /// </summary>
        public void SetCurrentConflict(MergeChangeInfo conflict)
        {
            mCurrent = conflict == null || conflict.GetMount() == null ? null :
                new CurrentConflict(conflict.GetPath(), conflict.GetMount().Id,
                    conflict.GetRevision().ItemId);
        }

        public bool TryGetCurrentConflict(out CurrentConflict currentConflict)
        {
            currentConflict = mCurrent;
            return mCurrent != null;
        }

        readonly HashSet<string> mSolved = new HashSet<string>();
        CurrentConflict mCurrent;
    }
}
