/*
 * Draws the rounded "pill" captions that mark a changeset's role in a merge explanation, centered
 * just below the changeset's rectangle. A changeset with one role gets one caption. Otherwise it
 * gets a Base caption with a Destination caption stacked beneath it. Caption text, font, size and
 * colors come from the merge text builder and the theme.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;

using Codice.Client.BaseCommands.BranchExplorer;

using PlasticGui.WorkspaceWindow.Merge;

using AppUiFramework;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing
{
    internal static class ExplainMergeContributorLabelDrawer
    {
        /// <summary>
        /// Entry point. Roles for which HasSingleRole is false are always drawn as the Base plus
        /// Destination pair, whatever combination the role holds.
        /// </summary>
        internal static void DrawContributorLabel(
            DrawingContext context,
            ContributorRole role,
            Rect changesetRectangle)
        {
            if (MergeExplanationTextBuilder.HasSingleRole(role))
            {
                DrawSingleRoleChangesetContributorLabel(
                    context, role, changesetRectangle, false);
                return;
            }

            DrawChangesetBaseDestinationContributorLabel(context, changesetRectangle);
        }

        /// <summary>
        /// The Base caption is drawn first in the top slot. Destination is flagged as the second
        /// caption so it is shifted down below it.
        /// </summary>
        static void DrawChangesetBaseDestinationContributorLabel(
            DrawingContext context,
            Rect changesetRectangle)
        {
            DrawSingleRoleChangesetContributorLabel(
                context,
                ContributorRole.Base,
                changesetRectangle,
                false);

            DrawSingleRoleChangesetContributorLabel(
                context,
                ContributorRole.Destination,
                changesetRectangle,
                true);
        }

        /// <summary>
        /// Sizes a caption from the measured text plus padding, then centers it horizontally under
        /// the changeset. With text 40×14 the box is 60×19 at Bottom+12. A second caption starts at
        /// Bottom+12+19+2 = Bottom+33.
        /// </summary>
        static void DrawSingleRoleChangesetContributorLabel(
            DrawingContext context,
            ContributorRole role,
            Rect changesetRectangle,
            bool isSecondCaption)
        {
            FormattedText contributorText =
                new(
                    MergeExplanationTextBuilder.GetContributorCaption(role),
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.TextRegular)),
                    ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Changeset_ContributorFontSize),
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.ChangesetText_Selected));

            // Padding: 5 units of extra height and 20 of extra width around the text.
            double captionHeight = contributorText.Height + 5;
            double spaceBetweenContributorAndCaptionY = changesetRectangle.Bottom + 12;
            double captionWidth = contributorText.Width + 20;

            if (isSecondCaption)
                spaceBetweenContributorAndCaptionY += captionHeight + 2;

            Rect captionRect = new(
                    changesetRectangle.X + changesetRectangle.Width / 2 - captionWidth / 2,
                    spaceBetweenContributorAndCaptionY,
                    captionWidth,
                    captionHeight);

            // Corner radii of half the height turn the rectangle into a pill with fully round
            // ends. No pen is passed, so there is no outline.
            context.DrawRectangle(
                GetContributorBgBrush(role),
                null,
                captionRect,
                captionRect.Height / 2,
                captionRect.Height / 2);

            // Centers the text inside the pill. For a 60×19 box around 40×14 text, the offsets are
            // 10 and 2.5.
            Point textPoint = new Point(
                captionRect.X + (captionRect.Width - contributorText.Width) / 2,
                captionRect.Y + (captionRect.Height - contributorText.Height) / 2);

            context.DrawText(contributorText, textPoint);
        }

        /// <summary>
        /// Fill color per role. Roles not listed here get a null brush.
        /// </summary>
        static IBrush GetContributorBgBrush(ContributorRole role)
        {
            switch (role)
            {
                case ContributorRole.Destination:
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ThemeColor1);
                case ContributorRole.Incoming:
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ThemeColor2);
                case ContributorRole.Base:
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ThemeColor4);
            }

            return null;
        }
    }
}
