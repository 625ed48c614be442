/*
 * Builds a left-aligned flat button with a hand cursor for a built-in filter. Its content is a
 * horizontal row holding a 12-pixel built-in-filter icon, then the given name as text. It borrows
 * its padding from BuildSavedFilterButton, so built-in and saved filter buttons line up.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;

using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    internal static class BuildBuiltInFilterButton
    {
        internal static Button Build(string name)
        {
            Button button = ControlBuilder.Buttons.CreateFlatButton();

            button.Content = BuildBuiltInFilterButtonContent(name);
            // With a zero minimum height, only the content and the padding set the button's
            // height.
            button.MinHeight = 0;
            button.Padding = BuildSavedFilterButton.FilterButtonPadding;
            button.HorizontalAlignment = HorizontalAlignment.Left;
            button.Cursor = Cursors.Hand;

            return button;
        }

        static Panel BuildBuiltInFilterButtonContent(string name)
        {
            var panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            // 4 pixels of spacing keep the icon apart from the name.
            panel.Spacing = 4;

            Image buttonImage = ControlBuilder.Buttons.CreateButtonImage(
                PlasticImages.GetImage(PlasticImages.Name.FilterBuiltIn),
                12);

            TextBlock textBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            textBlock.Text = name;

            panel.Children.Add(buttonImage);
            panel.Children.Add(textBlock);

            return panel;
        }
    }
}
