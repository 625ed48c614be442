/*
 * Draws a label marker as a coloured outline with a caption above it listing up to three label
 * names. While the pointer is over that caption, it shows every name in a boxed list raised above
 * other shapes. Entering the shape calls Expand, which sets target values on styled properties;
 * DoubleTransitions animate those values, and OnPropertyChanged turns them into a scale transform
 * and glow repaints. Leaving calls Collapse, which starts a 300 ms cooldown timer. An entry during
 * the cooldown is only scheduled, and the timer's tick later runs it on the UI thread.
 */
using System;
using System.Linq;
using System.Timers;

using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Avalonia.Threading;
using AppUiFramework;
using AppUiFramework.Theme;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.Common.Threading;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Popups;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes
{
    internal class LabelShape : BrExShape
    {
        internal LabelDrawInfo LabelDraw
        {
            get { return this.VirtualShape.DrawInfo as LabelDrawInfo; }
        }

        internal LabelShape(VirtualShape virtualShape, ColorProvider colorProvider)
            : base(virtualShape)
        {
            this.mColorProvider = colorProvider;
            // SetupHoverEffects installs the ScaleTransform that OnPropertyChanged writes into
            // when HoverScale changes.
            SetupHoverEffects();

            mReopenCooldownTimer.Elapsed += ReopenCooldownTimer_Tick;

            SetTooltipPopup(new BrExShapeTooltipPopup(this));
        }


        internal override void Dispose()
        {
            // The timer is stopped and unhooked before disposal so that no late Elapsed event
            // posts an Expand for a disposed shape. Collapse starts it through a null-conditional
            // call, so after disposal Collapse does not restart it.
            mReopenCooldownTimer.Stop();
            mReopenCooldownTimer.Elapsed -= ReopenCooldownTimer_Tick;
            mReopenCooldownTimer.Dispose();
            mReopenCooldownTimer = null;
            base.Dispose();
        }

        internal override bool HasContextMenu()
        {
            return true;
        }

        protected override Geometry CreateDefiningGeometry()
        {
            // All label shapes share this geometry, and the caption rectangles are sized from its
            // bounds.
            Geometry result = BranchExplorerGeometries.Label;

            // The summary caption may be up to CAPTION_EXTRA_MARGIN wider than the marker and is
            // trimmed with an ellipsis beyond that. Its brush reflects IsSelected as it was when
            // the geometry was created.
            this.mCaptionTextLayout = new TextLayout(
                GetLabelCaptions(LabelDraw.Labels, MAX_LABEL_CAPTIONS),
                new Typeface(ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Default)),
                ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SmallText),
                BrExBrushes.Label.GetCaptionForegroundBrush(IsSelected),
                textAlignment: TextAlignment.Center,
                textTrimming: TextTrimming.CharacterEllipsis,
                maxWidth: result.Bounds.Width + CAPTION_EXTRA_MARGIN
                );

            // The negative Y places the caption above the marker, with its bottom CAPTION_MARGIN
            // units above the shape's top edge.
            this.mCaptionRectangle = new Rect(
                0,
                -mCaptionTextLayout.Height - CAPTION_MARGIN,
                result.Bounds.Width,
                mCaptionTextLayout.Height
                );

            // The full list has no maximum width and always uses the selected-caption brush.
            this.mAllLabelsTextLayout = new TextLayout(
                GetAllLabelCaptions(LabelDraw.Labels),
                new Typeface(ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Default)),
                ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SmallText),
                BrExBrushes.Label.GetCaptionForegroundBrush(isSelected: true),
                textAlignment: TextAlignment.Center);

            // The full list is centered over the marker. The X becomes negative when the text is
            // wider than the marker, letting the list extend on both sides.
            this.mAllLabelsCaptionRectangle = new Rect(
                (result.Bounds.Width - mAllLabelsTextLayout.Width) / 2,
                -mAllLabelsTextLayout.Height - CAPTION_MARGIN,
                mAllLabelsTextLayout.Width,
                mAllLabelsTextLayout.Height
                );

            return result;
        }

        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);

            PointerPoint currentPoint = e.GetCurrentPoint(this);

            // No hover effect starts while a left or right button is held as the pointer enters.
            if (currentPoint.Properties.IsLeftButtonPressed ||
                currentPoint.Properties.IsRightButtonPressed)
                return;

            // During the cooldown that follows a Collapse, expansion is only recorded.
            // ReopenCooldownTimer_Tick performs it if the pointer is still inside when the timer
            // fires.
            if (mReopenCooldownTimer.Enabled)
            {
                mIsExpandScheduled = true;
            }
            else
                Expand();
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);

            PointerPoint pointerPoint = e.GetCurrentPoint(this);

            // The test uses the summary caption area, not the larger full-list area, so the list
            // opens only when the pointer is over the short caption.
            this.IsMouseInsideCaptionRectangle =
                this.mCaptionRectangle.Contains(pointerPoint.Position);
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);
            // Clearing the flag stops a pending cooldown tick from expanding the shape after the
            // pointer has left.
            mIsExpandScheduled = false;
            Collapse();
        }

        public override void Render(DrawingContext context)
        {
            try
            {
                base.Render(context);

                // With labels hidden, nothing beyond the base rendering is drawn.
                if (!DisplayOptions.DisplayLabels)
                    return;

                Color color = mColorProvider.GetLabelColor(this, IsMultiLabelSelected());

                // The glow is drawn before the outline so the outline sits on top. It uses the
                // unbrightened colour.
                DrawGlowRing(context, color);

                // Only the outline is brightened while hovered.
                if (mIsHovered)
                    color = color.Brighten(HoverBrightenAmount);

                context.DrawGeometry(
                    null,
                    BrExPens.Label.GetLabelPen(color),
                    this.DefiningGeometry);

                DrawLabelCaptions(context);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        private void DrawLabelCaptions(DrawingContext context)
        {
            // Only one caption is drawn: the full list replaces the summary while the pointer is
            // over the caption area.
            if (IsMouseInsideCaptionRectangle)
            {
                DrawAllLabelsCaption(context);
                return;
            }

            DrawSummaryCaption(context);
        }

        private void DrawSummaryCaption(DrawingContext context)
        {
            mCaptionTextLayout.Draw(context, new Point
            (
                mCaptionRectangle.X - mCaptionTextLayout.TextLines.Min(textLine => textLine.Start) + ((mCaptionRectangle.Width - mCaptionTextLayout.Width) / 2),
                mCaptionRectangle.Y
            ));
        }

        private void DrawAllLabelsCaption(DrawingContext context)
        {
            CornerRadius cornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Default);

            // The box is inflated by 5 on each side around the text and rounded using the theme's
            // default corner radius.
            context.DrawRectangle(BrExBrushes.Label.GetCaptionBackgroundBrush(),
                BrExPens.Label.GetCaptionBorderPen(),
                mAllLabelsCaptionRectangle.Inflate(5),
                cornerRadius.TopLeft,
                cornerRadius.TopRight);

            mAllLabelsTextLayout.Draw(context, new Point
            (
                mAllLabelsCaptionRectangle.X + ((mAllLabelsCaptionRectangle.Width - mAllLabelsTextLayout.Width) / 2),
                -mAllLabelsTextLayout.Height - CAPTION_MARGIN
            ));
        }

        private void DrawGlowRing(DrawingContext context, Color labelColor)
        {
            double opacity = GlowOpacity;
            // At zero opacity, which is the default and the value Collapse sets, no ring is drawn.
            if (opacity <= 0)
                return;

            double scale = GlowScale;
            // The radius grows with GlowScale. At scale 1 it is (29 + 2.5) * 1 = 31.5, and at the
            // start value 0.75 it is 23.625.
            double radius = (29 + GlowExtent) * scale;

            // At full opacity the alpha is 0.30 * 1 * 255 = 76.5, which is truncated to 76. It
            // falls toward 0 as GlowOpacity animates down.
            byte alpha = (byte)(GlowAlpha * opacity * 255);
            Color glowColor = Color.FromArgb(alpha, labelColor.R, labelColor.G, labelColor.B);

            context.DrawGeometry(
                null,
                new Pen(new SolidColorBrush(glowColor), GlowThickness),
                new EllipseGeometry
                {
                    Center = new Point(29, 29),
                    RadiusX = radius,
                    RadiusY = radius
                });
        }

        private const double CAPTION_MARGIN = 3;
        private const double CAPTION_EXTRA_MARGIN = 18;
        private const int MAX_LABEL_CAPTIONS = 3;
        private const int HoverAnimationMs = 200;
        /// <summary>
        /// This value sets both the glow scale transition length and the reopen cooldown interval.
        /// </summary>
        private const int GlowExpandMs = 300;
        private const double HoverScaleEndValue = 1.02;
        private const double GlowScaleStartValue = 0.75;
        private const double GlowExtent = 2.5;
        private const double GlowThickness = 3.0;
        private const double GlowAlpha = 0.30;
        private const double HoverBrightenAmount = 0.1;

        /// <summary>
        /// This property is set from OnPointerMoved. Its changes raise the ZIndex and repaint in
        /// OnPropertyChanged.
        /// </summary>
        private static readonly StyledProperty<bool> IsMouseInsideCaptionRectangleProperty =
            AvaloniaProperty.Register<LabelShape, bool>(nameof(IsMouseInsideCaptionRectangle));

        private bool IsMouseInsideCaptionRectangle
        {
            get => GetValue(IsMouseInsideCaptionRectangleProperty);
            set => SetValue(IsMouseInsideCaptionRectangleProperty, value);
        }

        /// <summary>
        /// This property is animated by a transition, and OnPropertyChanged copies each animated
        /// value into mScaleTransform.
        /// </summary>
        private static readonly StyledProperty<double> HoverScaleProperty =
            AvaloniaProperty.Register<LabelShape, double>(nameof(HoverScale), 1.0);

        private double HoverScale
        {
            get => GetValue(HoverScaleProperty);
            set => SetValue(HoverScaleProperty, value);
        }

        /// <summary>
        /// This property is animated between 0 and 1, and each step repaints the glow ring.
        /// </summary>
        private static readonly StyledProperty<double> GlowOpacityProperty =
            AvaloniaProperty.Register<LabelShape, double>(nameof(GlowOpacity), 0.0);

        private double GlowOpacity
        {
            get => GetValue(GlowOpacityProperty);
            set => SetValue(GlowOpacityProperty, value);
        }
        
        /// <summary>
        /// Defaults to the start value so the first expansion animates the ring outward from 0.75.
        /// </summary>
        private static readonly StyledProperty<double> GlowScaleProperty =
            AvaloniaProperty.Register<LabelShape, double>(nameof(GlowScale), GlowScaleStartValue);

        private double GlowScale
        {
            get => GetValue(GlowScaleProperty);
            set => SetValue(GlowScaleProperty, value);
        }
        
        /// <summary>
        /// One-shot cooldown timer: Collapse starts it, and the tick stops it again.
        /// </summary>
        private System.Timers.Timer mReopenCooldownTimer = new System.Timers.Timer(GlowExpandMs);

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so the flag check and Expand are posted to
        /// the UI thread.
        /// </summary>
        private void ReopenCooldownTimer_Tick(object sender, EventArgs e)
        {
            mReopenCooldownTimer.Stop();
            Dispatcher.UIThread.Post(() =>
            {
                if (mIsExpandScheduled)
                {
                    mIsExpandScheduled = false;
                    Expand();
                }
            });
        }

        /// <summary>
        /// Sets the hover targets. The transitions animate from the current values, so an
        /// interrupted collapse reverses smoothly.
        /// </summary>
        private void Expand()
        {
            mIsHovered = true;

            HoverScale = HoverScaleEndValue;
            GlowOpacity = 1.0;
            GlowScale = 1.0;
            InvalidateVisual();
        }

        private void Collapse()
        {
            mIsHovered = false;
            // Resetting this also restores the normal ZIndex through OnPropertyChanged.
            IsMouseInsideCaptionRectangle = false;

            HoverScale = 1.0;
            GlowOpacity = 0;
            GlowScale = GlowScaleStartValue;

            // Starts the cooldown during which a re-entry is only scheduled.
            mReopenCooldownTimer?.Start();
            
            InvalidateVisual();
        }

        /// <summary>
        /// Returns false when the shape is not inside a BranchExplorerViewer, and true only when
        /// more than one label is selected.
        /// </summary>
        private bool IsMultiLabelSelected()
        {
            BranchExplorerViewer branchExplorerViewer = VisualTreeFinder.FindParent<BranchExplorerViewer>(this);
            if (branchExplorerViewer == null)
                return false;

            return branchExplorerViewer.Selection.GetSelectedLabelsCount() > 1;
        }

        private static string GetAllLabelCaptions(BrExLabel[] labels)
        {
            // 10000 acts as the limit, so in practice every name is listed.
            return GetLabelCaptions(labels, 10000);
        }

        /// <summary>
        /// Names are listed in reverse array order. If there are more than maxCaptions labels, the
        /// first maxCaptions - 1 names are shown, followed by a localized line for the rest.
        /// Example: 5 labels with a maximum of 3 show two names, then the line built with 5 - 3 + 1
        /// = 3. An empty array gives an empty string.
        /// </summary>
        private static string GetLabelCaptions(BrExLabel[] labels, int maxCaptions)
        {
            BrExLabel[] orderedLabels = labels.Reverse().ToArray();

            if (labels.Length <= maxCaptions)
                return string.Join(
                    Environment.NewLine,
                    orderedLabels.Select(x => x.Name));

            string result = string.Join(
                Environment.NewLine,
                orderedLabels.Take(maxCaptions - 1).
                    Select(x => x.Name));

            result = result + Environment.NewLine + PlasticLocalization.GetString(
                PlasticLocalization.Name.LabelsCaptionToShow,
                labels.Length - maxCaptions + 1);

            return result;
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == IsMouseInsideCaptionRectangleProperty)
            {
                if (ReferenceEquals(e.OldValue, e.NewValue))
                    return;

                // While the full list is open, the shape is raised to 999999 so the list draws
                // over neighbouring shapes. Otherwise it returns to the z-index for its shape
                // type.
                ZIndex = IsMouseInsideCaptionRectangle ? 999999 : VirtualCanvas.GetZIndex(VirtualShape.ShapeType);
                InvalidateVisual();
            }
            else if (e.Property == HoverScaleProperty)
            {
                double scale = e.GetNewValue<double>();
                // The scale applies around the center because SetupHoverEffects set
                // RenderTransformOrigin to Center.
                mScaleTransform.ScaleX = scale;
                mScaleTransform.ScaleY = scale;
            }
            else if (e.Property == GlowOpacityProperty || e.Property == GlowScaleProperty)
            {
                InvalidateVisual();
            }
        }

        private void SetupHoverEffects()
        {
            mScaleTransform = new ScaleTransform(1, 1);
            RenderTransform = mScaleTransform;
            RenderTransformOrigin = RelativePoint.Center;

            // The scale and glow opacity transitions take 200 ms, while the ring's growth takes
            // 300 ms. All three use cubic ease-out.
            var transitions = new Transitions
            {
                new DoubleTransition
                {
                    Property = HoverScaleProperty,
                    Duration = TimeSpan.FromMilliseconds(HoverAnimationMs),
                    Easing = new CubicEaseOut()
                },
                new DoubleTransition
                {
                    Property = GlowOpacityProperty,
                    Duration = TimeSpan.FromMilliseconds(HoverAnimationMs),
                    Easing = new CubicEaseOut()
                },
                new DoubleTransition
                {
                    Property = GlowScaleProperty,
                    Duration = TimeSpan.FromMilliseconds(GlowExpandMs),
                    Easing = new CubicEaseOut()
                }
            };

            Transitions = transitions;
        }

        ScaleTransform mScaleTransform;

        // Caption text layout with the summary of the labels
        TextLayout mCaptionTextLayout;
        // Caption text layout used when hovering over the caption rectangle
        TextLayout mAllLabelsTextLayout;

        // Area that the caption is drawn for
        Rect mCaptionRectangle;
        // Area that the "all labels" caption is drawn for
        Rect mAllLabelsCaptionRectangle;

        private readonly ColorProvider mColorProvider;
        /// <summary>
        /// Set by Expand and cleared by Collapse. Render reads it to brighten the outline.
        /// </summary>
        private bool mIsHovered;
        /// <summary>
        /// Set when the pointer enters during the cooldown. The timer tick consumes it, and a
        /// pointer exit clears it.
        /// </summary>
        private bool mIsExpandScheduled;
    }
}
