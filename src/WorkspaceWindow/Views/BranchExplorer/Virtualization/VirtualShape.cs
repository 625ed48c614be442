/*
 * Stands for one diagram object with its type, draw info, fixed canvas bounds and a visual
 * factory. The canvas calls CreateVisual when the bounds come into view and DisposeVisual when
 * they leave. Selection is stored here, so it outlives the visual; it is passed to the visual only
 * when set while one exists.
 */
using System;

using Avalonia;
using Avalonia.Controls;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    /// <summary>
    /// One object of the diagram. It keeps its state (selection, search marks) while its visual,
    /// a BrExShape, exists only while the object is in the visible area.
    /// </summary>
    internal class VirtualShape : IVirtualChild, IVirtualShape
    {
        public ShapeType ShapeType { get { return mShapeType; } }

        internal ObjectDrawInfo DrawInfo { get { return mDrawInfo; } }

        internal DisplayOptions DisplayOptions { get { return mDisplayOptions; } }

        public Rect Bounds { get { return mBounds; } }

        /// <summary>
        /// Built from the draw info, so it can differ from Bounds: a caption's grown area, or a
        /// link that navigates to its changeset. Reading it on a shape with a null draw info
        /// throws.
        /// </summary>
        internal Rect BoundsForNavigation
        {
            get { return ToRect(mDrawInfo.Bounds); }
        }

        public Control Visual { get { return mVisual; } }

        internal bool IsSelected
        {
            get { return mbIsSelected; }
            set
            {
                // The value is kept even with no visual; the visual only gets it if it exists
                // right now.
                mbIsSelected = value;

                if (mVisual != null)
                    mVisual.IsSelected = value;
            }
        }

        /// <summary>
        /// Unlike IsSelected, these flags are not passed to the visual.
        /// </summary>
        internal bool IsSearchResult { get; set; }
        internal bool IsCurrentSearchResult { get; set; }

        internal VirtualShape(
            ShapeType shapeType,
            ObjectDrawInfo drawInfo,
            Rect bounds,
            DisplayOptions displayOptions,
            Func<VirtualShape, BrExShape> createVisual)
        {
            mShapeType = shapeType;
            mDrawInfo = drawInfo;
            mBounds = bounds;
            mDisplayOptions = displayOptions;
            mCreateVisual = createVisual;
        }

        public Control CreateVisual()
        {
            // Calling it again returns the same visual instead of building a second one.
            if (mVisual == null)
                mVisual = mCreateVisual(this);

            return mVisual;
        }

        public void DisposeVisual()
        {
            if (mVisual == null)
                return;

            mVisual.Dispose();
            // Clearing the field lets the next realization build a fresh visual.
            mVisual = null;
        }

        internal static Rect ToRect(BrExRectangle rectangle)
        {
            return new Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        BrExShape mVisual;
        bool mbIsSelected;

        readonly ShapeType mShapeType;
        readonly ObjectDrawInfo mDrawInfo;
        readonly Rect mBounds;
        readonly DisplayOptions mDisplayOptions;
        readonly Func<VirtualShape, BrExShape> mCreateVisual;
    }
}
