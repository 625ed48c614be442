/*
 * Declares a per-view filter store over any IFilter type. It keeps one current filter that can be
 * replaced or renamed, plus a list of saved filters that can be added to, removed from and
 * renamed. The store is tied to a workspace UI configuration through SetWorkspaceUIConfiguration.
 */
using System.Collections.Generic;

using PlasticGui.WorkspaceWindow.Configuration;

using Codice.Client.BaseCommands.LayoutFilters;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    /// <summary>
    /// Lists the views that offer filtering: the branch explorer, the branch, changeset, label,
    /// attribute, code review and shelve views, and history.
    /// </summary>
    public enum FilterableViewType
    {
        BranchExplorerView,
        BranchesView,
        ChangesetsView,
        LabelsView,
        AttributesView,
        CodeReviewsView,
        ShelvesView,
        HistoryView
    }

    public interface IFilterConfig<TFilter> where TFilter : IFilter
    {
        void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config);
        TFilter GetCurrentFilter();
        void SetCurrentFilter(TFilter newFilter);
        void RenameCurrentFilter(string newName);
        void SaveFilter(TFilter filter);
        void RemoveSavedFilter(TFilter filter);
        void RenameSavedFilter(TFilter filter, string newName);
        List<TFilter> GetSavedFilters();
    }
}
