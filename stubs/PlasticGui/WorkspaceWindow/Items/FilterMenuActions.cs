// Stands in for the GUI library's choice of the files filter submenus (ignored, cloaked, hidden changes) a selection can add patterns to.
using System;

using PlasticGui.WorkspaceWindow.BrowseRepository;

namespace PlasticGui.WorkspaceWindow.Items
{
    [Flags]
    public enum FilterOperations
    {
        None = 0,
        Ignore = 1,
        Cloak = 2,
        HideChanges = 4
    }

    /// <summary>
    /// The filter operations a selection allows; they join with |.
    /// </summary>
    public class FilterMenuActions
    {
        public static readonly FilterMenuActions None = new FilterMenuActions(FilterOperations.None);
        public static readonly FilterMenuActions Ignore = new FilterMenuActions(FilterOperations.Ignore);
        public static readonly FilterMenuActions Cloak = new FilterMenuActions(FilterOperations.Cloak);
        public static readonly FilterMenuActions HideChanges = new FilterMenuActions(FilterOperations.HideChanges);

        public FilterOperations Operations { get; private set; }

        public FilterMenuActions(FilterOperations operations)
        {
            Operations = operations;
        }

        public static FilterMenuActions operator |(FilterMenuActions left, FilterMenuActions right)
        {
            return new FilterMenuActions(left.Operations | right.Operations);
        }
    }

    public static partial class FilterMenuUpdater
    {
        /// <summary>
        /// Items of the repository can be cloaked; the root can't.
        /// </summary>
        public static FilterMenuActions GetMenuActions(SelectedBrowseRepositoryGroupInfo info)
        {
            if (info.SelectedCount == 0 || info.IsRootSelected || info.IsTemporaryWorkspace)
                return FilterMenuActions.None;

            return FilterMenuActions.Cloak;
        }
    }
}
