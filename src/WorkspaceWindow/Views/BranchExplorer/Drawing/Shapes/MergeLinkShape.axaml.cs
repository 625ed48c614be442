/*
 * Draws a merge link between two changesets and reacts when it is selected. The geometry is built
 * from the Source and Destination rectangles, shifted so the larger corner sits at the origin.
 * Render translates it back by the same stored offsets. A left-button press records the click
 * position. When IsSelected becomes true, the parent links along the merge interval are
 * highlighted and a caption popup opens at that point. Deselecting clears the highlight and
 * removes the popup.
 */
using System;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;

using AppUiFramework;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.Client.Common.Threading;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Connections;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Popups;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes
{
    internal class MergeLinkShape : BrExShape
    {
        /// <summary>
        /// This uses an as cast, so it yields null when the virtual shape's draw info is of another
        /// type.
        /// </summary>
        internal Codice.Client.BaseCommands.BranchExplorer.LinkDrawInfo LinkDraw
        {
            get
            {
                return VirtualShape.DrawInfo as LinkDrawInfo;
            }
        }

        internal Rect Source 
        { 
            get { return GetValue(SourceProperty); } 
            set { SetValue(SourceProperty, value); }
        }

        internal Rect Destination 
        { 
            get { return GetValue(DestinationProperty); } 
            set { SetValue(DestinationProperty, value); }
        }

        internal MergeLinkShape(VirtualShape virtualShape) : base(virtualShape)
        {
        }

        internal override void Dispose()
        {
            base.Dispose();

            // The caption popup, if one was ever created, is shown on the parent canvas, so it is
            // taken off there as well.
            mCaptionControl?.RemoveFromVisualTree();
        }

        internal override bool HasContextMenu()
        {
            return true;
        }

        protected override Geometry CreateDefiningGeometry()
        {
            // Both rectangles are shifted by the larger X and the larger Y so the geometry is
            // built near the origin, and Render adds the offsets back. For example, Source.X 100
            // and Destination.X 300 give an offset of 300, so the rectangles start at X -200 and X
            // 0.
            mOffsetXToNormalize = Math.Max(Source.X, Destination.X);
            mOffsetYToNormalize = Math.Max(Source.Y, Destination.Y);

            var source = new Rect(
              Source.X - mOffsetXToNormalize, Source.Y - mOffsetYToNormalize,
              Source.Width, Source.Height);

            var destination = new Rect(
              Destination.X - mOffsetXToNormalize, Destination.Y - mOffsetYToNormalize,
              Destination.Width, Destination.Height);

            var mergeLinkGeometry = Connections.MergeLinkGeometry.Build(source, destination);

            mLineArrowGeometry = mergeLinkGeometry.Geometry;
            mHeadArrowGeometry = mergeLinkGeometry.ArrowGeometry;

            var result = new GeometryGroup();

            result.Children.Add(mLineArrowGeometry);
            result.Children.Add(mHeadArrowGeometry);

            return result;
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            PointerPoint point = e.GetCurrentPoint(this);

            // OnPropertyChanged reads these fields when IsSelected turns true, so they are
            // captured before the base handler runs.
            mLastMouseClickPosition = point.Position;
            mIsLeftButtonPressed = point.Properties.IsLeftButtonPressed;

            base.OnPointerPressed(e);
        }

        public override void Render(DrawingContext context)
        {
            try
            {
                base.Render(context);

                if (!DisplayOptions.DisplayMergeLinks)
                    return;

                // Both geometries stay null until CreateDefiningGeometry has run, and nothing is
                // drawn before then.
                if (mLineArrowGeometry == null || mHeadArrowGeometry == null)
                    return;

                // Links that touch a hidden branch are drawn at 0.3 opacity unless selected, in
                // which case they go back to full opacity.
                double opacity = ConnectsHiddenBranch(LinkDraw) && !IsSelected
                    ? HIDDEN_BRANCH_OPACITY
                    : 1.0;

                // This undoes the normalization from CreateDefiningGeometry so the geometry lands
                // at its real canvas position.
                using (context.PushTransform(Matrix.CreateTranslation(mOffsetXToNormalize, mOffsetYToNormalize)))
                using (context.PushOpacity(opacity))
                {
                    // The line is only stroked, with a pen that also reflects whether the merge is
                    // pending, while the arrow head is filled and outlined.
                    context.DrawGeometry(
                        null,
                        BrExPens.MergeLink.GetPen(LinkDraw.MergeType, IsSelected, LinkDraw.Pending),
                        mLineArrowGeometry);

                    context.DrawGeometry(
                        BrExBrushes.MergeLink.GetBrushForMergeType(LinkDraw.MergeType, IsSelected),
                        BrExPens.MergeLink.GetPen(LinkDraw.MergeType, IsSelected),
                        mHeadArrowGeometry);
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        /// <summary>
        /// A null changeset or branch on either end counts as not hidden, and one hidden end is
        /// enough to return true.
        /// </summary>
        static bool ConnectsHiddenBranch(
            LinkDrawInfo link)
        {
            if (link.SourceChangeset != null &&
                link.SourceChangeset.Branch != null &&
                link.SourceChangeset.Branch.IsHidden)
                return true;

            if (link.DestinationChangeset != null &&
                link.DestinationChangeset.Branch != null &&
                link.DestinationChangeset.Branch.IsHidden)
                return true;

            return false;
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property != BrExShape.IsSelectedProperty)
                return;

            if (IsSelected)
            {
                // A selection caused by anything other than a left-button press shows neither the
                // highlight nor the popup.
                if (!mIsLeftButtonPressed)
                    return;

                if (LinkDraw.MergeInterval != null)
                {
                    SetMergeIntervalVisibility(true);
                }

                if (mCaptionControl == null)
                {
                    mCaptionControl = new MergeLinkCaptionPopup(LinkDraw);
                }

                Canvas canvas = VisualTreeFinder.FindParent<Canvas>(this);

                // Without a Canvas ancestor there is nowhere to place the popup, so the highlight
                // stays but no caption appears.
                if (canvas == null)
                    return;

                mCaptionControl.ShowAt(canvas, mLastMouseClickPosition);
            }
            else
            {
                if (LinkDraw.MergeInterval != null)
                    SetMergeIntervalVisibility(false);

                mCaptionControl?.RemoveFromVisualTree();
            }
        }

        /// <summary>
        /// Walks from the interval's final changeset back through Parent and flags each changeset's
        /// parent link. The loop stops on reaching the initial changeset, whose own link is not
        /// flagged. For example, with final C5 and initial C2, the links of C5, C4 and C3 are
        /// flagged.
        /// </summary>
        void SetMergeIntervalVisibility(bool visible)
        {
            var currentChangeset = LinkDraw.MergeInterval.FinalChangeset;
            while (true)
            {
                var changesetParentLink = (ChangesetParentLinkVirtualShape)currentChangeset.ParentLinkVisual;
                changesetParentLink.IsHighlightedByMergeLinkInterval = visible;
                changesetParentLink.MergeLinkInvervalType = LinkDraw.MergeType;

                currentChangeset = currentChangeset.Parent;
                if (currentChangeset == LinkDraw.MergeInterval.InitialChangeset)
                    break;
            }
        }

        Geometry mLineArrowGeometry;
        Geometry mHeadArrowGeometry;
        Point mLastMouseClickPosition;
        bool mIsLeftButtonPressed;
        /// <summary>
        /// CreateDefiningGeometry sets these and Render translates by them, so the two must stay in
        /// step.
        /// </summary>
        double mOffsetXToNormalize;
        double mOffsetYToNormalize;
        MergeLinkCaptionPopup mCaptionControl;

        internal static readonly StyledProperty<Rect> SourceProperty =
            AvaloniaProperty.Register<ParentLinkShape, Rect>("Source");

        internal static readonly StyledProperty<Rect> DestinationProperty =
            AvaloniaProperty.Register<ParentLinkShape, Rect>("Destination");

        const double HIDDEN_BRANCH_OPACITY = 0.3;
    }
}
