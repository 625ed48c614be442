/*
 * Passes a chosen search result to an IItemsNavigator that is set and cleared from outside, and
 * clears the search text once navigation succeeds. ExpandToItem does nothing unless both a popover
 * and a navigator are set, and a false return from NavigateTo leaves the search text unchanged.
 */
using Avalonia.Controls;

using Codice.Client.Common;

using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Search
{
    internal class ItemsNavigator
    {
        internal interface IUpdateSearchTextBox
        {
            void UpdateSearchTextBox(string text);
        }

        internal ItemsNavigator(IUpdateSearchTextBox updateSearchTextBox)
        {
            mUpdateSearchTextBox = updateSearchTextBox;
        }

        internal void SetItemsNavigator(IItemsNavigator itemsNavigator)
        {
            mItemsNavigator = itemsNavigator;
        }

        internal void CleanItemsNavigator()
        {
            mItemsNavigator = null;
        }

        internal void SetPopover(Control value)
        {
            mPopover = value;
        }

        internal void ExpandToItem(PathSearchResult result)
        {
            if (mPopover == null || mItemsNavigator == null)
                return;

            if (!mItemsNavigator.NavigateTo(result.FullPath))
                return;

            mUpdateSearchTextBox.UpdateSearchTextBox(string.Empty);
        }

        /// <summary>
        /// Null until SetItemsNavigator is called and again after CleanItemsNavigator.
        /// </summary>
        IItemsNavigator mItemsNavigator;

        /// <summary>
        /// Only compared with null in ExpandToItem; navigation is skipped while it is unset.
        /// </summary>
        Control mPopover;

        readonly IUpdateSearchTextBox mUpdateSearchTextBox;
    }
}
