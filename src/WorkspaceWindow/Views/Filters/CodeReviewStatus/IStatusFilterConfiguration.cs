/*
 * Readable and writable code review status filter value, saved per workspace.
 */
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.CodeReviewStatus
{
    public interface IStatusFilterConfiguration
    {
        /// <summary>
        /// Fully qualified because the enclosing namespace also ends in CodeReviewStatus, which
        /// would shadow the type name.
        /// </summary>
        PlasticGui.WorkspaceWindow.Configuration.CodeReviewStatus Value { get; set; }

        void Save(WorkspaceInfo wkInfo);
    }
}
