/*
 * Builds a centered vertical stack with a fixed-size image above a wrapping, centered text block.
 * The image is set once at construction, and the text can be replaced at any time through
 * SetExplanationText and read back through ExplanationText.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.Locks
{
    /// <summary>
    /// Shown instead of the locks list when there is nothing to list: an image and why.
    /// </summary>
    internal class EmptyStatePanel : StackPanel
    {
        internal string ExplanationText { get { return mExplanationTextBlock.Text; } }

        internal EmptyStatePanel(IImage image)
        {
            Spacing = 10;
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            Image emptyStateImage = ControlBuilder.Images.CreateImage(image);
            // Both sides are forced to 48 units whatever the source image's size, so every empty
            // state takes the same space.
            emptyStateImage.Width = emptyStateImage.Height = IMAGE_SIZE;

            mExplanationTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mExplanationTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            // Wrapping lets a long explanation break within the width the centered stack receives.
            mExplanationTextBlock.TextWrapping = TextWrapping.Wrap;

            Children.Add(emptyStateImage);
            Children.Add(mExplanationTextBlock);
        }

        internal void SetExplanationText(string explanationText)
        {
            mExplanationTextBlock.Text = explanationText;
        }

        readonly TextBlock mExplanationTextBlock;

        const int IMAGE_SIZE = 48;
    }
}
