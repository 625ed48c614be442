/*
 * Readable and writable merge request status filter value, persisted by Save for a given
 * workspace.
 */
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Status
{
    public interface IMergeRequestStatusFilterConfiguration
    {
        MergeRequestStatusFilter Value { get; set; }

        void Save(WorkspaceInfo wkInfo);
    }
}
