/*
 * Builds a placeholder shown where there is no content: an image above a wrapped, centered line of
 * text, centered vertically. Callers pick one of two sizes through the Big and Small factories,
 * which differ only in image size, text margin and heading style. SetText can replace the text
 * later.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges
{
    internal class EmptyStateView : DockPanel
    {
        /// <summary>
        /// Big uses a 140 by 128 image, a 20 unit text margin and the H1 text class.
        /// </summary>
        internal static EmptyStateView Big(string text, PlasticImages.Name imageName)
        {
            return new EmptyStateView(
                text,
                BIG_TEXT_MARGIN,
                imageName,
                BIG_IMAGE_WIDTH, BIG_IMAGE_HEIGHT,
                true);
        }

        /// <summary>
        /// Small uses a 100 by 75 image, a 10 unit text margin and the H2 text class.
        /// </summary>
        internal static EmptyStateView Small(string text, PlasticImages.Name imageName)
        {
            return new EmptyStateView(
                text,
                SMALL_TEXT_MARGIN,
                imageName,
                SMALL_IMAGE_WIDTH, SMALL_IMAGE_HEIGHT,
                false);
        }

        internal void SetText(string text)
        {
            mTextBlock.Text = text;
        }

        /// <summary>
        /// Private, so instances come only from Big and Small.
        /// </summary>
        EmptyStateView(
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

        void BuildComponents(
            string text,
            int textMargin,
            PlasticImages.Name imageName,
            double imageWidth,
            double imageHeight,
            bool useBigFont)
        {
            DockPanel contentDockPanel = new DockPanel();
            // Centers the image and the text together as one unit inside the outer panel.
            contentDockPanel.VerticalAlignment = VerticalAlignment.Center;

            StackPanel imageStackPanel = new StackPanel();
            imageStackPanel.Orientation = Orientation.Horizontal;
            imageStackPanel.HorizontalAlignment = HorizontalAlignment.Center;

            Avalonia.Controls.Image image = Images.CreateImage(
                PlasticImages.GetImage(imageName));

            image.Width = imageWidth;
            image.Height = imageHeight;
            // Leaves ten units above and below the image and none at the sides.
            image.Margin = new Thickness(0, 10);

            imageStackPanel.Children.Add(image);

            mTextBlock = TextBlocks.CreateTextBlock(text);

            SetFontSize(mTextBlock, useBigFont);

            mTextBlock.TextWrapping = TextWrapping.Wrap;
            mTextBlock.TextAlignment = TextAlignment.Center;
            mTextBlock.Margin = new Thickness(textMargin);

            // Both are docked to the top, so they stack in the order they are added: image first,
            // then text.
            DockPanel.SetDock(imageStackPanel, Dock.Top);
            DockPanel.SetDock(mTextBlock, Dock.Top);

            contentDockPanel.Children.Add(imageStackPanel);
            contentDockPanel.Children.Add(mTextBlock);

            Children.Add(contentDockPanel);
        }

        static void SetFontSize(TextBlock label, bool useBigFont)
        {
            // The font size comes from a style class rather than a numeric size: H1 when big, H2
            // otherwise.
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
