// Stands in for the UI framework's layout helpers that line up labels, entries and buttons.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace AppUiFramework
{
    public static class EntriesPacker
    {
        /// <summary>
        /// A row whose label takes a fixed width, the first entry takes the rest and any further
        /// controls (a browse button) sit at their own size on the right.
        /// </summary>
        public static Panel CreateEntriesHPanel(int labelWidth, Control label, params Control[] entries)
        {
            Grid result = new Grid();
            result.ColumnDefinitions.Add(new ColumnDefinition(labelWidth, GridUnitType.Pixel));
            result.Margin = new Thickness(0, SPACING, 0, 0);

            AddToGrid(result, label, 0, GridLength.Auto);
            label.VerticalAlignment = VerticalAlignment.Center;

            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i] == null)
                    continue;

                AddColumn(result, entries[i], i == 0 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto);

                if (i > 0)
                    entries[i].Margin = new Thickness(SPACING, 0, 0, 0);
            }

            return result;
        }

        public static Panel CreateEntryHPanel(int leftIndent, params Control[] controls)
        {
            StackPanel result = CreateStack(Orientation.Horizontal, SPACING, controls);
            result.Margin = new Thickness(leftIndent, SPACING, 0, 0);
            return result;
        }

        public static Panel CreateHPanel(double spacing, params Control[] controls)
        {
            return CreateStack(Orientation.Horizontal, spacing, controls);
        }

        public static Panel CreateVPanel(params Control[] controls)
        {
            return CreateStack(Orientation.Vertical, SPACING, controls);
        }

        public static Panel CreateVPanel(int spacing, params Control[] controls)
        {
            return CreateStack(Orientation.Vertical, spacing, controls);
        }

        public static Panel CreateRightAlignedButtonsPanel()
        {
            StackPanel result = CreateStack(Orientation.Horizontal, SPACING);
            result.HorizontalAlignment = HorizontalAlignment.Right;
            return result;
        }

        static StackPanel CreateStack(Orientation orientation, double spacing, params Control[] controls)
        {
            StackPanel result = new StackPanel();
            result.Orientation = orientation;
            result.Spacing = spacing;

            foreach (Control control in controls)
            {
                if (control != null)
                    result.Children.Add(control);
            }

            return result;
        }

        static void AddToGrid(Grid grid, Control control, int column, GridLength length)
        {
            Grid.SetColumn(control, column);
            grid.Children.Add(control);
        }

        static void AddColumn(Grid grid, Control control, GridLength length)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition(length));
            AddToGrid(grid, control, grid.ColumnDefinitions.Count - 1, length);
        }

        const int SPACING = 5;
    }
}
