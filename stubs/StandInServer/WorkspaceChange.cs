// Stand-in server: one pending change found in a workspace folder.
using System;

namespace StandInServer
{
    [Flags]
    public enum WorkspaceChangeType
    {
        None = 0,
        Added = 1,
        Changed = 2,
        Deleted = 4,
        Moved = 8,
        CheckedOut = 16,
        Private = 32,
        Ignored = 64
    }

    public class WorkspaceChange
    {
        // workspace paths, "/dir/file"
        public string Path { get; set; }
        public string OldPath { get; set; }
        public WorkspaceChangeType Type { get; set; }

        public bool IsControlled
        {
            get { return (Type & (WorkspaceChangeType.Private | WorkspaceChangeType.Ignored)) == 0; }
        }
    }
}
