/*
 * Holds a code review status filter value that can be read, changed and saved for a given
 * workspace.
 */
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Status
{
    public interface IStatusFilterConfiguration
    {
        PlasticGui.WorkspaceWindow.Configuration.CodeReviewStatus Value { get; set; }

        void Save(WorkspaceInfo wkInfo);
    }
}
