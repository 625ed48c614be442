/*
 * Shows an icon next to a number, with a tooltip whose localized text includes that number. The
 * panel stays hidden until Update receives a positive count.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.MergeRequest
{
    internal class CommentCountPanel : StackPanel
    {
        internal string Text { get { return mTextBlock.Text; } }

        /// <summary>
        /// Only the tooltip key is stored here. The tooltip itself is set on each Update call so
        /// its text can include the current count.
        /// </summary>
        internal CommentCountPanel(PlasticImages.Name iconName, PlasticLocalization.Name tooltipKeyName)
        {
            mTooltip = tooltipKeyName;
            BuildComponents(iconName, out mTextBlock);
        }

        internal void Update(int count)
        {
            // A count of zero or less hides the panel but leaves the old text and tooltip in
            // place, so Text can still return the last positive count while the panel is hidden.
            IsVisible = count > 0;

            if (!IsVisible)
                return;

            mTextBlock.Text = count.ToString();
            ToolTip.SetTip(this, PlasticLocalization.GetString(mTooltip, count));
        }

        void BuildComponents(
            PlasticImages.Name iconName,
            out TextBlock textBlock)
        {
            Orientation = Orientation.Horizontal;
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            // Starts hidden so nothing appears before the first Update with a positive count.
            IsVisible = false;

            Image image = new Image();
            image.Width = image.Height = 14;
            image.Source = PlasticImages.GetImage(iconName, ThemeBrushes.Name.MainWindowForeground);
            image.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            image.Margin = new Thickness(0, 0, 3, 0);

            textBlock = TextBlocks.CreateTextBlock();
            textBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.DefaultSmall);
            textBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.MainWindowForeground);
            textBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            Children.Add(image);
            Children.Add(textBlock);
        }

        readonly TextBlock mTextBlock;

        readonly PlasticLocalization.Name mTooltip;
    }
}
