/*
 * Draws the caption block for one branch in the branch explorer: the branch name, an optional
 * merge request status badge, a health icon, a "more merge requests" label and an optional task
 * description, all on a rounded background. CreateDefiningGeometry builds every text layout and
 * icon into fields, and Render reads those fields to draw. The drawing methods therefore assume
 * the geometry has already been built. The same layout fields also feed pointer handling:
 * double-clicking the badge opens the branch's first merge request, and hovering over the title
 * area is reported to the tooltip popup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Avalonia.Utilities;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Theme;
using Codice.Client.Common.Threading;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Popups;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;
using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews.MergeRequests;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using System;
using System.Collections.Generic;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes
{
    /// <summary>
    /// The shape's hit area is the branch bounds grown by HIT_RIGHT_EXTRA to the right and
    /// HIT_TOP_EXTRA downward from the origin. The caption is drawn inside that extra top band.
    /// </summary>
    internal class BranchCaptionShape : BrExShape
    {
        internal BranchCaptionShape(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            VirtualShape virtualShape,
            AsyncTaskLoader taskLoader,
            AsyncMergeRequestLoader mergeRequestLoader,
            MergeRequestWindowLauncher mergeRequestWindowLauncher) : base(virtualShape)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mTaskLoader = taskLoader;
            mMergeRequestLoader = mergeRequestLoader;
            mMergeRequestWindowLauncher = mergeRequestWindowLauncher;

            // Must be true, or the pointer and double-click handlers below would never receive
            // input.
            IsHitTestVisible = true;

            // The tooltip popup gets this shape and the same merge request loader and launcher, so
            // it can show and open the same merge requests as the badge.
            SetBranchShapeTooltipPopup(new BranchShapeTooltipPopup(
                wkInfo, repSpec, this, mergeRequestLoader, mergeRequestWindowLauncher));
        }

        internal override void Redraw()
        {
            base.Redraw();

            // Forces CreateDefiningGeometry to run again, so every caption, label and description
            // layout is rebuilt from the current branch data and display options.
            InvalidateGeometry();
        }

        internal override void OnScrollChanged()
        {
            //the visibility depends on the scrolling position as well, not only zoom level

            UpdateVisibilityForZoom();
            // The caption's x position is derived from the ScrollViewer offset in
            // CreateCaptionRectangle, so a scroll only needs a repaint, not a geometry rebuild.
            InvalidateVisual();
        }

        internal override bool HasContextMenu()
        {
            return true;
        }

        /// <summary>
        /// Besides returning the hit geometry, this builds every layout field used by Render. The
        /// order matters: the badge and health icon must exist before BuildCaptionLayouts and
        /// BuildMoreMergeRequestsLayouts read their slot widths. The description is built last
        /// because it only gets the height the caption leaves over.
        /// </summary>
        protected override Geometry CreateDefiningGeometry()
        {
            string branchName = GetBranchName(BranchDraw, DisplayOptions);
            string branchDescription = GetBranchDescription(BranchDraw, DisplayOptions, mTaskLoader);
            FontWeight captionFontWeight = DisplayOptions.DisplayTaskInfoOnBranches ?
                FontWeight.SemiBold : FontWeight.Normal;
            // Total vertical budget shared by the caption and the description. The caption may use
            // at most 70% of it, which is 55 × 0.7 = 38.5.
            int CAPTION_AND_DESC_HEIGHT = 55;
            double captionMaxHeight = CAPTION_AND_DESC_HEIGHT * 0.7;

            double captionFullWidth = BranchDraw.Bounds.Width;

            Typeface captionTypeface = new Typeface(
                ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.SegoeUi),
                weight: captionFontWeight);

            double captionFontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Huge);

            IBrush captionBrush = BrExBrushes.Branch.GetCaptionForegrounBrush();

            // A default badge has a SlotWidth of 0, which makes BuildCaptionLayouts use its
            // single-layout path.
            mBadgeInfo = BuildBadgeInfo();
            mHealthIcon = BuildHealthIcon();

            BuildCaptionLayouts(branchName, captionTypeface, captionFontSize, captionBrush,
                captionFullWidth, captionMaxHeight, mBadgeInfo.SlotWidth);

            // The description height is whatever remains of the 55 budget after the title and a
            // wrapped "more" label. For example, a 20-high title plus a 15-high label leaves 20.
            double captionTextHeight = mCaptionFirstLineLayout.Height + (mCaptionRestLayout?.Height ?? 0);

            BuildMoreMergeRequestsLayouts(captionFullWidth);

            double captionTextHeightWithMore = captionTextHeight +
                (mMoreMergeRequestsRestLayout?.Height ?? 0);

            // The remaining height can be zero or negative. BuildDescriptionLayout still allows
            // one line in that case.
            mDescriptionTextLayout = BuildDescriptionLayout(
                branchDescription,
                captionFullWidth,
                CAPTION_AND_DESC_HEIGHT - captionTextHeightWithMore);

            // The returned rectangle only defines the hit area. It is not the drawn caption.
            return new RectangleGeometry(new Rect(
                0,
                0,
                BranchDraw.Bounds.Width + HIT_RIGHT_EXTRA,
                BranchDraw.Bounds.Height + HIT_TOP_EXTRA));
        }

        /// <summary>
        /// Each render also asks the loaders for merge requests and task info. Any exception is
        /// logged and swallowed, so a failure only leaves the caption undrawn.
        /// </summary>
        public override void Render(DrawingContext context)
        {
            try
            {
                // The caption position depends on the ScrollViewer's offset, so nothing is drawn
                // until the shape sits inside one.
                ScrollViewer scrollViewer = VisualTreeFinder.FindParent<ScrollViewer>(this);

                if (scrollViewer == null)
                    return;

                // Requested on every render. The results are read back through GetMergeRequests,
                // GetMergeRequestStatusForBranch and GetAdditionalMergeRequestsCount the next time
                // the geometry is built.
                if (mMergeRequestLoader != null)
                    mMergeRequestLoader.RequestMergeRequestsForBranch(BranchDraw.Id);

                  //hidden branches are transparent unless they are selected.
                  double renderOpacity = BranchDraw.IsHidden && !IsBranchSelected()
                      ? HIDDEN_BRANCH_OPACITY : 1.0;

                  using (context.PushOpacity(renderOpacity))
                  {
                      //render caption
                      DrawBranchCaption(context, scrollViewer);
                  }

                // Task info is requested only after drawing, and only when task info display is
                // on. The description therefore shows whatever GetTaskInfoForBranch returned when
                // the geometry was last built.
                if (!DisplayOptions.DisplayTaskInfoOnBranches)
                    return;

                mTaskLoader.RequestTaskInfo(new List<BranchRequest>()
                {
                    new BranchRequest(BranchDraw.Id, BranchDraw.Caption)
                });
            }
            catch (Exception ex)
            {
                // Logged instead of rethrown, so one failing caption does not break rendering of
                // the rest of the explorer.
                ExceptionsHandler.LogException(ex);
            }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            // mMergeRequestIconRect is only valid while mHasMergeRequestIcon is true. Both are set
            // by DrawBadgeIcon during the last render. If no merge request can be opened, the
            // press falls through to the base handler.
            if (e.ClickCount == 2 &&
                mHasMergeRequestIcon &&
                mMergeRequestIconRect.Contains(e.GetPosition(this)) &&
                TryLaunchFirstMergeRequest())
            {
                e.Handled = true;
                return;
            }

            base.OnPointerPressed(e);
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            UpdatePointerOverTitle(e.GetPosition(this));
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);
            SetPointerOverTitle(false);
        }

        /// <summary>
        /// mTitleAreaRect is recomputed on every DrawBranchCaption. Before the first render it is
        /// an empty rect, so the pointer never counts as over the title.
        /// </summary>
        private void UpdatePointerOverTitle(Point localPoint)
        {
            SetPointerOverTitle(mTitleAreaRect.Contains(localPoint));
        }

        /// <summary>
        /// Notifies the tooltip only when the state flips, not on every pointer move. The tooltip
        /// is told about the whole title area, not just the badge rectangle.
        /// </summary>
        private void SetPointerOverTitle(bool isOverTitle)
        {
            if (mIsPointerOverTitle == isOverTitle)
                return;

            mIsPointerOverTitle = isOverTitle;
            BranchShapeTooltipPopup?.SetPointerOverMergeRequestIcon(isOverTitle);
        }

        /// <summary>
        /// A branch counts as selected only when its Visual is a VirtualShape marked selected. Any
        /// other Visual, or null, counts as not selected.
        /// </summary>
        private bool IsBranchSelected()
        {
            VirtualShape visualShape = BranchDraw.Visual as VirtualShape;
            return visualShape != null && visualShape.IsSelected;
        }

        /// <summary>
        /// Opens the first entry of the branch's merge request list. The return value tells
        /// OnPointerPressed whether the click was consumed.
        /// </summary>
        private bool TryLaunchFirstMergeRequest()
        {
            if (mMergeRequestWindowLauncher == null || mMergeRequestLoader == null)
                return false;

            List<MergeRequestData> mergeRequests =
                mMergeRequestLoader.GetMergeRequests(BranchDraw.Id);

            // With an empty list, the double-click is left to the base handler.
            if (mergeRequests.Count == 0)
                return false;

            CodeReviewsOperations.Open(
                mRepSpec,
                mergeRequests[0].Info,
                false,
                null,
                mWkInfo,
                mMergeRequestWindowLauncher);

            return true;
        }

        /// <summary>
        /// Lays out the block as follows: the rounded background, then the badge and the first
        /// title line, the rest of the title, the health icon and "more" label after the last title
        /// row, and the description below the title.
        /// </summary>
        private void DrawBranchCaption(DrawingContext context, ScrollViewer scrollViewer)
        {
            // Null until CreateDefiningGeometry has run at least once.
            if (mCaptionFirstLineLayout == null)
                return;

            // These three values go to CreateCaptionRectangle in a different order from its
            // parameter names. Inside it, 12 is the horizontal padding per side, 4 the vertical
            // padding per side and 11 the margin. Content therefore starts 12 in from the left and
            // 4 down from the top.
            double mrIconSize = MR_ICON_SIZE;
            double textPaddingX = MR_ICON_TITLE_GAP;
            double textPaddingY = 11;

            double captionTextHeight = GetCaptionTextHeight();

            double contentWidth = ComputeContentWidth();

            Rect captionRectangle = CreateCaptionRectangle(
                scrollViewer, mrIconSize, textPaddingX, textPaddingY, contentWidth,
                captionTextHeight);

            DrawCaptionBackground(context, captionRectangle);

            // contentTop uses the 4-pixel gap, which matches the vertical padding the rectangle
            // received.
            double contentLeft = captionRectangle.X + mrIconSize;
            double contentTop = captionRectangle.Y + textPaddingX;

            // Covers the full caption width and reaches from the rectangle's top to the bottom of
            // the title, including a wrapped "more" label. It excludes the description.
            mTitleAreaRect = new Rect(captionRectangle.X, captionRectangle.Y,
                captionRectangle.Width, textPaddingX + captionTextHeight);

            // The badge has to be drawn first, because it also resets the double-click hit state
            // for this frame.
            DrawBadgeIcon(context, contentLeft, contentTop);
            DrawTitle(context, contentLeft, contentTop);

            if (mHealthIcon != null)
                DrawHealthIcon(context, contentLeft, contentTop);

            if (mMoreMergeRequestsFirstLineLayout != null || mMoreMergeRequestsRestLayout != null)
                DrawMoreMergeRequestsLabel(context, contentLeft, contentTop);

            // The description sits below the title and below any "more" label that wrapped onto
            // its own line.
            DrawDescription(context, contentLeft, contentTop, captionTextHeight);
        }

        /// <summary>
        /// Must match the height used when the description's space was computed in
        /// CreateDefiningGeometry: title lines plus a wrapped "more" label.
        /// </summary>
        private double GetCaptionTextHeight()
        {
            double captionTextHeight = mCaptionFirstLineLayout.Height +
                (mCaptionRestLayout?.Height ?? 0);

            return captionTextHeight + (mMoreMergeRequestsRestLayout?.Height ?? 0);
        }

        /// <summary>
        /// Width of the widest row. For example, with a 16 badge slot, a 100-wide single title
        /// line, a health icon (10 + 4) and a 50-wide label (+4 margin), the result is 16 + 100 +
        /// 14 + 54 = 184, unless the description is wider.
        /// </summary>
        private double ComputeContentWidth()
        {
            double healthSlotWidth = GetHealthIconSlotWidth();
            double labelExtraWidth = mMoreMergeRequestsFirstLineLayout != null
                ? MORE_MR_LABEL_LEFT_MARGIN + mMoreMergeRequestsFirstLineLayout.Width
                : 0;

            double firstLineWidth = mBadgeInfo.SlotWidth + mCaptionFirstLineLayout.Width;
            double secondLineWidth = mCaptionRestLayout?.Width ?? 0;

            // The health icon and label follow the last title row. That row is the first line when
            // there is no rest layout, and otherwise the last line of the rest layout.
            if (mCaptionRestLayout == null)
            {
                firstLineWidth += healthSlotWidth + labelExtraWidth;
            }
            else
            {
                double lastLineWidth = GetLastLineWidth(mCaptionRestLayout);

                secondLineWidth = Math.Max(secondLineWidth,
                    lastLineWidth + healthSlotWidth + labelExtraWidth);
            }

            return Math.Max(Math.Max(Math.Max(firstLineWidth, secondLineWidth),
                mMoreMergeRequestsRestLayout?.Width ?? 0), mDescriptionTextLayout?.Width ?? 0);
        }

        /// <summary>
        /// Clears the double-click state when there is no badge, so a stale rectangle from an
        /// earlier frame cannot be hit.
        /// </summary>
        private void DrawBadgeIcon(DrawingContext context, double contentLeft, double contentTop)
        {
            if (!mBadgeInfo.HasIcon)
            {
                mHasMergeRequestIcon = false;
                return;
            }

            double mrIconTop = contentTop + (mCaptionFirstLineLayout.Height - MR_ICON_SIZE) / 2;
            Rect mrIconRect = new Rect(contentLeft, mrIconTop, MR_ICON_SIZE, MR_ICON_SIZE);

            context.DrawImage(mBadgeInfo.Icon, mrIconRect);
            mMergeRequestIconRect = mrIconRect;
            mHasMergeRequestIcon = true;
        }

        /// <summary>
        /// Only the first line is shifted right by the badge slot. The remaining lines start at the
        /// content's left edge, below the badge.
        /// </summary>
        private void DrawTitle(DrawingContext context, double contentLeft, double contentTop)
        {
            mCaptionFirstLineLayout.Draw(context,
                new Point(contentLeft + mBadgeInfo.SlotWidth, contentTop));

            if (mCaptionRestLayout == null)
                return;

            mCaptionRestLayout.Draw(context,
                new Point(contentLeft, contentTop + mCaptionFirstLineLayout.Height));
        }

        private void DrawDescription(
            DrawingContext context, double contentLeft, double contentTop,
            double captionTextHeight)
        {
            if (mDescriptionTextLayout == null)
                return;

            mDescriptionTextLayout.Draw(context,
                new Point(contentLeft, contentTop + captionTextHeight));
        }

        /// <summary>
        /// Centered vertically on the last title row, 4 pixels after its end.
        /// </summary>
        private void DrawHealthIcon(
            DrawingContext context, double contentLeft, double contentTop)
        {
            GetHealthIconRow(
                contentLeft, contentTop, out double rowLeft, out double rowTop,
                out double rowHeight);

            double healthTop = rowTop + (rowHeight - HEALTH_ICON_SIZE) / 2;
            Rect healthRect = new Rect(
                rowLeft + HEALTH_ICON_LEFT_MARGIN, healthTop,
                HEALTH_ICON_SIZE, HEALTH_ICON_SIZE);

            context.DrawImage(mHealthIcon, healthRect);
        }

        /// <summary>
        /// An inline label sits after the health slot on the last title row. A wrapped label sits
        /// at the content's left edge just below the title. BuildMoreMergeRequestsLayouts sets at
        /// most one of the two.
        /// </summary>
        private void DrawMoreMergeRequestsLabel(
            DrawingContext context, double contentLeft, double contentTop)
        {
            GetHealthIconRow(
                contentLeft, contentTop, out double rowLeft, out double rowTop,
                out double rowHeight);

            if (mMoreMergeRequestsFirstLineLayout != null)
            {
                double labelLeft = rowLeft + GetHealthIconSlotWidth() + MORE_MR_LABEL_LEFT_MARGIN;
                double labelTop = rowTop + (rowHeight - mMoreMergeRequestsFirstLineLayout.Height) / 2;

                mMoreMergeRequestsFirstLineLayout.Draw(context, new Point(labelLeft, labelTop));
            }

            if (mMoreMergeRequestsRestLayout == null)
                return;

            mMoreMergeRequestsRestLayout.Draw(context,
                new Point(contentLeft, rowTop + rowHeight));
        }

        /// <summary>
        /// Locates the row after which the health icon and inline label go. With a rest layout,
        /// rowTop is measured back from the bottom of the rest layout by its last line's height.
        /// </summary>
        private void GetHealthIconRow(
            double contentLeft, double contentTop,
            out double rowLeft, out double rowTop, out double rowHeight)
        {
            if (mCaptionRestLayout == null)
            {
                rowLeft = contentLeft + mBadgeInfo.SlotWidth + mCaptionFirstLineLayout.Width;
                rowTop = contentTop;
                rowHeight = mCaptionFirstLineLayout.Height;
                return;
            }

            TextLine lastTextLine = mCaptionRestLayout.TextLines[mCaptionRestLayout.TextLines.Count - 1];
            rowLeft = contentLeft + lastTextLine.WidthIncludingTrailingWhitespace;
            rowTop = contentTop + mCaptionFirstLineLayout.Height + mCaptionRestLayout.Height - lastTextLine.Height;
            rowHeight = lastTextLine.Height;
        }

        /// <summary>
        /// The first line is cut at the character count the estimate put on its first line. The
        /// remainder wraps at the full width, below the badge.
        /// </summary>
        private void BuildCaptionLayouts(
            string branchName,
            Typeface typeface,
            double fontSize,
            IBrush brush,
            double fullWidth,
            double maxHeight,
            double iconSlotWidth)
        {
            //第一行留出图标槽位并提前截断，确保徽章图标不与标题文字重叠。

            if (iconSlotWidth <= 0)
            {
                // With no badge, one wrapping layout limited to the 38.5 caption height holds the
                // whole name. Later code then treats the entire layout as the single title row.
                mCaptionFirstLineLayout = new TextLayout(branchName, typeface, fontSize, brush,
                    textWrapping : TextWrapping.Wrap,
                    textTrimming : TextTrimming.CharacterEllipsis,
                    maxWidth : fullWidth,
                    maxHeight : maxHeight);

                mCaptionRestLayout = null;
                return;
            }

            // At least 1, so a badge slot wider than the branch does not give TextLayout a zero or
            // negative width.
            double firstLineMaxWidth = Math.Max(1, fullWidth - iconSlotWidth);

            TextLayout estimatedLayout = new TextLayout(branchName, typeface, fontSize, brush,
                textWrapping : TextWrapping.Wrap,
                textTrimming : TextTrimming.CharacterEllipsis,
                maxWidth : firstLineMaxWidth,
                maxHeight : maxHeight);

            string captionFirstLine = branchName;
            string captionRestLines = string.Empty;

            if (estimatedLayout.TextLines.Count > 1)
            {
                // Math.Min keeps Substring inside the string if the first line's length is larger
                // than the name.
                int captionSplitIndex = Math.Min(branchName.Length, estimatedLayout.TextLines[0].Length);

                captionFirstLine = branchName.Substring(0, captionSplitIndex);
                captionRestLines = branchName.Substring(captionSplitIndex);
            }

            mCaptionFirstLineLayout = new TextLayout(captionFirstLine, typeface, fontSize, brush,
                textWrapping : TextWrapping.NoWrap,
                textTrimming : TextTrimming.CharacterEllipsis,
                maxWidth : firstLineMaxWidth,
                maxHeight : maxHeight);

            // The name fit on the first line, so there is no second layout.
            if (string.IsNullOrEmpty(captionRestLines))
            {
                mCaptionRestLayout = null;
                return;
            }

            double firstLineHeight = mCaptionFirstLineLayout.Height;
            // Number of lines the height budget allows. For example, 38.5 / 18 floors to 2, one of
            // which is taken by the first line, so the rest gets 1. With a 20-high line, 38.5 / 20
            // floors to 1, and Math.Max still gives the rest 1 line.
            int maxLineCountUnconstrained = Math.Max(1, (int)Math.Floor(maxHeight / firstLineHeight));

            int maxLineCountForRestLayout = Math.Max(1, maxLineCountUnconstrained - 1);

            // The height is left unbounded, and maxLines alone caps the line count, with ellipsis
            // on the last line.
            mCaptionRestLayout = new TextLayout(captionRestLines, typeface, fontSize, brush,
                textWrapping : TextWrapping.Wrap,
                textTrimming : TextTrimming.CharacterEllipsis,
                maxWidth : fullWidth,
                maxHeight : double.PositiveInfinity,
                maxLines : maxLineCountForRestLayout);
        }

        /// <summary>
        /// Must run after the caption layouts and the health icon exist, because the inline
        /// position and the truncation test read them.
        /// </summary>
        private void BuildMoreMergeRequestsLayouts(double fullWidth)
        {
            string labelText = GetMoreMergeRequestsText();

            // Null text means there are no additional merge requests, so both label layouts are
            // cleared.
            if (labelText == null)
            {
                mMoreMergeRequestsFirstLineLayout = null;
                mMoreMergeRequestsRestLayout = null;
                return;
            }

            Typeface labelTypeface = GetMoreMergeRequestsTypeface();
            double labelFontSize = GetMoreMergeRequestsFontSize();
            IBrush labelBrush = BrExBrushes.Branch.GetDescriptionForegroundBrush();

            //if the title already overflows, the label goes on its own line below the caption.

            if (IsTitleTruncated())
            {
                // A truncated title has no free room at its end, so the label wraps at the full
                // width below the title.
                mMoreMergeRequestsFirstLineLayout = null;
                mMoreMergeRequestsRestLayout = new TextLayout(labelText, labelTypeface,
                    labelFontSize, labelBrush,
                    textWrapping: TextWrapping.Wrap,
                    textTrimming: TextTrimming.None,
                    maxWidth: fullWidth,
                    maxHeight: LABEL_UNBOUNDED_HEIGHT);
                return;
            }

            // Where the inline label would start: after the last title row, the health slot and
            // the 4-pixel margin. Math.Max keeps the width at least 1.
            double firstLineStartX = ComputeMoreMergeRequestsFirstLineStartX();
            double firstLineWidth = Math.Max(1, fullWidth - firstLineStartX);

            TextLayout probeLayout = new TextLayout(labelText, labelTypeface, labelFontSize, labelBrush,
                textWrapping: TextWrapping.Wrap,
                textTrimming: TextTrimming.None,
                maxWidth: firstLineWidth,
                maxHeight: LABEL_UNBOUNDED_HEIGHT);

            //the label does not fit in the title row, it goes on its own line below

            if (probeLayout.TextLines.Count > 1)
            {
                mMoreMergeRequestsFirstLineLayout = null;
                mMoreMergeRequestsRestLayout = new TextLayout(labelText, labelTypeface,
                    labelFontSize, labelBrush,
                    textWrapping: TextWrapping.Wrap,
                    textTrimming: TextTrimming.None,
                    maxWidth: fullWidth,
                    maxHeight: LABEL_UNBOUNDED_HEIGHT);
                return;
            }

            // It fits on one line, so it is drawn inline and a wrapped copy is not needed.
            mMoreMergeRequestsFirstLineLayout = new TextLayout(labelText, labelTypeface,
                labelFontSize, labelBrush,
                textWrapping: TextWrapping.NoWrap,
                textTrimming: TextTrimming.None,
                maxWidth: firstLineWidth,
                maxHeight: LABEL_UNBOUNDED_HEIGHT);

            mMoreMergeRequestsRestLayout = null;
        }

        /// <summary>
        /// Truncated means an ellipsis on the last line of the rest layout, or on the first line.
        /// </summary>
        private bool IsTitleTruncated()
        {
            if (mCaptionRestLayout != null)
            {
                TextLine lastLine = mCaptionRestLayout.TextLines[
                    mCaptionRestLayout.TextLines.Count - 1];

                if (lastLine.HasCollapsed)
                    return true;
            }

            return mCaptionFirstLineLayout.TextLines[0].HasCollapsed;
        }

        /// <summary>
        /// Returns null when there is no loader or the count is zero or negative. Otherwise it
        /// returns the localized label with the count.
        /// </summary>
        private string GetMoreMergeRequestsText()
        {
            int additionalCount = mMergeRequestLoader == null
                ? 0
                : mMergeRequestLoader.GetAdditionalMergeRequestsCount(BranchDraw.Id);

            if (additionalCount <= 0)
                return null;

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.BranchCaptionMoreMergeRequests,
                additionalCount);
        }

        /// <summary>
        /// Uses the same row logic as GetHealthIconRow, but only for widths, because no content
        /// origin exists yet when the geometry is built.
        /// </summary>
        private double ComputeMoreMergeRequestsFirstLineStartX()
        {
            double lastLineWidth = mCaptionRestLayout == null
                ? mBadgeInfo.SlotWidth + mCaptionFirstLineLayout.Width
                : GetLastLineWidth(mCaptionRestLayout);

            return lastLineWidth + GetHealthIconSlotWidth() + MORE_MR_LABEL_LEFT_MARGIN;
        }

        /// <summary>
        /// 14 when a health icon is present, 0 otherwise.
        /// </summary>
        private double GetHealthIconSlotWidth()
        {
            return mHealthIcon != null ? HEALTH_ICON_SIZE + HEALTH_ICON_LEFT_MARGIN : 0;
        }

        /// <summary>
        /// Only the Healthy and Unhealthy statuses get an icon. Any other status leaves the health
        /// slot empty and its width at 0.
        /// </summary>
        private IImage BuildHealthIcon()
        {
            if (mMergeRequestLoader == null)
                return null;

            MergeRequestHealth.Status status = MergeRequestHealth.Calculate(
                mMergeRequestLoader.GetMergeRequests(BranchDraw.Id));

            if (status == MergeRequestHealth.Status.Healthy)
                return PlasticImages.GetImage(
                    PlasticImages.Name.HealthIcon, ThemeBrushes.Name.BranchCaptionForeground);

            if (status == MergeRequestHealth.Status.Unhealthy)
                return PlasticImages.GetImage(
                    PlasticImages.Name.HealthIconWarn, ThemeBrushes.Name.BranchCaptionAddition);

            return null;
        }

        /// <summary>
        /// A badge slot is 12 + 4 = 16 wide. Without a loader or with status None, the default
        /// value has a null icon and a zero slot.
        /// </summary>
        private MergeRequestBadgeInfo BuildBadgeInfo()
        {
            if (mMergeRequestLoader == null)
                return default;

            MergeRequestStatus status =
                mMergeRequestLoader.GetMergeRequestStatusForBranch(BranchDraw.Id);

            if (status == MergeRequestStatus.None)
                return default;

            IImage icon = MergeRequestStatusVisuals.GetIcon(status);

            return new MergeRequestBadgeInfo(icon, MR_ICON_SIZE + MR_ICON_TITLE_GAP);
        }

        /// <summary>
        /// The parameters receive the caller's 12, 4 and 11. The rectangle is therefore 24 wider
        /// than the content and 8 taller than the text, and its bottom is always 100 − 11 + 8 = 97
        /// in local coordinates.
        /// </summary>
        private Rect CreateCaptionRectangle(
            ScrollViewer scrollViewer,
            double textPaddingX,
            double textPaddingY,
            double verticalMargin,
            double contentWidth,
            double captionTextHeight)
        {
            //the branch caption is always rendered over the parent

            //fake a bit of transparent space just to reduce using ClipToBounds

            //better do not excessively increase this transparent space because

            //"hot reactive zones" are actually the whole padded rectangule and not

            //just the caption

            Point point = scrollViewer.TranslatePoint(
                new Point(0, 0), this).Value;

            // When the shape's left edge has scrolled off to the left, point.X is positive and the
            // caption follows the viewport 5 pixels in. Otherwise it stays at the shape's left
            // edge.
            double x = point.X > 0 ? point.X + 5 : 0;

            double descriptionTextHeight = mDescriptionTextLayout?.Height ?? 0;

            // The top moves up as the text grows, so the caption grows upward from a fixed bottom
            // line.
            return new Rect(
                x,
                HIT_TOP_EXTRA - (captionTextHeight + descriptionTextHeight) - verticalMargin,
                contentWidth + 2 * textPaddingX,
                captionTextHeight + descriptionTextHeight + 2 * textPaddingY);
        }

        /// <summary>
        /// Attaching is the first point where the VirtualCanvas ancestor can be found, so
        /// visibility is computed here as well as on scroll.
        /// </summary>
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            UpdateVisibilityForZoom();
        }

        private void UpdateVisibilityForZoom()
        {
            IsVisible = IsVisibleForZoomLevel();
        }

        /// <summary>
        /// Hidden below a zoom level of 0.5, and also whenever no VirtualCanvas ancestor is found.
        /// </summary>
        private bool IsVisibleForZoomLevel()
        {
            VirtualCanvas canvas = VisualTreeFinder.FindParent<VirtualCanvas>(this);
            return canvas != null && canvas.ZoomLevel >= 0.5;
        }

        static void DrawCaptionBackground(DrawingContext context, Rect captionRectangle)
        {
            const double RADIUS = 6;

            context.DrawRectangle(
                BrExBrushes.Branch.GetCaptionBackgroundBrush(), null, captionRectangle,
                RADIUS, RADIUS);
        }

        static string GetBranchName(
            BranchDrawInfo branch,
            DisplayOptions displayOptions)
        {
            if (displayOptions.DisplayFullBranchNames)
                return branch.Caption;

            // Short names come from the Tag, which must be a BrExBranch.
            return ((BrExBranch)branch.Tag).Name;
        }

        /// <summary>
        /// An empty string here makes BuildDescriptionLayout return null, so no description row is
        /// drawn.
        /// </summary>
        static string GetBranchDescription(
            BranchDrawInfo branch,
            DisplayOptions displayOptions,
            AsyncTaskLoader taskLoader)
        {
            if (!displayOptions.DisplayTaskInfoOnBranches)
                return string.Empty;

            return taskLoader.GetTaskInfoForBranch(branch.Caption);
        }

        static TextLayout BuildDescriptionLayout(
            string branchDescription,
            double fullWidth,
            double availableHeight)
        {
            if (string.IsNullOrEmpty(branchDescription))
                return null;

            Typeface typeface = new Typeface(
                ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.SegoeUi),
                weight: FontWeight.Normal);

            double fontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Medium);

            IBrush brush = BrExBrushes.Branch.GetDescriptionForegroundBrush();

            // Measures the height of a single line in this font to turn the available height into
            // a line count. For example, 35 available at a 15-high line allows floor(2.33) = 2
            // lines.
            TextLayout oneLinelayout = new TextLayout("A", typeface, fontSize, brush,
                textWrapping: TextWrapping.NoWrap,
                textTrimming: TextTrimming.None);

            // At least one line, even when the caption used up the whole 55 budget.
            int maxLines = (int)Math.Max(1,
                Math.Floor(availableHeight / oneLinelayout.Height));

            return new TextLayout(branchDescription, typeface, fontSize, brush,
                textWrapping: TextWrapping.Wrap,
                textTrimming: TextTrimming.CharacterEllipsis,
                maxWidth: fullWidth,
                maxHeight: double.PositiveInfinity,
                maxLines: maxLines);
        }

        /// <summary>
        /// Includes trailing whitespace, so a name split at a space still places following items
        /// after that space. The layout must have at least one line.
        /// </summary>
        static double GetLastLineWidth(TextLayout layout)
        {
            TextLine lastLine = layout.TextLines[layout.TextLines.Count - 1];
            return lastLine.WidthIncludingTrailingWhitespace;
        }

        static Typeface GetMoreMergeRequestsTypeface()
        {
            return new Typeface(
                ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.SegoeUi),
                weight: FontWeight.Normal);
        }

        static double GetMoreMergeRequestsFontSize()
        {
            return ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Action);
        }

        /// <summary>
        /// Couples the badge image with the horizontal space the first title line gives up for it.
        /// The default value means no badge.
        /// </summary>
        private readonly struct MergeRequestBadgeInfo
        {
            internal readonly IImage Icon;
            internal readonly double SlotWidth;

            internal bool HasIcon
            {
                get { return Icon != null; }
            }

            internal MergeRequestBadgeInfo(IImage icon, double slotWidth)
            {
                Icon = icon;
                SlotWidth = slotWidth;
            }
        }

        /// <summary>
        /// Written by CreateDefiningGeometry and read during Render. The two "more" layouts are
        /// never both set.
        /// </summary>
        TextLayout mCaptionFirstLineLayout;
        TextLayout mCaptionRestLayout;
        TextLayout mMoreMergeRequestsFirstLineLayout;
        TextLayout mMoreMergeRequestsRestLayout;
        TextLayout mDescriptionTextLayout;
        MergeRequestBadgeInfo mBadgeInfo;
        IImage mHealthIcon;
        /// <summary>
        /// Set during DrawBranchCaption and read by the pointer handlers.
        /// </summary>
        Rect mMergeRequestIconRect;
        bool mHasMergeRequestIcon;
        Rect mTitleAreaRect;
        bool mIsPointerOverTitle;

        /// <summary>
        /// Either loader may be null for the merge request one: every use checks for null and falls
        /// back to no badge, no health icon and no label.
        /// </summary>
        readonly AsyncTaskLoader mTaskLoader;
        readonly AsyncMergeRequestLoader mMergeRequestLoader;
        readonly MergeRequestWindowLauncher mMergeRequestWindowLauncher;
        readonly RepositorySpec mRepSpec;
        readonly WorkspaceInfo mWkInfo;

        //the 12px size keeps the merge request icon visually balanced against

        //the caption title; the 4px horizontal gap separates icon and text

        const double MR_ICON_SIZE = 12.0;
        const double MR_ICON_TITLE_GAP = 4.0;

        //the health check icon and the more merge requests label stay side by

        //side at the end of the last title row

        const double HEALTH_ICON_SIZE = 10.0;
        const double HEALTH_ICON_LEFT_MARGIN = 4.0;
        const double MORE_MR_LABEL_LEFT_MARGIN = 4.0;

        /// <summary>
        /// Extends the hit geometry downward from the shape's origin. The caption rectangle always
        /// ends at 97 inside this band.
        /// </summary>
        internal const double HIT_TOP_EXTRA = 100;
        /// <summary>
        /// Extra width on the right of the hit geometry, added to the branch bounds.
        /// </summary>
        internal const double HIT_RIGHT_EXTRA = 40;

        //an unbounded height makes the TextLayout measure every line without a

        //height-driven collapse; the label relies on maxWidth to wrap instead

        const double LABEL_UNBOUNDED_HEIGHT = 1000.0;

        //branches to be ignored are shown semi-transparent on the graph, but
        //they are rendered fully opaque while they are selected, so the user
        //can still interact with them comfortably.

        const double HIDDEN_BRANCH_OPACITY = 0.4;
    }
}
