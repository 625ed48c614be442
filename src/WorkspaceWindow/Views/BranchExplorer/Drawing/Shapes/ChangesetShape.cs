using System;

using Avalonia;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;

using AppUiFramework.Theme;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.Common.Threading;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes
{
    /// <summary>
    /// A changeset: a filled circle in its colour, a house inside for the workspace's changeset, a
    /// dashed border for the changeset a pending merge will create, and its number below.
    /// </summary>
    internal class ChangesetShape : BrExShape
    {
        internal ChangesetDrawInfo ChangesetDraw
        {
            get { return VirtualShape.DrawInfo as ChangesetDrawInfo; }
        }

        internal ChangesetShape(VirtualShape virtualShape, ColorProvider colorProvider)
            : base(virtualShape)
        {
            mColorProvider = colorProvider;
        }

        internal override bool HasContextMenu()
        {
            return true;
        }

        protected override Geometry CreateDefiningGeometry()
        {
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
                    context.DrawGeometry(null, new Pen(
                        ThemeBrushes.GetBrush(ThemeBrushes.Name.Warn),
                        VirtualShape.IsCurrentSearchResult ? 4 : 2),
                        new EllipseGeometry(new Rect(-5, -5, 40, 40)));
                }

                context.DrawGeometry(
                    bIsCheckout ? null : BrExBrushes.Changeset.GetFillBrush(color),
                    BrExPens.Changeset.GetBorderPen(
                        IsSelected ? ThemeBrushes.GetBrushColor(ThemeBrushes.Name.ChangesetText_Selected) : color,
                        bIsCheckout),
                    DefiningGeometry);

                if (ChangesetDraw.IsWorkspaceChangeset)
                {
                    context.DrawGeometry(
                        Avalonia.Media.Brushes.White,
                        BrExPens.Changeset.GetHomeGlyphBorderPen(Avalonia.Media.Colors.White),
                        BranchExplorerGeometries.Home);
                }

                if (DisplayOptions.DisplayChangesetNumbers)
                {
                    TextDrawer.DrawCenteredText(
                        context, mNumberText, new Rect(-20, 32, 70, mNumberText.Height));
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        TextLayout mNumberText;

        readonly ColorProvider mColorProvider;
    }
}
