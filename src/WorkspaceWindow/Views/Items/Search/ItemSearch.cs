/*
 * Runs a background search for each change of the field's text and shows the matches in a popup
 * under it. The constructor links an ItemsNavigator and an ItemSearchViewController, each given
 * this object back for their callbacks, then builds the field and popup. A request counter, raised
 * by each text change and each Cancel, lets only the newest search show its results. The popup
 * joins the host view on its first opening. Keys other than Escape reach the view controller only
 * while the popup is open. Until SetSearchProvider is called, typing just keeps the popup closed.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Search
{
    /// <summary>
    /// The search field of an items tree: what is typed is looked up in the background among the
    /// items the search provider knows, and the matches show in a popup under the field; choosing
    /// one goes to it in the tree.
    /// </summary>
    internal class ItemSearch :
        IDisposable,
        ItemSearchViewController.IFocusSearchTextBox,
        ItemsNavigator.IUpdateSearchTextBox
    {
        internal interface IShowSearchResults
        {
            void ShowSearchResults(Control resultsControl);
        }

        internal TextBox SearchField { get { return mSearchField; } }
        internal Popup ResultsPopup { get { return mResultsPopup; } }
        internal ItemSearchViewController ViewController { get { return mViewController; } }

        /// <summary>
        /// Both factories build the same search from the path formatter and the results host.
        /// </summary>
        internal static ItemSearch BuildForItemsView(
            ISearchResultPathFormatter pathFormatter,
            IShowSearchResults showSearchResults,
            WorkspaceInfo wkInfo)
        {
            return new ItemSearch(pathFormatter, showSearchResults);
        }

        internal static ItemSearch BuildForBrowseRepositoryView(
            ISearchResultPathFormatter pathFormatter,
            IShowSearchResults showSearchResults,
            WorkspaceInfo wkInfo)
        {
            return new ItemSearch(pathFormatter, showSearchResults);
        }

        ItemSearch(
            ISearchResultPathFormatter pathFormatter,
            IShowSearchResults showSearchResults)
        {
            // The navigator is created first because the view controller takes it.
            mItemsNavigator = new ItemsNavigator(this);
            mViewController = new ItemSearchViewController(pathFormatter, mItemsNavigator, this);

            BuildComponents();

            // Has to follow BuildComponents, which is where the popup is created.
            mItemsNavigator.SetPopover(mResultsPopup);
            mShowSearchResults = showSearchResults;
        }

        internal void SetItemsNavigator(IItemsNavigator itemsNavigator)
        {
            mItemsNavigator.SetItemsNavigator(itemsNavigator);
        }

        internal void SetSearchProvider(IItemSearchProvider searchProvider)
        {
            mSearchProvider = searchProvider;
        }

        internal void SelectAllAndFocus(bool bShowResults)
        {
            mSearchField.SelectAll();
            mSearchField.Focus();

            // An empty field leaves the popup closed even when results are asked for.
            if (bShowResults && !string.IsNullOrEmpty(mSearchField.Text))
                OpenResults();
        }

        public void Dispose()
        {
            mEventExceptionsCatcher.UnsetTextChangedEvent(mSearchField, SearchField_TextChanged);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mSearchField, SearchField_KeyDown);
            mViewController.Dispose();
        }

        string ItemSearchViewController.IFocusSearchTextBox.Text
        {
            // A null text reaches the view controller as an empty string.
            get { return mSearchField.Text ?? string.Empty; }
        }

        void ItemSearchViewController.IFocusSearchTextBox.FocusSearchTextBox(bool bCloseResults)
        {
            mSearchField.Focus();

            if (bCloseResults)
                mResultsPopup.IsOpen = false;
        }

        void ItemSearchViewController.IFocusSearchTextBox.Cancel(bool closePopover)
        {
            // Raising the counter makes any search still running drop its results when it ends.
            mSearchRequest++;

            if (closePopover)
                mResultsPopup.IsOpen = false;
        }

        void ItemsNavigator.IUpdateSearchTextBox.UpdateSearchTextBox(string text)
        {
            mSearchField.Text = text;
            mResultsPopup.IsOpen = false;
        }

        /// <summary>
        /// Only the newest search shows its results; an older one finishing late is dropped.
        /// </summary>
        void SearchField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Example: typing "a" then "b" quickly starts request 1 and then request 2; when
            // request 1 finishes, 1 no longer equals the counter, so its results are ignored.
            int request = ++mSearchRequest;
            string text = mSearchField.Text;

            // The counter has already been raised, so older searches are dropped here too.
            if (string.IsNullOrEmpty(text) || mSearchProvider == null)
            {
                mResultsPopup.IsOpen = false;
                return;
            }

            // Copied into locals so the background work uses this request's provider and text even
            // if the fields change meanwhile.
            IItemSearchProvider searchProvider = mSearchProvider;
            List<PathSearchResult> results = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // MAX_RESULTS (100) is passed to the provider as the limit.
                    results = searchProvider.Search(text, MAX_RESULTS);
                },
                delegate
                {
                    // The staleness check comes before the exception check, so a superseded search
                    // that failed reports nothing.
                    if (request != mSearchRequest)
                        return;

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(waiter.Exception);
                        return;
                    }

                    mViewController.Update(results);
                    OpenResults();
                });
        }

        void SearchField_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Marked handled so Escape closes only the results and goes no further.
                mResultsPopup.IsOpen = false;
                e.Handled = true;
                return;
            }

            // Other keys, such as moving through the results, go to the view controller only while
            // the results are showing.
            if (mResultsPopup.IsOpen)
                mViewController.ProcessSearchFieldKeyDown(e);
        }

        // The results join the view that shows them the first time they open; the view may not
        // have its containers yet while the search is built.
        void OpenResults()
        {
            if (!mbResultsShown)
            {
                mShowSearchResults.ShowSearchResults(mResultsPopup);
                mbResultsShown = true;
            }

            mResultsPopup.IsOpen = true;
        }

        void BuildComponents()
        {
            mSearchField = TextBoxes.CreateTextBox();
            mSearchField.Watermark = PlasticLocalization.GetString(
                PlasticLocalization.Name.ItemSearchWatermark);
            mSearchField.MinWidth = SEARCH_FIELD_WIDTH;

            mEventExceptionsCatcher.SetTextChangedEvent(mSearchField, SearchField_TextChanged);
            mEventExceptionsCatcher.SetKeyDownEvent(mSearchField, SearchField_KeyDown);

            // The view controller's table sits in a fixed-width border whose height is capped.
            Border resultsBorder = Borders.CreateBorder(mViewController.Table, new Avalonia.Thickness(1));
            resultsBorder.Width = RESULTS_WIDTH;
            resultsBorder.MaxHeight = RESULTS_MAX_HEIGHT;

            mResultsPopup = new Popup();
            mResultsPopup.PlacementTarget = mSearchField;
            mResultsPopup.Placement = PlacementMode.BottomEdgeAlignedLeft;
            // A click outside the popup closes it.
            mResultsPopup.IsLightDismissEnabled = true;
            mResultsPopup.Child = resultsBorder;
        }

        /// <summary>
        /// Raised by each text change and each Cancel; a finished search shows its results only if
        /// its number still matches.
        /// </summary>
        int mSearchRequest;
        IItemSearchProvider mSearchProvider;
        TextBox mSearchField;
        Popup mResultsPopup;
        /// <summary>
        /// Set after the popup has been handed to the host view, so that happens once.
        /// </summary>
        bool mbResultsShown;
        IShowSearchResults mShowSearchResults;

        readonly ItemsNavigator mItemsNavigator;
        readonly ItemSearchViewController mViewController;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int MAX_RESULTS = 100;
        const double SEARCH_FIELD_WIDTH = 250;
        const double RESULTS_WIDTH = 450;
        const double RESULTS_MAX_HEIGHT = 400;
    }
}
