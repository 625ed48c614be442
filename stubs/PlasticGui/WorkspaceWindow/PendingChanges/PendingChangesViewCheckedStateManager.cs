// Stands in for the GUI library's memory of which pending changes the user checked or unchecked,
// kept across refreshes of the pending changes tree (by local path).
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.CM.WorkspaceServer.DataStore.Merge;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangesViewCheckedStateManager
    {
        /// <summary>
        /// A change the user never touched is checked when it is controlled (private files are
        /// left out); while some changes are asked to be checked, only those are.
        /// </summary>
        public bool IsChecked(ChangeInfo change)
        {
            lock (mLock)
            {
                bool isChecked;
                if (mStates.TryGetValue(change.Path, out isChecked))
                    return isChecked;

                if (mChangesToCheck.Count > 0)
                    return mChangesToCheck.Any(path => IsSameOrParent(path, change.Path));

                return change.IsControlled();
            }
        }

        public void Update(ChangeInfo change, bool isChecked)
        {
            lock (mLock)
                mStates[change.Path] = isChecked;
        }

        public void SetChangesToCheck(List<string> paths)
        {
            lock (mLock)
            {
                mStates.Clear();
                mChangesToCheck = new HashSet<string>(paths);
            }
        }

        public void ClearChangesToCheck(List<string> paths)
        {
            lock (mLock)
                mChangesToCheck.ExceptWith(paths);
        }

        /// <summary>
        /// After a checkin or shelve, the processed changes lose their remembered state.
        /// </summary>
        public void Clean(List<ChangeInfo> changes)
        {
            lock (mLock)
            {
                foreach (ChangeInfo change in changes)
                {
                    mStates.Remove(change.Path);
                    mChangesToCheck.Remove(change.Path);
                }
            }
        }

        public void ResetStateForCheckedOutChanges(List<ChangeInfo> changes)
        {
            ResetStateForCheckedOutChanges(changes.Select(c => c.Path).ToList());
        }

        public void ResetStateForCheckedOutChanges(List<string> paths)
        {
            lock (mLock)
            {
                foreach (string path in paths)
                    mStates.Remove(path);
            }
        }

        public void ResetStateForMergedChanges(IChangedItemsMergesFinder mergesFinder)
        {
            lock (mLock)
            {
                foreach (string path in mStates.Keys.ToList())
                {
                    if (mergesFinder.IsChangedByMerge(path))
                        mStates.Remove(path);
                }
            }
        }

        static bool IsSameOrParent(string parent, string path)
        {
            return path == parent ||
                path.StartsWith(parent.TrimEnd('/', '\\') + System.IO.Path.DirectorySeparatorChar);
        }

        readonly object mLock = new object();
        readonly Dictionary<string, bool> mStates = new Dictionary<string, bool>();
        HashSet<string> mChangesToCheck = new HashSet<string>();
    }
}
