/*
 * Maps a code review status to what its badge shows: a theme colour, a tinted icon and localized
 * text. Pending, Commented and Reviewed each get their own icon and text. Any other value gets no
 * icon, empty text and the information colour. GetBrush supplies both the badge colour and the
 * icon tint, so the two always match.
 */
using Avalonia.Media;

using Codice.CM.Common;
using PlasticGui;
using AppUiFramework.Controls;
using AppUiFramework;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    internal static class CodeReviewStatusVisuals
    {
        internal static void UpdateBadgeStatus(BadgePanel badge, CodeReviewStatus status)
        {
            // The same brush is used for the badge colour and, inside GetIcon, for the icon tint.
            ThemeBrushes.Name brush = GetBrush(status);

            badge.Color = ThemeBrushes.GetBrushColor(brush);
            badge.Icon = GetIcon(status);
            badge.Text = GetText(status);
        }

        static IImage? GetIcon(CodeReviewStatus status)
        {
            ThemeBrushes.Name brush = GetBrush(status);

            switch (status)
            {
                case CodeReviewStatus.Pending:
                    return PlasticImages.GetImage(
                        PlasticImages.Name.Clock, brush);
                case CodeReviewStatus.Commented:
                    return PlasticImages.GetImage(
                        PlasticImages.Name.Comment, brush);
                case CodeReviewStatus.Reviewed:
                    return PlasticImages.GetImage(
                        PlasticImages.Name.Eye, brush);
                // Statuses other than the three handled ones leave the badge without an icon.
                default:
                    return null;
            }
        }

        static string GetText(CodeReviewStatus status)
        {
            switch (status)
            {
                case CodeReviewStatus.Pending:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.PendingStatus);
                case CodeReviewStatus.Commented:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.CommentedStatus);
                case CodeReviewStatus.Reviewed:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.ReviewedStatus);
                // Unhandled statuses get empty text, so the badge shows only its colour.
                default:
                    return string.Empty;
            }
        }

        static ThemeBrushes.Name GetBrush(CodeReviewStatus status)
        {
            switch (status)
            {
                case CodeReviewStatus.Commented:
                    return ThemeBrushes.Name.ForegroundWarning;
                case CodeReviewStatus.Reviewed:
                    return ThemeBrushes.Name.ForegroundSuccess;
                // Pending falls here too, so it shares the information colour with any unhandled
                // value.
                default:
                    return ThemeBrushes.Name.ForegroundInformation;
            }
        }
    }
}
