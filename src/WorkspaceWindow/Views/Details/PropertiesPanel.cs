/*
 * Lays out name and value pairs as rows of a two-column grid inside a scroll viewer, replacing all
 * rows on each call.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.Details
{
    /// <summary>
    /// The properties of the item in the details panel, one name and value a row.
    /// </summary>
    internal class PropertiesPanel : ScrollViewer
    {
        internal PropertiesPanel()
        {
            // The names column is sized to the widest name; the values take the rest and wrap.
            mGrid.ColumnDefinitions = new ColumnDefinitions("Auto,*");
            mGrid.Margin = new Thickness(10, 5);
            Content = mGrid;
        }

        internal void SetProperties(List<KeyValuePair<string, string>> properties)
        {
            // Replaces rather than appends, so repeated calls don't pile up rows; an empty list
            // leaves the grid empty.
            Clear();

            foreach (KeyValuePair<string, string> property in properties)
            {
                TextBlock name = TextBlocks.CreateTextBlock(property.Key);
                name.FontWeight = FontWeight.DemiBold;
                name.Margin = new Thickness(0, 2, 10, 2);

                // A null value shows as an empty cell.
                TextBlock value = TextBlocks.CreateTextBlock(property.Value ?? string.Empty);
                value.Margin = new Thickness(0, 2);
                value.TextWrapping = TextWrapping.Wrap;

                // The new row's index is the count before adding it, so rows follow the list
                // order.
                int row = mGrid.RowDefinitions.Count;
                mGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                Grid.SetRow(name, row);
                Grid.SetRow(value, row);
                Grid.SetColumn(value, 1);
                mGrid.Children.Add(name);
                mGrid.Children.Add(value);
            }
        }

        internal void Clear()
        {
            mGrid.Children.Clear();
            mGrid.RowDefinitions.Clear();
        }

        readonly Grid mGrid = new Grid();
    }
}
