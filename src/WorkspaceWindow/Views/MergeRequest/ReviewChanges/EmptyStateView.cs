/*
 * Builds a placeholder panel that shows an image above wrapped, centred text, with both centred
 * vertically in the available space. Callers can get one only through the two factory methods,
 * because the constructor is private. Big uses a 140x128 image, a 20-unit text margin and the H1
 * text class. Small uses a 100x75 image, a 10-unit margin and H2. SetText changes the message
 * after construction, and the image stays the same.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using Images = AppUiFramework.ControlBuilder.Images;
using TextBlocks = AppUiFramework.ControlBuilder.TextBlocks;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges
{
    internal class EmptyStateView : DockPanel
    {
        /// <summary>
        /// Large variant: 140x128 image, 20-unit margin around the text, H1 styling.
        /// </summary>
        internal static EmptyStateView Big(
            string text,
            PlasticImages.Name imageName)
        {
            return new EmptyStateView(
                text,
                BIG_TEXT_MARGIN,
                imageName,
                BIG_IMAGE_WIDTH,
                BIG_IMAGE_HEIGHT,
                useBigFont: true);
        }

        /// <summary>
        /// Compact variant: 100x75 image, 10-unit margin around the text, H2 styling.
        /// </summary>
        internal static EmptyStateView Small(
            string text,
            PlasticImages.Name imageName)
        {
            return new EmptyStateView(
                text,
                SMALL_TEXT_MARGIN,
                imageName,
                SMALL_IMAGE_WIDTH,
                SMALL_IMAGE_HEIGHT,
                useBigFont: false);
        }

        /// <summary>
        /// Only the text block is kept as a field, so the text is the only part that can change
        /// after construction.
        /// </summary>
        internal void SetText(string text)
        {
            mTextBlock.Text = text;
        }

        private EmptyStateView(
            string text,
            int textMargin,
            PlasticImages.Name imageName,
            double imageWidth,
            double imageHeight,
            bool useBigFont)
        {
            BuildComponents(
                text, 
                textMargin,
                imageName, 
                imageWidth, 
                imageHeight, 
                useBigFont);
        }

        private void BuildComponents(
            string text,
            int textMargin,
            PlasticImages.Name imageName,
            double imageWidth,
            double imageHeight,
            bool useBigFont)
        {
            // This inner panel is centred vertically. The image and the text are both docked to
            // the top, so they stack one after the other.
            DockPanel firstElementsPanel = new DockPanel{
                VerticalAlignment = VerticalAlignment.Center};

            StackPanel imagePanel = new StackPanel{
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center};

            // The image is given a fixed size from the chosen variant rather than its own natural
            // size.
            Image image = Images.CreateImage(
                PlasticImages.GetImage(imageName));

            image.Width = imageWidth;
            image.Height = imageHeight;
            // Adds 10 units above and below the image and nothing at the sides.
            image.Margin = new Thickness(0, 10);

            imagePanel.Children.Add(image);

            mTextBlock = TextBlocks.CreateTextBlock(text);
            SetFontSize(mTextBlock, useBigFont);
            // Wrapping with centred alignment keeps long messages inside the panel width.
            mTextBlock.TextWrapping = TextWrapping.Wrap;
            mTextBlock.TextAlignment = TextAlignment.Center;
            // Sets the same margin on all four sides, for example 20 for Big.
            mTextBlock.Margin = new Thickness(textMargin);

            // Both children dock to the top, so the order they are added in (image first) puts the
            // image above the text.
            DockPanel.SetDock(imagePanel, Avalonia.Controls.Dock.Top);
            DockPanel.SetDock(mTextBlock, Avalonia.Controls.Dock.Top);

            firstElementsPanel.Children.Add(imagePanel);
            firstElementsPanel.Children.Add(mTextBlock);

            Children.Add(firstElementsPanel);
        }

        /// <summary>
        /// Picks the size through a style class rather than a numeric font size, and applies
        /// exactly one of H1 or H2.
        /// </summary>
        static void SetFontSize(
            TextBlock label,
            bool useBigFont)
        {
            if (useBigFont)
            {
                TextBlocks.AddH1Class(label);
                return;
            }

            TextBlocks.AddH2Class(label);
        }

        TextBlock mTextBlock;

        const double BIG_IMAGE_WIDTH = 140;
        const double BIG_IMAGE_HEIGHT = 128;
        const double SMALL_IMAGE_WIDTH = 100;
        const double SMALL_IMAGE_HEIGHT = 75;
        const int BIG_TEXT_MARGIN = 20;
        const int SMALL_TEXT_MARGIN = 10;
    }
}
