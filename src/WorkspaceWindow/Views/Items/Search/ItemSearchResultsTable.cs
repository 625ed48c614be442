/*
 * Builds a headerless, single-column grid with single selection that lists path search results.
 * Each cell shows a file or directory icon, the result name with the segments matching the search
 * text in bold, and a formatted path line below the name. The search text is read through a
 * callback each time a cell is built, so highlighting follows the text current at that moment.
 * Update swaps in a new list of results.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework;
using PlasticGui.WorkspaceWindow.Items;

using Codice.Client.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Search
{
    internal class ItemSearchResultsTable
    {
        internal TreeDataGrid Table { get { return mTable; } }

        /// <summary>
        /// pathFormatter supplies the second line of each cell, and fetchSearchText is called once
        /// per cell built.
        /// </summary>
        internal ItemSearchResultsTable(
            ISearchResultPathFormatter pathFormatter,
            Func<string> fetchSearchText)
        {
            mPathFormatter = pathFormatter;
            mFetchSearchText = fetchSearchText;
            BuildComponents();
        }

        /// <summary>
        /// Replaces the whole item list; ItemSearchViewController.Update keeps the selected row by
        /// restoring it after this call.
        /// </summary>
        internal void Update(List<PathSearchResult> results)
        {
            mSource.Items = results;
        }

        void BuildComponents()
        {
            mTable = ControlBuilder.TreeDataGrids.CreateTreeDataGrid(new Thickness(0));

            mTable.ShowColumnHeaders = false;

            mSource = BuildTableSource();

            ((ITreeSelectionModel)mSource.Selection).SingleSelect = true;

            // The source is assigned between BeginInit and EndInit so the grid applies it as a
            // single initialization step.
            mTable.BeginInit();
            mTable.Source = mSource;
            mTable.EndInit();
        }

        FlatTreeDataGridSource<PathSearchResult> BuildTableSource()
        {
            // Starts with no items; Update supplies the list later.
            FlatTreeDataGridSource<PathSearchResult> result =
                new(null);

            result.Columns.Add(
                ControlBuilder.TreeDataGrids.CreateTemplateColumn<PathSearchResult>(
                    BuildCellControl));

            return result;
        }

        Control BuildCellControl(PathSearchResult searchResult)
        {
            // A null item produces no control.
            if (searchResult == null)
                return null;

            return CreatePathSearchResultPanel(
                searchResult,
                mPathFormatter,
                mFetchSearchText);
        }

        static Panel CreatePathSearchResultPanel(
            PathSearchResult searchResult,
            ISearchResultPathFormatter pathFormatter,
            Func<string> fetchSearchText)
        {
            // 16 is the icon size; files get an icon chosen from their full path, directories a
            // shared icon.
            Image icon = ControlBuilder.Images.CreateImage(
                searchResult.IsDirectory ?
                    PlasticImages.GetDirectoryIcon() :
                    PlasticImages.GetFileIcon(searchResult.FullPath),
                16);

            icon.Margin = ControlBuilder.Margin.DefaultRight;
            icon.VerticalAlignment = VerticalAlignment.Top;

            StackPanel nameAreaPanel = new() { Orientation = Orientation.Horizontal };

            TextBlock nameTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            // Each segment returned for the name and the current search text becomes one Run, bold
            // when the segment is flagged as a match.
            foreach (TextMatches.TextMatch match in
                 TextMatches.Get(searchResult.Name, fetchSearchText()))
            {
                FontWeight weight =
                    match.Matches ? FontWeight.Bold : FontWeight.Regular;

                var inlines = nameTextBlock.Inlines;

                // When Inlines is null, that segment is skipped and the name may show only partly.
                if (inlines == null)
                    continue;

                inlines.Add(new Run(match.Text) { FontWeight = weight});
            }

            nameAreaPanel.Children.Add(nameTextBlock);

            nameAreaPanel.Margin = new Thickness(0, 0, 0, 3);

            TextBlock repositoryTextBlock =
                ControlBuilder.TextBlocks.CreateDescriptionTextBlock(
                    pathFormatter.GetPath(searchResult));

            DockPanel dockPanel = new() { Margin = new Thickness(5) };
            dockPanel.AddChildren(
                new Control[] { nameAreaPanel, repositoryTextBlock },
                new Image[] { icon });

            // A transparent, non-null background makes the whole cell react to the pointer, not
            // just the pixels of text and icon.
            Panel result = new() { Background = Brushes.Transparent, Cursor = Cursors.Hand };
            result.Children.Add(dockPanel);
            return result;
        }

        TreeDataGrid mTable;

        FlatTreeDataGridSource<PathSearchResult> mSource;

        readonly Func<string> mFetchSearchText;
        readonly ISearchResultPathFormatter mPathFormatter;
    }
}
