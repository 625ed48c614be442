// Stand-in for the client library's pending change of a workspace item.
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum ChangeTypes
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

    public class ChangeInfo
    {
        // local paths
        public string Path { get; set; }
        public string OldPath { get; set; }
        public ChangeTypes ChangeTypes { get; set; }
        public Codice.CM.Common.RepositorySpec RepositorySpec { get; set; }
        // the loaded revision of a controlled item; null for a private or added one
        public Codice.CM.Common.RevisionInfo RevInfo { get; set; }

        public bool IsControlled()
        {
            return (ChangeTypes & (ChangeTypes.Private | ChangeTypes.Ignored)) == 0;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", ChangeTypes, Path);
        }
    }
}
