/*
 * Maps a merge request status to the colour, icon and localized text of its badge, and a health
 * state to an optional warning or error icon. GetBrush drives both the badge colour and the icon
 * tint, except for the default case, whose draft icon is requested without a brush. GetBadgeWidth
 * builds and measures a throwaway badge for every status value. It returns the widest result, so
 * callers can give all badges one width that fits any status.
 */
using System;
using Avalonia;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    internal static class MergeRequestStatusVisuals
    {
        internal static void UpdateBadgeStatus(
            BadgePanel badge,
            MergeRequestStatus status)
        {
            badge.Color = GetColor(status);
            badge.Icon = GetIcon(status);
            badge.Text = GetText(status);
        }

        /// <summary>
        /// Exposed on its own so callers can reuse the status colour outside a badge.
        /// </summary>
        internal static Color GetColor(MergeRequestStatus status)
        {
            return ThemeBrushes.GetBrushColor(
                GetBrush(status));
        }

        internal static IImage? GetIcon(MergeRequestStatus status)
        {
            ThemeBrushes.Name brush = GetBrush(status);

            switch (status)
            {
                case MergeRequestStatus.Published:
                    return PlasticImages.GetImage(
                        PlasticImages.Name.StatusOpen,
                        brush);
                case MergeRequestStatus.Closed:
                    return PlasticImages.GetImage(
                        PlasticImages.Name.StatusClosed,
                        brush);
                case MergeRequestStatus.Approved:
                    return PlasticImages.GetImage(
                        PlasticImages.Name.MergeStatusApproved,
                        brush);
                case MergeRequestStatus.ChangesRequested:
                    return PlasticImages.GetImage(
                        PlasticImages.Name.MergeStatusPendingReanalysis,
                        brush);
                // Statuses not listed, such as a draft, get the draft icon with no brush, so it is
                // not tinted like the others.
                default:
                    return PlasticImages.GetImage(
                        PlasticImages.Name.StatusDraft);
            }
        }

        /// <summary>
        /// Only Outdated (warning) and HasConflicts (error) have an icon. Every other health value
        /// returns null, so callers can hide the icon.
        /// </summary>
        internal static IImage? GetHealthIcon(
            MergeRequestHealth.Status health)
        {
            if (health == MergeRequestHealth.Status.Outdated)
                return PlasticImages.GetImage(
                    PlasticImages.Name.MergeOutdated,
                    ThemeBrushes.Name.ForegroundWarning);
            if (health == MergeRequestHealth.Status.HasConflicts)
                return PlasticImages.GetImage(
                    PlasticImages.Name.MergeHasConflicts,
                    ThemeBrushes.Name.ForegroundError);
            return null;
        }

        internal static string GetText(MergeRequestStatus status)
        {
            switch (status)
            {
                case MergeRequestStatus.Published:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.OpenedStatus);
                case MergeRequestStatus.Closed:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.ClosedStatus);
                case MergeRequestStatus.Approved:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.ApprovedStatus);
                case MergeRequestStatus.ChangesRequested:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.ChangesRequestedStatus);
                // Unlisted statuses get empty text, so a draft badge shows only its icon and
                // colour.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Each call builds a new badge for every enum value, so the result is better cached by the
        /// caller than recomputed per row.
        /// </summary>
        internal static double GetBadgeWidth()
        {
            double result = 0;

            foreach (MergeRequestStatus mrStatus in Enum.GetValues(
                         typeof(MergeRequestStatus)))
            {
                BadgePanel panel = new();

                // The font is set before measuring because the text width depends on it. Without
                // it, the badge would be measured with the default font and the width might not
                // fit the real badge.
                TextElement.SetFontFamily(
                    panel,
                    ThemeFontFamilies.GetFontFamily(
                        ThemeFontFamilies.Name.RegularText));

                UpdateBadgeStatus(panel, mrStatus);

                // An infinite size puts no limit on the measure, so DesiredSize is the badge's
                // natural width.
                panel.Measure(Size.Infinity);

                result = Math.Max(result, panel.DesiredSize.Width);
            }

            // Rounded up so the widest badge never gets clipped by a fraction of a pixel. For
            // example, widths 71.2 and 88.4 give 89.
            return Math.Ceiling(result);
        }

        static ThemeBrushes.Name GetBrush(MergeRequestStatus status)
        {
            switch (status)
            {
                case MergeRequestStatus.Approved:
                    return ThemeBrushes.Name.ForegroundSuccess;
                case MergeRequestStatus.ChangesRequested:
                    return ThemeBrushes.Name.ForegroundWarning;
                case MergeRequestStatus.Closed:
                    return ThemeBrushes.Name.ForegroundLink;
                // Published and any unlisted status use the information colour.
                default:
                    return ThemeBrushes.Name.ForegroundInformation;
            }
        }
    }
}
