/*
 * Builds three submenus, for ignored, cloaked and hidden changes, on first request. Each submenu
 * holds three items: by name, by extension and by full path. Every item is recorded in a
 * dictionary with its filter type and action, and one shared click handler looks up the clicked
 * item and asks the operations object to add that pattern. SetApplicableMenuItems enables or
 * disables the submenus from a flags value. Dispose unhooks every click handler and empties the
 * dictionary.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using Codice.Client.BaseCommands;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// The submenus that add the selected items to the ignored, cloaked or hidden changes list,
    /// by their name, their extension or their full path.
    /// </summary>
    internal class FilesFilterPatternsMenuBuilder
    {
        internal FilesFilterPatternsMenuBuilder(IFilesFilterPatternsMenuOperations operations)
        {
            mOperations = operations;
        }

        /// <summary>
        /// Built lazily and cached, so repeated calls return the same MenuItem and its items are
        /// registered only once.
        /// </summary>
        internal MenuItem GetIgnoredSubmenuItem()
        {
            if (mIgnoredSubmenuItem == null)
                mIgnoredSubmenuItem = BuildSubmenu(
                    FilterTypes.Ignored, PlasticLocalization.Name.FilterMenuIgnored);
            return mIgnoredSubmenuItem;
        }

        internal MenuItem GetCloakedSubmenuItem()
        {
            if (mCloakedSubmenuItem == null)
                mCloakedSubmenuItem = BuildSubmenu(
                    FilterTypes.Cloaked, PlasticLocalization.Name.FilterMenuCloaked);
            return mCloakedSubmenuItem;
        }

        internal MenuItem GetHiddenChangesSubmenuItem()
        {
            if (mHiddenChangesSubmenuItem == null)
                mHiddenChangesSubmenuItem = BuildSubmenu(
                    FilterTypes.HiddenChanges, PlasticLocalization.Name.FilterMenuHiddenChanges);
            return mHiddenChangesSubmenuItem;
        }

        /// <summary>
        /// Only the submenus that were asked for are touched.
        /// </summary>
        internal void SetApplicableMenuItems(FilterMenuActions actions)
        {
            // HasFlag tests each flag on its own; for example, Ignore and Cloak set with
            // HideChanges clear enable the first two submenus and disable the third.
            SetEnabled(mIgnoredSubmenuItem, actions.Operations.HasFlag(FilterOperations.Ignore));
            SetEnabled(mCloakedSubmenuItem, actions.Operations.HasFlag(FilterOperations.Cloak));
            SetEnabled(mHiddenChangesSubmenuItem, actions.Operations.HasFlag(FilterOperations.HideChanges));
        }

        internal void Dispose()
        {
            // Handlers were attached through the catcher, so they are removed through it; the
            // cached submenus stay built, but their items no longer react to clicks.
            foreach (MenuItem item in mPatterns.Keys)
                mEventExceptionsCatcher.UnsetClickEvent(item, PatternMenuItem_Click);
            mPatterns.Clear();
        }

        void PatternMenuItem_Click(object sender, RoutedEventArgs e)
        {
            KeyValuePair<FilterTypes, FilterActions> pattern;
            // A sender missing from the dictionary, as after Dispose, is ignored.
            if (!mPatterns.TryGetValue((MenuItem)sender, out pattern))
                return;

            // Always an Add operation; the type and action come from the clicked item's dictionary
            // entry.
            mOperations.AddFilesFilterPatterns(
                pattern.Key, pattern.Value, FilterOperationType.Add);
        }

        /// <summary>
        /// Three children, always in the order by name, by extension, by full path.
        /// </summary>
        MenuItem BuildSubmenu(FilterTypes type, PlasticLocalization.Name header)
        {
            MenuItem result = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(header));

            result.Items.Add(BuildPatternItem(
                type, FilterActions.ByName, PlasticLocalization.Name.FilterMenuByName));
            result.Items.Add(BuildPatternItem(
                type, FilterActions.ByExtension, PlasticLocalization.Name.FilterMenuByExtension));
            result.Items.Add(BuildPatternItem(
                type, FilterActions.ByFullPath, PlasticLocalization.Name.FilterMenuByFullPath));

            return result;
        }

        MenuItem BuildPatternItem(
            FilterTypes type, FilterActions action, PlasticLocalization.Name header)
        {
            MenuItem result = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(header));
            // Every pattern item shares this one handler; the dictionary entry added next tells
            // them apart.
            mEventExceptionsCatcher.SetClickEvent(result, PatternMenuItem_Click);
            // The MenuItem itself is the key, so each built item gets its own entry.
            mPatterns[result] = new KeyValuePair<FilterTypes, FilterActions>(type, action);
            return result;
        }

        static void SetEnabled(MenuItem item, bool bIsEnabled)
        {
            // Submenus that were never requested are still null and are skipped.
            if (item != null)
                item.IsEnabled = bIsEnabled;
        }

        MenuItem mIgnoredSubmenuItem;
        MenuItem mCloakedSubmenuItem;
        MenuItem mHiddenChangesSubmenuItem;

        /// <summary>
        /// Maps each pattern item to the filter type and action it stands for; read by the click
        /// handler and emptied by Dispose.
        /// </summary>
        readonly Dictionary<MenuItem, KeyValuePair<FilterTypes, FilterActions>> mPatterns =
            new Dictionary<MenuItem, KeyValuePair<FilterTypes, FilterActions>>();
        readonly IFilesFilterPatternsMenuOperations mOperations;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
