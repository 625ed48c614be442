/*
 * Static factories that give every status section the same icon, title, description and separator
 * styling. The shared 20-unit icon size also sets the description's left margin, so descriptions
 * line up under the title text and not under the icon.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel
{
    internal static class MergeRequestStatusSectionBuilder
    {
        internal static Image CreateStatusIcon()
        {
            // Created with no image; each section sets Source once it knows its state.
            Image result = ControlBuilder.Images.CreateImage(null, STATUS_ICON_SIZE);

            result.VerticalAlignment = VerticalAlignment.Center;
            // The 2-unit top margin nudges the icon down to line up with the title text.
            result.Margin = new Thickness(0f, 2f, 0f, 0f);

            return result;
        }

        internal static TextBlock CreateSectionTitleTextBlock(bool isForMergeWindow)
        {
            TextBlock result = ControlBuilder.TextBlocks.CreateTextBlock();

            result.FontWeight = FontWeight.SemiBold;
            result.VerticalAlignment = VerticalAlignment.Center;
            result.Margin = ControlBuilder.Margin.DefaultLeft;

            // H4 in the merge window, H5 elsewhere such as the tooltip.
            if (isForMergeWindow)
                ControlBuilder.TextBlocks.AddH4Class(result);
            else
                ControlBuilder.TextBlocks.AddH5Class(result);

            return result;
        }

        internal static TextBlock BuildDescriptionTextBlock(string text)
        {
            TextBlock result = ControlBuilder.TextBlocks.CreateTextBlock(text);

            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.LowEmphasisForeground);
            result.HorizontalAlignment = HorizontalAlignment.Left;

            return result;
        }

        /// <summary>
        /// Left indent = icon width + the title's left margin; with a default left margin of 5 this
        /// would be 20 + 5 = 25, and the top margin of 5 separates it from the title.
        /// </summary>
        internal static Thickness BuildDescriptionMargin()
        {
            return new Thickness(
                STATUS_ICON_SIZE + ControlBuilder.Margin.DefaultLeft.Left,
                5.0,
                0.0,
                0.0);
        }

        internal static Panel CreateSectionSeparator()
        {
            Panel horizontalSeparator = ControlBuilder.Separators.CreateHorizontalSeparator();
            // Gives 10 units of space above and below the line.
            horizontalSeparator.Margin = new Thickness(0.0, 10.0, 0.0, 10.0);

            return horizontalSeparator;
        }

        const double STATUS_ICON_SIZE = 20;
    }
}
