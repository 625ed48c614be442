// Stands in for the UI framework's cell drawing: icon and text laid out, styled and coloured.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Theme;
using PlasticGui;

namespace AppUiFramework.DataGrid.CellPanels
{
    public static class PlasticTableCellBuilder
    {
        /// <summary>
        /// A built cell whose text can be redrawn in place.
        /// </summary>
        public interface ICellPanelWithText
        {
            void SetText(string text);
        }

        class CellPanel : StackPanel, ICellPanelWithText
        {
            internal TextBlock TextBlock;

            void ICellPanelWithText.SetText(string text)
            {
                TextBlock.Inlines = null;
                TextBlock.Text = text;
            }
        }

        /// <summary>
        /// A checkable cell's box reports clicks with the node the cell shows, a clickable cell's
        /// text with the row.
        /// </summary>
        public static Control Build(PlasticTableCell cell, IPlasticTreeNode node = null, object row = null)
        {
            CellPanel result = new CellPanel();
            result.Orientation = Orientation.Horizontal;
            result.Spacing = 4;
            result.Margin = new Thickness(4, 2);

            CheckablePlasticTableCell<IPlasticTreeNode> checkable =
                cell as CheckablePlasticTableCell<IPlasticTreeNode>;
            if (checkable != null)
            {
                CheckBox checkBox = new CheckBox();
                checkBox.IsChecked = checkable.IsChecked;
                checkBox.Click += (sender, e) =>
                {
                    if (checkable.CheckBoxClicked != null)
                        checkable.CheckBoxClicked(node, checkBox.IsChecked == true);
                };
                result.Children.Add(checkBox);
            }

            // Every cell has its image, hidden while it has none, so a redraw in place can give
            // it one.
            Image image = new Image();
            image.Source = cell.Image;
            image.Width = cell.ImageWidth;
            image.Height = cell.ImageHeight;
            image.IsVisible = cell.Image != null;
            result.Children.Add(image);

            TextBlock text = new TextBlock();
            if (cell.Inlines != null)
                text.Inlines = cell.Inlines;
            else
                text.Text = cell.Text;
            text.VerticalAlignment = VerticalAlignment.Center;
            text.TextTrimming = TextTrimming.CharacterEllipsis;
            text.FontWeight = GetTextBlockFontWeight(cell.Style);
            text.FontStyle = cell.Style == PlasticTableCell.StyleType.Italic ? FontStyle.Italic : FontStyle.Normal;

            IBrush foreground = GetTextBlockForeground(cell.Color, cell.Style);
            if (foreground != null)
                text.Foreground = foreground;

            if (cell.Style == PlasticTableCell.StyleType.Underlined ||
                cell.Style == PlasticTableCell.StyleType.Hyperlink)
                text.TextDecorations = TextDecorations.Underline;

            if (cell.Style == PlasticTableCell.StyleType.MonospacedFont)
                text.FontFamily = new FontFamily("monospace");

            IClickablePlasticTableCell clickable = cell as IClickablePlasticTableCell;
            if (clickable != null && !clickable.IsLinkDisabled && row != null)
            {
                text.Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand);
                text.PointerPressed += (sender, e) => clickable.Click(row);
            }

            result.Children.Add(text);
            result.TextBlock = text;

            if (cell.TextAlignment == PlasticTableCell.Alignment.Right)
                result.HorizontalAlignment = HorizontalAlignment.Right;

            if (!string.IsNullOrEmpty(cell.ToolTip))
                ToolTip.SetTip(result, cell.ToolTip);

            if (cell.ToolTipContent != null)
                ToolTip.SetTip(result, cell.ToolTipContent);

            return result;
        }

        public static FontWeight GetTextBlockFontWeight(PlasticTableCell.StyleType style)
        {
            return style == PlasticTableCell.StyleType.ImageTextEmphasis ||
                   style == PlasticTableCell.StyleType.Large ?
                FontWeight.SemiBold : FontWeight.Normal;
        }

        public static IBrush GetTextBlockForeground(
            PlasticTableCell.StyleType style, PlasticTableCell.ColorType color)
        {
            return GetTextBlockForeground(color, style);
        }

        /// <summary>
        /// null keeps the table's own foreground.
        /// </summary>
        public static IBrush GetTextBlockForeground(
            PlasticTableCell.ColorType color, PlasticTableCell.StyleType style)
        {
            switch (color)
            {
                case PlasticTableCell.ColorType.Error:
                case PlasticTableCell.ColorType.MustNot:
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ErrorText);
                case PlasticTableCell.ColorType.Warn:
                case PlasticTableCell.ColorType.Pending:
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.WarningForeground);
                case PlasticTableCell.ColorType.Must:
                case PlasticTableCell.ColorType.SolvedConflict:
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ForegroundSuccess);
                case PlasticTableCell.ColorType.Link:
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.Link);
                case PlasticTableCell.ColorType.Disabled:
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.Text_Disabled);
            }

            switch (style)
            {
                case PlasticTableCell.StyleType.Hyperlink:
                case PlasticTableCell.StyleType.Link:
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.Link);
                case PlasticTableCell.StyleType.DimmedText:
                case PlasticTableCell.StyleType.Secondary:
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.TextSecondary);
            }

            return null;
        }
    }
}
