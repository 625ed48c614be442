/*
 * Lays out a three-cell Grid, in columns or in rows. Cell 0 holds the main view and takes the
 * remaining space, cell 1 holds a one-pixel GridSplitter, and cell 2 holds the side view.
 * SetSubview places a side view hidden. ShowSubview turns the saved percentage into star sizes for
 * cells 0 and 2 and applies the size limits, while HideSubview first records the current
 * percentage from the laid-out size and then collapses cell 2 to zero pixels. The orientation is
 * fixed at construction and decides whether every size applies to widths or to heights.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.Theme;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// The main view on the left and an optional side view on the right (or, vertical, the main
    /// view on top and the side view below), with a splitter between them. The side view's share
    /// of the size is kept while it is hidden and shown again.
    /// </summary>
    internal class PlasticSplitView : Grid
    {
        internal PlasticSplitView() : this(Orientation.Horizontal)
        {
        }

        internal PlasticSplitView(Control mainView) : this(mainView, Orientation.Horizontal)
        {
        }

        internal PlasticSplitView(Control mainView, Orientation orientation) : this(orientation)
        {
            SetMainView(mainView);
        }

        PlasticSplitView(Orientation orientation)
        {
            // Orientation can't change later; every helper below reads this flag to pick rows or
            // columns.
            mbIsVertical = orientation == Orientation.Vertical;

            for (int i = 0; i < 3; i++)
            {
                if (mbIsVertical)
                    RowDefinitions.Add(new RowDefinition());
                else
                    ColumnDefinitions.Add(new ColumnDefinition());
            }

            // Starting state with no side view: the main cell takes all the star space, the
            // splitter cell sizes to its content, and the side cell is zero pixels.
            SetSize(0, new GridLength(1, GridUnitType.Star));
            SetSize(1, GridLength.Auto);
            SetSize(2, new GridLength(0, GridUnitType.Pixel));

            mSplitter = new GridSplitter();
            mSplitter.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Separator);
            // The splitter is visible only while a side view is shown.
            mSplitter.IsVisible = false;

            if (mbIsVertical)
            {
                mSplitter.Height = SPLITTER_WIDTH;
                mSplitter.ResizeDirection = GridResizeDirection.Rows;
            }
            else
            {
                mSplitter.Width = SPLITTER_WIDTH;
                mSplitter.ResizeDirection = GridResizeDirection.Columns;
            }

            Place(mSplitter, 1);
            Children.Add(mSplitter);
        }

        internal void SetMainView(Control mainView)
        {
            // The old main view is removed even when the new one is null, which leaves cell 0
            // empty.
            if (mMainView != null)
                Children.Remove(mMainView);

            mMainView = mainView;

            if (mainView == null)
                return;

            Place(mainView, 0);
            Children.Add(mainView);
        }

        /// <summary>
        /// The side view, shown or hidden; null when there is none.
        /// </summary>
        internal Control GetSubview()
        {
            return mSubview;
        }

        internal void SetSubview(Control subview, double widthPercent, double minWidth)
        {
            SetSubview(subview, widthPercent, minWidth, -1);
        }

        /// <summary>
        /// A widthPercent of zero or less (nothing saved yet) gives the side view its minimum
        /// width; a negative maxWidth means no limit. The side view stays hidden until shown.
        /// </summary>
        internal void SetSubview(Control subview, double widthPercent, double minWidth, double maxWidth)
        {
            // Removing first hides any previous side view, which stores its percentage; the
            // incoming widthPercent then overwrites it.
            RemoveSubview();

            mSubview = subview;
            // A negative minimum is clamped to 0, since it becomes the cell's MinWidth or
            // MinHeight.
            mMinWidth = minWidth > 0 ? minWidth : 0;
            mMaxWidth = maxWidth;
            mWidthPercent = widthPercent;

            Place(subview, 2);
            Children.Add(subview);
            // The view stays hidden until ShowSubview; cell 2 stays at zero pixels meanwhile.
            subview.IsVisible = false;
        }

        internal void RemoveSubview()
        {
            if (mSubview == null)
                return;

            HideSubview();
            Children.Remove(mSubview);
            mSubview = null;
        }

        internal void ShowSubview()
        {
            if (mSubview == null)
                return;

            mSubview.IsVisible = true;
            mSplitter.IsVisible = true;

            // A maximum of zero or less turns into no limit.
            SetLimits(2, mMinWidth, mMaxWidth > 0 ? mMaxWidth : double.PositiveInfinity);

            // Example: a saved 30 gives star sizes 70 and 30, so the side cell gets 30% of the
            // space left after the splitter. Values of 0, of 100 or more, and NaN fall through to
            // the minimum size.
            if (mWidthPercent > 0 && mWidthPercent < 100)
            {
                SetSize(0, new GridLength(100 - mWidthPercent, GridUnitType.Star));
                SetSize(2, new GridLength(mWidthPercent, GridUnitType.Star));
                return;
            }

            SetSize(0, new GridLength(1, GridUnitType.Star));
            // With nothing saved the side cell takes exactly its minimum in pixels; with a minimum
            // of 0 it opens zero-sized, though the splitter shows.
            SetSize(2, new GridLength(mMinWidth, GridUnitType.Pixel));
        }

        internal void HideSubview()
        {
            if (mSubview == null)
                return;

            // This must be read before hiding, while cell 2 still has its laid-out size. Once the
            // view is hidden, GetSubviewSizePercent returns the stored value instead.
            mWidthPercent = GetSubviewSizePercent();

            mSubview.IsVisible = false;
            mSplitter.IsVisible = false;

            SetSize(0, new GridLength(1, GridUnitType.Star));
            // The limits are reset so the side cell's minimum can't hold it open at a zero-pixel
            // size.
            SetLimits(2, 0, double.PositiveInfinity);
            SetSize(2, new GridLength(0, GridUnitType.Pixel));
        }

        internal bool IsSubViewVisible()
        {
            return mSubview != null && mSubview.IsVisible;
        }

        /// <summary>
        /// The side view's share of the whole width (height, vertical), in percent, as last laid
        /// out.
        /// </summary>
        internal double GetSubviewSizePercent()
        {
            double size = mbIsVertical ? Bounds.Height : Bounds.Width;

            // Before the first layout, or while the view is hidden, the stored percentage is
            // returned unchanged.
            if (!IsSubViewVisible() || size <= 0)
                return mWidthPercent;

            double subviewSize = mbIsVertical ?
                RowDefinitions[2].ActualHeight : ColumnDefinitions[2].ActualWidth;

            // Example: a side cell 300 wide in a grid 1200 wide gives 25. The whole includes the
            // splitter's cell.
            return subviewSize * 100 / size;
        }

        void Place(Control control, int index)
        {
            if (mbIsVertical)
                SetRow(control, index);
            else
                SetColumn(control, index);
        }

        void SetSize(int index, GridLength size)
        {
            if (mbIsVertical)
                RowDefinitions[index].Height = size;
            else
                ColumnDefinitions[index].Width = size;
        }

        void SetLimits(int index, double min, double max)
        {
            if (mbIsVertical)
            {
                RowDefinitions[index].MinHeight = min;
                RowDefinitions[index].MaxHeight = max;
                return;
            }

            ColumnDefinitions[index].MinWidth = min;
            ColumnDefinitions[index].MaxWidth = max;
        }

        Control mMainView;
        Control mSubview;
        double mWidthPercent;
        double mMinWidth;
        double mMaxWidth = -1;

        readonly bool mbIsVertical;
        readonly GridSplitter mSplitter;

        /// <summary>
        /// One device-independent pixel, used as the splitter's width or its height depending on
        /// orientation.
        /// </summary>
        const double SPLITTER_WIDTH = 1;
    }
}
