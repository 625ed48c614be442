// Stands in for the UI framework's text block factory and its text style classes.
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class TextBlocks
    {
        public static TextBlock CreateTextBlock()
        {
            return CreateTextBlock(string.Empty);
        }

        public static TextBlock CreateTextBlock(string text)
        {
            TextBlock result = new TextBlock();
            result.Text = text;
            result.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            return result;
        }

        public static TextBlock CreateMultilineTextBlock(string text)
        {
            TextBlock result = CreateTextBlock(text);
            result.TextWrapping = TextWrapping.Wrap;
            return result;
        }

        public static SelectableTextBlock CreateSelectableTextBlock()
        {
            return CreateSelectableTextBlock(string.Empty);
        }

        public static SelectableTextBlock CreateSelectableTextBlock(string text)
        {
            SelectableTextBlock result = new SelectableTextBlock();
            result.Text = text;
            result.TextWrapping = TextWrapping.Wrap;
            return result;
        }

        public static TextBlock CreateSubTitle(string text)
        {
            TextBlock result = CreateTextBlock(text);
            SetHeader(result, "subtitle", 15);
            return result;
        }

        public static SelectableTextBlock CreateSelectableTextBlockAutoTooltip()
        {
            SelectableTextBlock result = CreateSelectableTextBlock();
            result.TextTrimming = TextTrimming.CharacterEllipsis;
            result.PropertyChanged += (sender, e) =>
            {
                if (e.Property == TextBlock.TextProperty)
                    ToolTip.SetTip(result, result.Text);
            };
            return result;
        }

        public static TextBlock CreateTextBlockAutoTooltip()
        {
            TextBlock result = CreateTextBlock();
            result.TextTrimming = TextTrimming.CharacterEllipsis;
            result.PropertyChanged += (sender, e) =>
            {
                if (e.Property == TextBlock.TextProperty)
                    ToolTip.SetTip(result, result.Text);
            };
            return result;
        }

        public static TextBlock CreateTextBlockAutoTooltip(string text)
        {
            TextBlock result = CreateTextBlock(text);
            result.TextTrimming = TextTrimming.CharacterEllipsis;
            ToolTip.SetTip(result, text);
            return result;
        }

        public static TextBlock CreateMultilineTextDescriptorBlock(string text)
        {
            TextBlock result = CreateMultilineTextBlock(text);
            AddTextDescriptorClass(result);
            return result;
        }

        public static TextBlock CreateLabelTextBlock(string text)
        {
            TextBlock result = CreateTextBlock(text);
            result.FontWeight = FontWeight.SemiBold;
            return result;
        }

        public static TextBlock CreateDescriptionTextBlock(string text)
        {
            TextBlock result = CreateMultilineTextBlock(text);
            AddDescriptionClass(result);
            return result;
        }

        public static void AddH1Class(TextBlock textBlock)
        {
            SetHeader(textBlock, "h1", 20);
        }

        public static void AddH2Class(TextBlock textBlock)
        {
            SetHeader(textBlock, "h2", 17);
        }

        public static void AddH3Class(TextBlock textBlock)
        {
            SetHeader(textBlock, "h3", 15);
        }

        public static void AddH4Class(this TextBlock textBlock)
        {
            SetHeader(textBlock, "h4", 13);
        }

        public static void AddH5Class(TextBlock textBlock)
        {
            SetHeader(textBlock, "h5", 12);
        }

        public static void AddDescriptionClass(TextBlock textBlock)
        {
            textBlock.Classes.Add("description");
            textBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextSecondary);
        }

        public static void AddTextDescriptorClass(TextBlock textBlock)
        {
            textBlock.Classes.Add("textDescriptor");
            textBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextSecondary);
        }

        public static void AddErrorClass(TextBlock textBlock)
        {
            textBlock.Classes.Add("error");
            textBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.ErrorText);
        }

        public static void RemoveErrorClass(TextBlock textBlock)
        {
            textBlock.Classes.Remove("error");
            textBlock.ClearValue(TextBlock.ForegroundProperty);
        }

        static void SetHeader(TextBlock textBlock, string styleClass, double fontSize)
        {
            textBlock.Classes.Add(styleClass);
            textBlock.FontSize = fontSize;
            textBlock.FontWeight = FontWeight.SemiBold;
        }
    }
}
