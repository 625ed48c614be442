/*
 * Builds one sidebar row for a view type: an optional icon on the left, a text label, and, for
 * sub-items only, a rounded count bubble on the right. The constructor stores the view type and
 * creates all children once, and the update methods then change the icon, text, bubble count and
 * bubble colour in place. Controls that were never built are null: the image when no icon was
 * given, and the bubble on top-level items. The image and bubble update methods return early in
 * those cases.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Theme;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Sidebar
{
    internal class SidebarItem : DockPanel
    {
        internal ViewType ViewType { get { return mViewType; } }
        internal Border CountBubble { get { return mBubbleBorder; } }

        internal SidebarItem(
            ViewType viewType, PlasticImages.Name? icon, string text, bool bIsSubItem = false)
        {
            mViewType = viewType;
            BuildComponents(icon, text, bIsSubItem, out mImage, out mTextBlock, out mBubbleBorder, out mBubbleText);
        }

        internal void UpdateImage(PlasticImages.Name icon)
        {
            if (mImage == null)
                return;

            mImage.Source = PlasticImages.GetImage(icon, ThemeBrushes.Name.ToolbarIcons);
        }

        internal void UpdateText(string text)
        {
            mTextBlock.Text = text;
        }

        internal void UpdateCountBubble(int count)
        {
            if (mBubbleBorder == null)
                return;

            mBubbleText.Text = count.ToString();
            // The number is written even for zero or negative counts, but the bubble is visible
            // only above zero. For example, 3 shows "3" and 0 hides the bubble.
            mBubbleBorder.IsVisible = count > 0;
        }

        internal void SetBubbleSelected(bool bIsSelected)
        {
            if (mBubbleBorder == null)
                return;

            mBubbleBorder.Background = ThemeBrushes.GetBrush(bIsSelected
                ? ThemeBrushes.Name.SidebarSubItemBubbleSelectedBackground
                : ThemeBrushes.Name.SidebarSubItemBubbleBackground);
        }

        void BuildComponents(
            PlasticImages.Name? icon,
            string text,
            bool bIsSubItem,
            out Avalonia.Controls.Image image,
            out TextBlock textBlock,
            out Border bubbleBorder,
            out TextBlock bubbleText)
        {
            // Sub-item rows are shorter, 30 instead of 36.
            Height = bIsSubItem ? 30 : 36;

            image = null;

            if (icon != null)
            {
                image = ControlBuilder.Images.CreateImage(
                    PlasticImages.GetImage((PlasticImages.Name)icon, ThemeBrushes.Name.ToolbarIcons));
                image.Width = IMAGE_SIZE;
                image.Height = IMAGE_SIZE;
                image.VerticalAlignment = VerticalAlignment.Center;

                DockPanel.SetDock(image, Dock.Left);
                Children.Add(image);
            }

            bubbleBorder = null;
            bubbleText = null;

            // The bubble is docked right before the text block is added, so the text, added last,
            // fills the space left between the icon and the bubble.
            if (bIsSubItem)
            {
                BuildCountBubble(out bubbleBorder, out bubbleText);
                DockPanel.SetDock(bubbleBorder, Dock.Right);
                Children.Add(bubbleBorder);
            }

            textBlock = new TextBlock();
            // Without an icon the left margin is 33, which is IMAGE_SIZE plus TEXTBLOCK_MARGIN (18
            // + 15). This makes the text start at the same x as labels in rows that have an icon.
            textBlock.Margin = new Thickness(
                image == null ? 33 : TEXTBLOCK_MARGIN,
                0,
                TEXTBLOCK_MARGIN,
                0);
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.Text = text;

            Children.Add(textBlock);
        }

        static void BuildCountBubble(out Border bubbleBorder, out TextBlock bubbleText)
        {
            bubbleText = new TextBlock();
            bubbleText.HorizontalAlignment = HorizontalAlignment.Center;
            bubbleText.VerticalAlignment = VerticalAlignment.Center;
            bubbleText.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.SidebarSubItemBubbleTextForeground);
            bubbleText.FontSize = 11;

            bubbleBorder = new Border();
            bubbleBorder.CornerRadius = new CornerRadius(10);
            bubbleBorder.Padding = new Thickness(8, 1);
            bubbleBorder.MinWidth = 24;
            bubbleBorder.Margin = new Thickness(0, 0, TEXTBLOCK_MARGIN, 0);
            bubbleBorder.VerticalAlignment = VerticalAlignment.Center;
            bubbleBorder.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.SidebarSubItemBubbleBackground);
            bubbleBorder.Child = bubbleText;
            // The bubble starts hidden until UpdateCountBubble receives a positive count.
            bubbleBorder.IsVisible = false;
        }

        const double TEXTBLOCK_MARGIN = 15;
        const double IMAGE_SIZE = 18;

        readonly Avalonia.Controls.Image mImage;
        readonly TextBlock mTextBlock;

        readonly Border mBubbleBorder;
        readonly TextBlock mBubbleText;

        readonly ViewType mViewType;
    }
}
