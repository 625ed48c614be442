/*
 * Draws one changeset from a shared circle geometry, layering in order a search-result ring, the
 * filled or outlined circle, a merge contributor label and a home glyph, then the text the display
 * options ask for. Building the geometry also builds the number's text layout, and Render reads
 * DefiningGeometry before it draws the number, so the layout exists by then. Comments and owner
 * names come from the two resolvers, keyed by the BrExChangeset in the draw info's Tag. Either
 * resolver may be null, which leaves that text out.
 */
using System;

using Avalonia;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;

using AppUiFramework.Theme;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.Common.Threading;
using PlasticGui.WorkspaceWindow.BranchExplorer;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Popups;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes
{
    /// <summary>
    /// A changeset: a filled circle in its colour, a house inside for the workspace's changeset, a
    /// dashed border for the changeset a pending merge will create, its number below, and as the
    /// display options ask, its comment under that and its owner's avatar at its top right.
    /// </summary>
    internal class ChangesetShape : BrExShape
    {
        internal ChangesetDrawInfo ChangesetDraw
        {
            get { return VirtualShape.DrawInfo as ChangesetDrawInfo; }
        }

        internal ChangesetShape(
            VirtualShape virtualShape,
            ColorProvider colorProvider,
            AsyncChangesetCommentResolver commentResolver,
            AsyncUserNameResolver userNameResolver)
            : base(virtualShape)
        {
            mColorProvider = colorProvider;
            mCommentResolver = commentResolver;
            mUserNameResolver = userNameResolver;

            // Every changeset owns a general tooltip popup, registered as a logical child and
            // disposed with the shape.
            SetTooltipPopup(new BrExShapeTooltipPopup(this));
        }

        internal override bool HasContextMenu()
        {
            return true;
        }

        protected override Geometry CreateDefiningGeometry()
        {
            // The number layout is built here as a side effect, so it is rebuilt exactly when the
            // cached geometry is rebuilt.
            mNumberText = new TextLayout(
                ChangesetDraw.Caption,
                new Typeface(ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Default)),
                ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SmallText),
                BrExBrushes.Label.GetCaptionForegroundBrush(false));

            return BranchExplorerGeometries.Changeset;
        }

        public override void Render(DrawingContext context)
        {
            try
            {
                base.Render(context);

                Color color = mColorProvider.GetChangesetColor(ChangesetDraw);
                bool bIsCheckout = ChangesetDraw.IsCheckoutChangeset;

                if (VirtualShape.IsSearchResult)
                {
                    // The ring is a 40-wide circle from -5 to 35 on each axis, centred at (15,
                    // 15). The current search hit gets a pen of 4, other hits a pen of 2.
                    context.DrawGeometry(null, new Pen(
                        ThemeBrushes.GetBrush(ThemeBrushes.Name.Warn),
                        VirtualShape.IsCurrentSearchResult ? 4 : 2),
                        new EllipseGeometry(new Rect(-5, -5, 40, 40)));
                }

                // The changeset a pending merge will create gets no fill, and its border pen is
                // requested with the checkout flag.
                context.DrawGeometry(
                    bIsCheckout ? null : BrExBrushes.Changeset.GetFillBrush(color),
                    BrExPens.Changeset.GetBorderPen(
                        IsSelected ? ThemeBrushes.GetBrushColor(ThemeBrushes.Name.ChangesetText_Selected) : color,
                        bIsCheckout),
                    DefiningGeometry);

                if (ChangesetDraw.ContributorRole != ContributorRole.None)
                {
                    ExplainMergeContributorLabelDrawer.DrawContributorLabel(
                        context, ChangesetDraw.ContributorRole, DefiningGeometry.Bounds);
                }

                if (ChangesetDraw.IsWorkspaceChangeset)
                {
                    context.DrawGeometry(
                        Avalonia.Media.Brushes.White,
                        BrExPens.Changeset.GetHomeGlyphBorderPen(Avalonia.Media.Colors.White),
                        BranchExplorerGeometries.Home);
                }

                if (DisplayOptions.DisplayChangesetNumbers)
                {
                    // The 70-wide box starting at -20 centres the number on x = 15, 32 below the
                    // origin.
                    TextDrawer.DrawCenteredText(
                        context, mNumberText, new Rect(-20, 32, 70, mNumberText.Height));
                }

                // Comment and avatar are both skipped for the checkout changeset, even when their
                // options are on.
                if (DisplayOptions.DisplayChangesetComments && !bIsCheckout && mCommentResolver != null)
                    DrawComment(context, mCommentResolver.GetComment(((BrExChangeset)ChangesetDraw.Tag).Id));

                if (DisplayOptions.DisplayUserAvatar && !bIsCheckout && mUserNameResolver != null)
                    DrawAvatar(context, mUserNameResolver.GetUserName(((BrExChangeset)ChangesetDraw.Tag).Owner));
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        void DrawComment(DrawingContext context, string comment)
        {
            // A null or empty comment draws nothing on this pass; the next Render asks the
            // resolver again.
            if (string.IsNullOrEmpty(comment))
                return;

            // The layout is cached and rebuilt only when the resolved text differs from the text
            // it was made from.
            if (mCommentText == null || mComment != comment)
            {
                mComment = comment;
                // Only the first line is shown, trimmed and cut with an ellipsis past 66 pixels,
                // so "Fix build\nDetails" shows "Fix build".
                mCommentText = new TextLayout(
                    comment.Split('\n')[0].Trim(),
                    new Typeface(ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Default)),
                    ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SmallText),
                    BrExBrushes.Label.GetCaptionForegroundBrush(false),
                    textTrimming: TextTrimming.CharacterEllipsis,
                    maxWidth: COMMENT_WIDTH);
            }

            // The comment sits under the number when numbers are shown, and otherwise where the
            // number would be. Its box starts at (30 - 66) / 2 = -18, so its centre lands on x =
            // 15 like the number's.
            double top = 32 + (DisplayOptions.DisplayChangesetNumbers ? mNumberText.Height : 0);
            TextDrawer.DrawCenteredText(context, mCommentText,
                new Rect((30 - COMMENT_WIDTH) / 2, top, COMMENT_WIDTH, mCommentText.Height));
        }

        // A disc in the owner's avatar colour with the initial of their name.
        void DrawAvatar(DrawingContext context, string userName)
        {
            // A null or empty name leaves the avatar out.
            if (string.IsNullOrEmpty(userName))
                return;

            // A 16-pixel disc centred at (28, 0), so half of it lies above the control's top edge.
            Rect bounds = new Rect(20, -8, 16, 16);
            context.DrawEllipse(ThemeBrushes.GetAvatarBrush(userName), new Pen(Avalonia.Media.Brushes.White, 1),
                bounds.Center, bounds.Width / 2, bounds.Height / 2);

            // The initial's layout is made anew on each draw at size 9; a name "dev" shows "D".
            TextDrawer.DrawCenteredText(context, new TextLayout(
                userName.Substring(0, 1).ToUpperInvariant(),
                new Typeface(ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Default)),
                9, Avalonia.Media.Brushes.White), bounds);
        }

        const double COMMENT_WIDTH = 66;

        TextLayout mNumberText;
        TextLayout mCommentText;
        /// <summary>
        /// The comment text that mCommentText was built from, compared to detect a change.
        /// </summary>
        string mComment;

        readonly ColorProvider mColorProvider;
        readonly AsyncChangesetCommentResolver mCommentResolver;
        readonly AsyncUserNameResolver mUserNameResolver;
    }
}
