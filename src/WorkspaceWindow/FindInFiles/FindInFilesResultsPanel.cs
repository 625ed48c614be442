/*
 * Shows search hits in a list bound to an observable collection, so rows appear as soon as
 * AddResults appends to it. Clear empties the list and shows a searching title, and
 * SetSearchFinished replaces that title with a count of matches and distinct files. Selecting a
 * row and clicking the close button are both forwarded to the listener. The static Show and Hide
 * resize the grid rows that hold the panel and its splitter, and Hide reports the height in use so
 * a later Show can restore it. Dispose detaches the two handlers attached in BuildComponents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using PlasticGui;
using PlasticGui.WorkspaceWindow.FindInFiles;

namespace PlasticAvalonia.WorkspaceWindow.FindInFiles
{
    /// <summary>
    /// The hits of a find in files, one row per match (file, line and the line's text); choosing
    /// one tells the listener. It lives in a grid row under a splitter that Show and Hide size.
    /// </summary>
    internal class FindInFilesResultsPanel : DockPanel
    {
        internal ListBox ResultsList { get { return mResultsList; } }
        internal TextBlock TitleTextBlock { get { return mTitle; } }

        internal FindInFilesResultsPanel(IFindInFilesListener listener)
        {
            mListener = listener;
            BuildComponents();
        }

        /// <summary>
        /// targetHeight becomes a fixed pixel height for the results row, for example the value
        /// Hide reported in currentHeight, while the splitter row sizes to the splitter.
        /// </summary>
        internal static void Show(
            FindInFilesResultsPanel results,
            RowDefinition resultsRow,
            GridSplitter splitter,
            RowDefinition splitterRow,
            double targetHeight)
        {
            splitterRow.Height = GridLength.Auto;
            resultsRow.Height = new GridLength(targetHeight);
            splitter.IsVisible = true;
            results.IsVisible = true;
        }

        internal static void Hide(
            FindInFilesResultsPanel results,
            RowDefinition resultsRow,
            GridSplitter splitter,
            RowDefinition splitterRow,
            out double currentHeight)
        {
            // ActualHeight is the laid-out height, so it reflects any splitter drag. It is 0
            // before the first layout pass, and then the declared height is used instead. For
            // example, a row declared at 200 and dragged to 260 reports 260.
            currentHeight = resultsRow.ActualHeight > 0 ? resultsRow.ActualHeight : resultsRow.Height.Value;

            // Both rows are also set to zero pixels so their space goes back to the rest of the
            // grid. Hiding the controls alone would leave empty fixed-height rows behind.
            results.IsVisible = false;
            splitter.IsVisible = false;
            resultsRow.Height = new GridLength(0);
            splitterRow.Height = new GridLength(0);
        }

        /// <summary>
        /// Emptying the bound collection removes every row from the list. The searching title stays
        /// until SetSearchFinished replaces it.
        /// </summary>
        internal void Clear()
        {
            mResults.Clear();
            mTitle.Text = PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesSearching);
        }

        /// <summary>
        /// ObservableCollection has no range add, so items are added one by one and each Add
        /// updates the bound list.
        /// </summary>
        internal void AddResults(IList<FindInFileResult> results)
        {
            foreach (FindInFileResult result in results)
                mResults.Add(result);
        }

        internal void SetSearchFinished()
        {
            // The first number is the match count and the second is the count of distinct file
            // paths. For example, three matches in a.cs and one in b.cs give 4 and 2.
            mTitle.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.FindInFilesResultsTitle,
                mResults.Count,
                mResults.Select(r => r.Entry.Path).Distinct().Count());
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mCloseButton, CloseButton_Click);
            mResultsList.SelectionChanged -= ResultsList_SelectionChanged;
        }

        void CloseButton_Click(object sender, EventArgs e)
        {
            mListener.OnCloseResultsPanel();
        }

        /// <summary>
        /// SelectedItem is null when the selection is cleared, for example when the collection is
        /// emptied, and then the listener is not called.
        /// </summary>
        void ResultsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FindInFileResult selected = mResultsList.SelectedItem as FindInFileResult;

            if (selected == null)
                return;

            mListener.OnSelectSearchResult(selected);
        }

        static Control BuildRow(FindInFileResult result)
        {
            // The template can be handed a null item, so an empty text block is returned instead
            // of reading its fields.
            if (result == null)
                return new TextBlock();

            return TextBlocks.CreateTextBlock(string.Format("{0} ({1}): {2}",
                result.Entry.Path, result.Match.Line + 1, result.Match.LineText.Trim()));
        }

        void BuildComponents()
        {
            mTitle = TextBlocks.CreateTextBlock(string.Empty);
            mTitle.VerticalAlignment = VerticalAlignment.Center;

            mCloseButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseButton));
            mEventExceptionsCatcher.SetClickEvent(mCloseButton, CloseButton_Click);

            DockPanel header = new DockPanel();
            header.Margin = new Thickness(5);
            // The close button docks right and the title, added last, fills the rest of the
            // header.
            DockPanel.SetDock(mCloseButton, Dock.Right);
            header.Children.Add(mCloseButton);
            header.Children.Add(mTitle);

            mResultsList = new ListBox();
            mResultsList.ItemsSource = mResults;
            // The true argument turns on recycling of the row controls this template builds.
            mResultsList.ItemTemplate = new FuncDataTemplate<FindInFileResult>(
                (result, scope) => BuildRow(result), true);
            mResultsList.SelectionChanged += ResultsList_SelectionChanged;

            // In a DockPanel the last child fills the remaining space, so the header sits on top
            // and the list takes the rest.
            DockPanel.SetDock(header, Dock.Top);
            Children.Add(header);
            Children.Add(mResultsList);
        }

        TextBlock mTitle;
        Button mCloseButton;
        ListBox mResultsList;

        readonly ObservableCollection<FindInFileResult> mResults = new ObservableCollection<FindInFileResult>();
        readonly IFindInFilesListener mListener;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
