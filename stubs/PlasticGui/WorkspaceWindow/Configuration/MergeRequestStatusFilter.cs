// Stand-in for the GUI library's merge request status filter: the merge request states a view shows, as flags.
using System;

namespace PlasticGui.WorkspaceWindow.Configuration
{
    [Flags]
    public enum MergeRequestStatusFilter
    {
        None = 0,
        Draft = 1,
        Open = 2,
        Closed = 4,
        Default = Draft | Open
    }
}
