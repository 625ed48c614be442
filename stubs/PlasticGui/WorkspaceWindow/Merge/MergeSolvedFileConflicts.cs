// Stands in for the GUI library's record of a merge's solved file conflicts and the one being solved now.
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeSolvedFileConflicts
    {
        public class CurrentConflict
        {
            public string Path { get; private set; }

            public CurrentConflict(string path)
            {
                Path = path;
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

        public void SetCurrentConflict(string path)
        {
            mCurrent = path == null ? null : new CurrentConflict(path);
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
