// Stands in for the GUI library's choice of the files filter submenus (ignored, cloaked, hidden changes) a selection can add patterns to.
using System;

using PlasticGui.WorkspaceWindow.BrowseRepository;

namespace PlasticGui.WorkspaceWindow.Items
{
    [Flags]
    public enum FilterMenuActions
    {
        None = 0,
        Ignore = 1,
        Cloak = 2,
        HideChanges = 4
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
