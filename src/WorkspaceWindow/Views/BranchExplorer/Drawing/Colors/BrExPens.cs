/*
 * Hands out Avalonia pens for drawing the branch explorer, grouped by what they draw: changesets,
 * branches, labels and merge links. Each pen is built on first request and kept in a static field
 * or dictionary. Later requests with the same color or brush get that same instance back, so no
 * new pen is allocated per draw. Public getters pick a variant from their flags and delegate to
 * private getters that each own one cache. Entries are never removed, so each cache grows by one
 * pen per distinct key it has seen.
 */
using System.Collections.Generic;

using Avalonia.Media;

using AppUiFramework.Theme;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors
{
    internal static class BrExPens
    {
        internal static class Changeset
        {
            /// <summary>
            /// Returns a dashed pen for a checkout changeset and a solid one otherwise. Both are
            /// 3.0 wide but sit in separate caches, so one color yields two distinct pens depending
            /// on the flag.
            /// </summary>
            internal static IPen GetBorderPen(
                Color color,
                bool isCheckoutChangeset)
            {
                if (isCheckoutChangeset)
                    return GetCheckoutChangesetBorderPen(color);

                return GetBorderPen(color);
            }

            /// <summary>
            /// Lookup-then-add: on a miss the pen is built and stored, so any later call with an
            /// equal Color returns the stored instance. Color is a value type compared by its
            /// channels, so equal colors created separately share one pen.
            /// </summary>
            static IPen GetBorderPen(Color color)
            {
                if (mBorderPens.TryGetValue(color, out IPen pen))
                    return pen;

                // The arguments after the thickness are dash style, line cap, line join and miter
                // limit. A null dash style gives a solid stroke.
                pen = new Pen(
                    new SolidColorBrush(color),
                    CSET_BORDER_THICKNESS,
                    null, PenLineCap.Flat, PenLineJoin.Miter, 10d);
                mBorderPens.Add(color, pen);

                return pen;
            }

            static IPen GetCheckoutChangesetBorderPen(Color color)
            {
                if (mCheckoutChangesetBorderPens.TryGetValue(color, out IPen pen))
                    return pen;

                // Only the dash style is passed here, so cap, join and miter limit keep the Pen
                // constructor's defaults.
                pen = new Pen(
                    new SolidColorBrush(color),
                    CSET_BORDER_THICKNESS,
                    BrExDashes.CheckoutChangeset);
                mCheckoutChangesetBorderPens.Add(color, pen);

                return pen;
            }

            /// <summary>
            /// Same per-color caching as the border pen, but with a thinner 1.5 stroke in its own
            /// dictionary.
            /// </summary>
            internal static IPen GetHeadPen(Color color)
            {
                if (mHeadPens.TryGetValue(color, out IPen pen))
                    return pen;

                pen = new Pen(
                    new SolidColorBrush(color),
                    CSET_HEAD_BORDER_THICKNESS,
                    null, PenLineCap.Flat, PenLineJoin.Miter, 10d);
                mHeadPens.Add(color, pen);

                return pen;
            }

            /// <summary>
            /// Per-color pen at 1.6 width, cached apart from the border and head pens even when the
            /// color matches.
            /// </summary>
            internal static IPen GetHomeGlyphBorderPen(Color color)
            {
                if (mHomePens.TryGetValue(color, out IPen pen))
                    return pen;

                pen = new Pen(
                    new SolidColorBrush(color),
                    CSET_HOME_BORDER_THICKNESS,
                    null, PenLineCap.Flat, PenLineJoin.Miter, 10d);
                mHomePens.Add(color, pen);

                return pen;
            }

            /// <summary>
            /// Both variants use the same theme brush, the 2.2 width and a round join. They differ
            /// only in that the relevant one is dashed.
            /// </summary>
            internal static IPen GetParentLinkPen(bool isRelevant)
            {
                if (isRelevant)
                    return GetRelevantParentLinkPen();

                return GetParentLinkPen();
            }

            static IPen GetRelevantParentLinkPen()
            {
                // Built once on first use. The theme brush is read only at that moment, and every
                // later call returns the pen built then.
                if (mRelevantParentLinkPen == null)
                {
                    mRelevantParentLinkPen = new Pen(
                        ThemeBrushes.GetBrush(ThemeBrushes.Name.ChangesetParentLine),
                        PARENT_LINK_THICKNESS,
                        BrExDashes.RelevantParentLink, PenLineCap.Flat, PenLineJoin.Round, 10d);
                }

                return mRelevantParentLinkPen;
            }

            static IPen GetParentLinkPen()
            {
                if (mParentLinkPen == null)
                {
                    mParentLinkPen = new Pen(
                        ThemeBrushes.GetBrush(ThemeBrushes.Name.ChangesetParentLine),
                        PARENT_LINK_THICKNESS,
                        null, PenLineCap.Flat, PenLineJoin.Round, 10d);
                }

                return mParentLinkPen;
            }

            /// <summary>
            /// Per-color caches shared by every caller of this class. A returned pen is the cached
            /// instance itself, so any change made to it shows wherever that color is drawn.
            /// </summary>
            static Dictionary<Color, IPen> mBorderPens = new Dictionary<Color, IPen>();
            static Dictionary<Color, IPen> mCheckoutChangesetBorderPens = new Dictionary<Color, IPen>();
            static Dictionary<Color, IPen> mHeadPens = new Dictionary<Color, IPen>();
            static Dictionary<Color, IPen> mHomePens = new Dictionary<Color, IPen>();
            static IPen mRelevantParentLinkPen;
            static IPen mParentLinkPen;

            /// <summary>
            /// Stroke widths handed to Pen, in Avalonia's layout units.
            /// </summary>
            const double CSET_BORDER_THICKNESS = 3.0;
            const double CSET_HEAD_BORDER_THICKNESS = 1.5;
            const double CSET_HOME_BORDER_THICKNESS = 1.6;
            const double PARENT_LINK_THICKNESS = 2.2;
        }

        internal static class Branch
        {
            /// <summary>
            /// Branch outlines get a 1.5 stroke, cached per color in a dictionary separate from the
            /// changeset caches.
            /// </summary>
            internal static IPen GetBorderPen(Color color)
            {
                if (mBorderPens.TryGetValue(color, out IPen pen))
                    return pen;

                pen = new Pen(
                    new SolidColorBrush(color),
                    BRANCH_BORDER_THICKNESS,
                    null, PenLineCap.Flat, PenLineJoin.Miter, 10d);
                mBorderPens.Add(color, pen);

                return pen;
            }

            /// <summary>
            /// Takes no color: there is one pen from the theme's branch home line brush, created on
            /// the first call and reused afterwards.
            /// </summary>
            internal static IPen GetHomeGlyphBorderPen()
            {
                if (mHomeBorderPen == null)
                    mHomeBorderPen = new Pen(
                        ThemeBrushes.GetBrush(ThemeBrushes.Name.BranchExplorerBranchHomeLine),
                        BRANCH_HOME_BORDER_THICKNESS,
                        null, PenLineCap.Flat, PenLineJoin.Miter, 10d);

                return mHomeBorderPen;
            }

            static Dictionary<Color, IPen> mBorderPens = new Dictionary<Color, IPen>();
            static IPen mHomeBorderPen;

            const double BRANCH_BORDER_THICKNESS = 1.5;
            const double BRANCH_HOME_BORDER_THICKNESS = 1.0;
        }

        internal static class Label
        {
            /// <summary>
            /// Label strokes are 5.0 wide, much heavier than the other outlines here, and cached
            /// per color.
            /// </summary>
            internal static IPen GetLabelPen(Color color)
            {
                if (mLabelPens.TryGetValue(color, out IPen pen))
                    return pen;

                pen = new Pen(
                    new SolidColorBrush(color),
                    LABEL_THICKNESS,
                    null, PenLineCap.Flat, PenLineJoin.Miter, 10d);
                mLabelPens.Add(color, pen);

                return pen;
            }

            /// <summary>
            /// A single theme-brushed 1.0 pen, built lazily like the other brush-based pens.
            /// </summary>
            internal static IPen GetCaptionBorderPen()
            {
                if (mCaptionBorderPen == null)
                    mCaptionBorderPen = new Pen(
                        ThemeBrushes.GetBrush(ThemeBrushes.Name.BranchExplorerLabelLine),
                        CAPTION_BORDER_THICKNESS,
                        null, PenLineCap.Flat, PenLineJoin.Miter, 10d);

                return mCaptionBorderPen;
            }

            static Dictionary<Color, IPen> mLabelPens = new Dictionary<Color, IPen>();
            static IPen mCaptionBorderPen;

            const double LABEL_THICKNESS = 5.0;
            const double CAPTION_BORDER_THICKNESS = 1.0;
        }

        internal static class MergeLink
        {
            /// <summary>
            /// The brush is first chosen from the merge type and selection state. isPending is
            /// checked before the highlight flag, so with both true the dashed 2.2 pen is returned
            /// and the 7.0 highlight is never used. With both left at false, the result is the
            /// plain solid 2.2 pen.
            /// </summary>
            internal static IPen GetPen(
                MergeType mergeType,
                bool isSelected,
                bool isPending = false,
                bool isMergeIntervalParentLinkHighlight = false)
            {
                IBrush brush = BrExBrushes.MergeLink.GetBrushForMergeType(
                    mergeType, isSelected);

                if (isPending)
                    return GetInProgressMergeLinkPen(brush);

                if (isMergeIntervalParentLinkHighlight)
                    return GetIntervalMergeParentLinkHighlightPen(brush);

                return GetMergeLinkPen(brush);
            }

            /// <summary>
            /// Keys use the brush's own equality, so a pen is reused only when BrExBrushes yields
            /// an equal brush again. A brush that compares unequal on every call would add a new
            /// entry each time.
            /// </summary>
            static IPen GetMergeLinkPen(IBrush brush)
            {
                if (mMergeLinkPens.TryGetValue(brush, out IPen mergeLinkPen))
                    return mergeLinkPen;

                mergeLinkPen = new Pen(
                    brush,
                    MERGE_LINK_THICKNESS,
                    null, PenLineCap.Flat, PenLineJoin.Round, 10d);
                mMergeLinkPens.Add(brush, mergeLinkPen);

                return mergeLinkPen;
            }

            /// <summary>
            /// Same width and join as the normal link, plus the pending dash pattern, cached per
            /// brush.
            /// </summary>
            static IPen GetInProgressMergeLinkPen(IBrush brush)
            {
                if (mInProgressMergeLinkPens.TryGetValue(brush, out IPen inProcessMergeLinkPen))
                    return inProcessMergeLinkPen;

                inProcessMergeLinkPen = new Pen(
                    brush,
                    MERGE_LINK_THICKNESS,
                    BrExDashes.PendingMergeLink, PenLineCap.Flat, PenLineJoin.Round, 10d);
                mInProgressMergeLinkPens.Add(brush, inProcessMergeLinkPen);

                return inProcessMergeLinkPen;
            }

            /// <summary>
            /// A solid 7.0 stroke, more than three times the normal 2.2 link width, in its own
            /// per-brush cache.
            /// </summary>
            static IPen GetIntervalMergeParentLinkHighlightPen(IBrush brush)
            {
                if (mIntervalMergeParentLinkHighlightPens.TryGetValue(
                        brush,
                        out IPen intervalMergeParentLinkHighlightPen))
                    return intervalMergeParentLinkHighlightPen;

                intervalMergeParentLinkHighlightPen = new Pen(
                    brush,
                    INTERVAL_MERGE_PARENT_LINK_HIGHLIGHT_THICKNESS,
                    null, PenLineCap.Flat, PenLineJoin.Round, 10d);
                mIntervalMergeParentLinkHighlightPens.Add(
                    brush, intervalMergeParentLinkHighlightPen);

                return intervalMergeParentLinkHighlightPen;
            }

            /// <summary>
            /// One cache for each link style, all keyed by brush, so a single brush can map to up
            /// to three pens.
            /// </summary>
            static Dictionary<IBrush, IPen> mMergeLinkPens = new Dictionary<IBrush, IPen>();
            static Dictionary<IBrush, IPen> mInProgressMergeLinkPens = new Dictionary<IBrush, IPen>();
            static Dictionary<IBrush, IPen> mIntervalMergeParentLinkHighlightPens = new Dictionary<IBrush, IPen>();

            const double MERGE_LINK_THICKNESS = 2.2;
            const double INTERVAL_MERGE_PARENT_LINK_HIGHLIGHT_THICKNESS = 7.0;
        }
    }
}
