/*
 * Exercises the items-view search in a headless Avalonia session. The first test types into the
 * search field and checks the results table, which is filtered from real files in a temporary
 * workspace. The second test feeds results straight into the view controller and presses Enter.
 * The test class implements every callback interface these search pieces take, so navigation
 * targets and search-text updates land in its two fields, where the assertions read them. Results
 * are formatted by returning their full path unchanged.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Xunit;

using PlasticGui.WorkspaceWindow.Items;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Search;

namespace PlasticAvalonia.Tests.Workspace
{
    /// <summary>
    /// The shared "Home" collection makes xUnit run these workspace test classes one after another
    /// instead of in parallel.
    /// </summary>
    [Collection("Home")]
    public class ItemSearchTests :
        ISearchResultPathFormatter,
        IItemsNavigator,
        ItemsNavigator.IUpdateSearchTextBox,
        ItemSearchViewController.IFocusSearchTextBox,
        ItemSearch.IShowSearchResults
    {
        [AvaloniaFact]
        public void TypingInTheSearchFieldListsTheWorkspaceItemsWhoseNameHoldsTheText()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                // Two files sit under src and only Main.c holds "main", so one expected row means
                // the match ignores case and leaves util.c out.
                Directory.CreateDirectory(wk.GetPath("src"));
                wk.WriteFile("src/Main.c", "int main;\n");
                wk.WriteFile("src/util.c", "int util;\n");

                ItemSearch search = ItemSearch.BuildForItemsView(
                    new WorkspaceSearchResultPathResolver(wk.WkInfo), this, wk.WkInfo);
                // The navigator and the search provider are both set before any text is typed,
                // because typing is what starts the search.
                search.SetItemsNavigator(this);
                search.SetSearchProvider(new WorkspaceTreeSearchProvider(wk.WkInfo));

                // Setting Text starts the search; WaitFor polls until the results popup opens, by
                // which point the table has been filled.
                search.SearchField.Text = "main";
                DialogDriver.WaitFor(() => search.ResultsPopup.IsOpen);

                Assert.Equal(
                    new[] { "Main.c" },
                    search.ViewController.Table.Rows
                        .Select(row => ((PathSearchResult)row.Model).Name).ToArray());
            }
        }

        /// <summary>
        /// Left empty because the popup itself carries the results in these tests, so there is
        /// nothing to host.
        /// </summary>
        void ItemSearch.IShowSearchResults.ShowSearchResults(Control resultsControl)
        {
        }

        [AvaloniaFact]
        public void EnterOnAResultGoesToThatItemAndClearsTheSearch()
        {
            // The table is put in a shown window so its rows are built as they would be on screen.
            Window window = new Window();
            ItemsNavigator navigator = new ItemsNavigator(this);
            navigator.SetItemsNavigator(this);
            ItemSearchViewController controller = new ItemSearchViewController(this, navigator, this);
            navigator.SetPopover(controller.Table);
            window.Content = controller.Table;
            window.Show();

            controller.Update(new List<PathSearchResult>
            {
                new PathSearchResult { Name = "main.c", FullPath = "/wk/src/main.c" },
                new PathSearchResult { Name = "domain.h", FullPath = "/wk/inc/domain.h" }
            });
            // Queued UI work must run before the rows are counted.
            DialogDriver.RunPendingWork();

            Assert.Equal(2, controller.Table.Rows.Count);

            // With no row picked, Enter acts on the first row, main.c; the formatter passes its
            // FullPath to NavigateTo, and the search text is reset through UpdateSearchTextBox.
            controller.ProcessSearchFieldKeyDown(new KeyEventArgs { Key = Key.Enter });

            Assert.Equal("/wk/src/main.c", mNavigatedTo);
            Assert.Equal(string.Empty, mSearchText);
            window.Close();
        }

        string ISearchResultPathFormatter.GetPath(PathSearchResult result)
        {
            return result.FullPath;
        }

        bool IItemsNavigator.NavigateTo(string fullPath)
        {
            // Records the target; returning true reports that navigation succeeded.
            mNavigatedTo = fullPath;
            return true;
        }

        void ItemsNavigator.IUpdateSearchTextBox.UpdateSearchTextBox(string text)
        {
            mSearchText = text;
        }

        /// <summary>
        /// Text reads back the same field that UpdateSearchTextBox writes, so the controller sees
        /// its own update.
        /// </summary>
        string ItemSearchViewController.IFocusSearchTextBox.Text { get { return mSearchText; } }
        void ItemSearchViewController.IFocusSearchTextBox.FocusSearchTextBox(bool bCloseResults) { }
        void ItemSearchViewController.IFocusSearchTextBox.Cancel(bool closePopover) { }

        string mNavigatedTo;
        /// <summary>
        /// Starts as "main" so the later empty-string check proves the text was cleared, not merely
        /// never set.
        /// </summary>
        string mSearchText = "main";
    }
}
