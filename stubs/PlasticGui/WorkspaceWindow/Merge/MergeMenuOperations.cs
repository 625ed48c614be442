// Stands in for the GUI library's merge view menu operations: what the selected entries allow.
using System;

namespace PlasticGui.WorkspaceWindow.Merge
{
    [Flags]
    public enum MergeMenuOperations
    {
        None = 0,
        SelectMerge = 1 << 0,
        MergeKeepingSourceChanges = 1 << 1,
        MergeKeepingWorkspaceChanges = 1 << 2,
        DiffWithDestination = 1 << 3,
        DiffDestinationWithAncestor = 1 << 4,
        DiffSourceWithAncestor = 1 << 5,
        CopyFilePath = 1 << 6,
        History = 1 << 7,
        Annotate = 1 << 8
    }
}
