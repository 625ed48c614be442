/*
 * Shows a review's status as a rounded, bordered badge with an icon and a label, both picked from
 * an integer status id. The constructor builds the badge for the starting id, and SetStatus swaps
 * the text and image in place without rebuilding any controls.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Layout;

using PlasticGui;
using AppUiFramework;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Header
{
    internal class StatusIcon : Border
    {
        TextBlock mTextBlock;
        Image mImage;

        /// <summary>
        /// The initial id is applied inside BuildComponents, so the badge is already filled in at
        /// construction.
        /// </summary>
        internal StatusIcon(int statusId)
        {
            BuildComponents(statusId);
        }

        /// <summary>
        /// Both text and image must be updated together; an unknown id blanks both.
        /// </summary>
        internal void SetStatus(int statusId)
        {
            mTextBlock.Text = GetStatusTextFromId(statusId);
            mImage.Source = GetStatusImageFromId(statusId);
        }

        void BuildComponents(int statusId)
        {
            // The 21 maximum height and the corner radius of 10 give the badge its pill shape; the
            // 17-pixel icon fits inside that height.
            CornerRadius = new CornerRadius(10);
            MaxHeight = 21;
            BorderThickness = new Thickness(1);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.Border);

            StackPanel statusPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(8, 0, 10, 0)
            };

            mTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();

            mTextBlock.FontWeight = FontWeight.DemiBold;
            mTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mTextBlock.Text = GetStatusTextFromId(statusId);

            mImage = ControlBuilder.Images.CreateImage(null);
            mImage.Width = mImage.Height = 17;
            mImage.Margin = ControlBuilder.Margin.DefaultRight;
            mImage.VerticalAlignment = VerticalAlignment.Center;
            mImage.Source = GetStatusImageFromId(statusId);

            statusPanel.Children.Add(mImage);
            statusPanel.Children.Add(mTextBlock);

            Child = statusPanel;
        }

        /// <summary>
        /// Ids 0, 1 and 2 mean under review, reviewed and rework required. These ids do not match
        /// StatusPopup's button indexes, where 1 is rework required and 2 is reviewed. Any other id
        /// yields an empty string.
        /// </summary>
        static string GetStatusTextFromId(int statusId)
        {
            switch (statusId)
            {
                case 0:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusUnderReview);
                case 1:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusReviewed);
                case 2:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusReworkRequired);
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Uses the same id mapping as the text, tinting each icon with a theme brush. An unknown
        /// id returns null, which leaves the image empty.
        /// </summary>
        static IImage GetStatusImageFromId(int statusId)
        {
            switch (statusId)
            {
                case 0:
                    return PlasticImages.GetImage(
                        PlasticImages.Name.StatusWarning, ThemeBrushes.Name.FontPrimary);
                case 1:
                    return PlasticImages.GetImage(
                        PlasticImages.Name.StatusOk, ThemeBrushes.Name.Ok);
                case 2:
                    return PlasticImages.GetImage(
                        PlasticImages.Name.StatusDanger, ThemeBrushes.Name.Error);
                default:
                    return null;
            }
        }
    }
}
