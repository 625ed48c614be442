// Stand-in for the GUI library's lock row: one lock of a repository as the stand-in server keeps it.
using System;

namespace PlasticGui.WorkspaceWindow.Locks
{
    public class LockInfo
    {
        public enum LockStatus
        {
            Locked,
            Retained
        }

        public string Path { get; set; }
        public string Owner { get; set; }
        public string BranchName { get; set; }
        public string WorkspaceName { get; set; }
        public DateTime Date { get; set; }
        public LockStatus Status { get; set; }
    }
}
