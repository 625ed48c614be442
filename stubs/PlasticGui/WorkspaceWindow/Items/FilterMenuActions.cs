// Stands in for the GUI library's choice of the files filter submenus (ignored, cloaked, hidden changes) a selection can add patterns to.
using System;

using Codice.Client.Commands;
using PlasticGui.WorkspaceWindow.BrowseRepository;
using PlasticGui.WorkspaceWindow.PendingChanges;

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

    public class FilterMenuActions
    {
        public FilterOperations Operations { get; private set; }

        public FilterMenuActions(FilterOperations operations)
        {
            Operations = operations;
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
                return new FilterMenuActions(FilterOperations.None);

            return new FilterMenuActions(FilterOperations.Cloak);
        }

        /// <summary>
        /// Private items can be ignored; changes of controlled items can be hidden or cloaked.
        /// </summary>
        public static FilterMenuActions GetMenuActions(SelectedChangesGroupInfo info)
        {
            FilterOperations operations = FilterOperations.None;

            foreach (ChangeInfo change in info.SelectedChanges)
            {
                operations |= change.IsControlled() ?
                    FilterOperations.HideChanges | FilterOperations.Cloak :
                    FilterOperations.Ignore;
            }

            return new FilterMenuActions(operations);
        }
    }
}
