// Stands in for the UI framework's table cell: text, optional icon and tooltip, and the style and
// colour the cell is drawn with.
using System.Collections.Generic;

using Avalonia.Controls.Documents;
using Avalonia.Media;

namespace AppUiFramework.DataGrid.CellPanels
{
    public class PlasticTableCell
    {
        public enum StyleType
        {
            Default,
            Normal,
            Regular,
            Hyperlink,
            Link,
            Underlined,
            DimmedText,
            Secondary,
            Italic,
            Large,
            Icon,
            MonospacedFont,
            SelectedConflict,
            ImageTextEmphasis
        }

        public enum ColorType
        {
            Default,
            Normal,
            Regular,
            Error,
            Warn,
            Pending,
            Must,
            MustNot,
            Link,
            Disabled,
            SolvedConflict
        }

        public enum Alignment
        {
            Normal,
            Left,
            Right
        }

        public const double DEFAULT_SIZE = 16;

        public string Text { get; }
        public string ToolTip { get; }
        public IImage Image { get; }
        public double ImageWidth { get; }
        public double ImageHeight { get; }
        public StyleType Style { get; }
        public ColorType Color { get; }
        public Alignment TextAlignment { get; set; }
        public InlineCollection Inlines { get; }
        public Avalonia.Controls.Control ToolTipContent { get; }
        public IList<string> Values { get; }

        public PlasticTableCell(string text)
            : this(text, null, null, DEFAULT_SIZE, DEFAULT_SIZE, StyleType.Default, ColorType.Default)
        {
        }

        public PlasticTableCell(string text, IImage image)
            : this(text, null, image, DEFAULT_SIZE, DEFAULT_SIZE, StyleType.Default, ColorType.Default)
        {
        }

        public PlasticTableCell(string text, string toolTip)
            : this(text, toolTip, null, DEFAULT_SIZE, DEFAULT_SIZE, StyleType.Default, ColorType.Default)
        {
        }

        public PlasticTableCell(string text, StyleType styleType, ColorType colorType)
            : this(text, null, null, DEFAULT_SIZE, DEFAULT_SIZE, styleType, colorType)
        {
        }

        public PlasticTableCell(string text, IImage image, StyleType styleType)
            : this(text, null, image, DEFAULT_SIZE, DEFAULT_SIZE, styleType, ColorType.Default)
        {
        }

        public PlasticTableCell(string text, IImage image, StyleType styleType, ColorType colorType)
            : this(text, null, image, DEFAULT_SIZE, DEFAULT_SIZE, styleType, colorType)
        {
        }

        /// <summary>
        /// Inlines, when given, replace the plain text when drawn.
        /// </summary>
        public PlasticTableCell(
            string text,
            IImage image,
            StyleType styleType,
            ColorType colorType,
            Alignment alignment,
            InlineCollection inlines)
            : this(text, null, image, DEFAULT_SIZE, DEFAULT_SIZE, styleType, colorType)
        {
            TextAlignment = alignment;
            Inlines = inlines;
        }

        public PlasticTableCell(
            string text,
            string toolTip,
            IImage image,
            InlineCollection inlines,
            double imageWidth,
            double imageHeight,
            StyleType styleType,
            ColorType colorType)
            : this(text, toolTip, image, imageWidth, imageHeight, styleType, colorType)
        {
            Inlines = inlines;
        }

        /// <summary>
        /// The tooltip is a control of its own; the values are what the text sums up.
        /// </summary>
        public PlasticTableCell(
            string text, Avalonia.Controls.Control toolTipContent, IList<string> values, StyleType styleType)
            : this(text, null, null, DEFAULT_SIZE, DEFAULT_SIZE, styleType, ColorType.Default)
        {
            ToolTipContent = toolTipContent;
            Values = values;
        }

        public PlasticTableCell(string text, string toolTip, IImage image, StyleType styleType)
            : this(text, toolTip, image, DEFAULT_SIZE, DEFAULT_SIZE, styleType, ColorType.Default)
        {
        }

        public PlasticTableCell(string text, IImage image, double imageHeight)
            : this(text, null, image, imageHeight, imageHeight, StyleType.Default, ColorType.Default)
        {
        }

        public PlasticTableCell(
            string text, IImage image, double imageWidth, double imageHeight, StyleType styleType)
            : this(text, null, image, imageWidth, imageHeight, styleType, ColorType.Default)
        {
        }

        public PlasticTableCell(string text, StyleType styleType, Alignment alignment)
            : this(text, null, null, DEFAULT_SIZE, DEFAULT_SIZE, styleType, ColorType.Default)
        {
            TextAlignment = alignment;
        }

        public PlasticTableCell(
            string text,
            string toolTip,
            IImage image,
            double imageWidth,
            double imageHeight,
            StyleType styleType,
            ColorType colorType)
        {
            Text = text;
            ToolTip = toolTip;
            Image = image;
            ImageWidth = imageWidth;
            ImageHeight = imageHeight;
            Style = styleType;
            Color = colorType;
        }
    }
}
