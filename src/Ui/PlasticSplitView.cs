using Avalonia;
using Avalonia.Controls;

using AppUiFramework.Theme;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// The main view on the left and an optional side view on the right, with a splitter between
    /// them. The side view's share of the width is kept while it is hidden and shown again.
    /// </summary>
    internal class PlasticSplitView : Grid
    {
        internal PlasticSplitView()
        {
            ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            ColumnDefinitions.Add(new ColumnDefinition(0, GridUnitType.Pixel));

            mSplitter = new GridSplitter();
            mSplitter.Width = SPLITTER_WIDTH;
            mSplitter.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Separator);
            mSplitter.ResizeDirection = GridResizeDirection.Columns;
            mSplitter.IsVisible = false;
            SetColumn(mSplitter, 1);
            Children.Add(mSplitter);
        }

        internal PlasticSplitView(Control mainView) : this()
        {
            SetMainView(mainView);
        }

        internal void SetMainView(Control mainView)
        {
            if (mMainView != null)
                Children.Remove(mMainView);

            mMainView = mainView;

            if (mainView == null)
                return;

            SetColumn(mainView, 0);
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
        /// width; a negative maxWidth means no limit.
        /// </summary>
        internal void SetSubview(Control subview, double widthPercent, double minWidth, double maxWidth)
        {
            RemoveSubview();

            mSubview = subview;
            mMinWidth = minWidth > 0 ? minWidth : 0;
            mMaxWidth = maxWidth;
            mWidthPercent = widthPercent;

            SetColumn(subview, 2);
            Children.Add(subview);
            ShowSubview();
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

            ColumnDefinition mainColumn = ColumnDefinitions[0];
            ColumnDefinition subviewColumn = ColumnDefinitions[2];

            subviewColumn.MinWidth = mMinWidth;
            subviewColumn.MaxWidth = mMaxWidth > 0 ? mMaxWidth : double.PositiveInfinity;

            if (mWidthPercent > 0 && mWidthPercent < 100)
            {
                mainColumn.Width = new GridLength(100 - mWidthPercent, GridUnitType.Star);
                subviewColumn.Width = new GridLength(mWidthPercent, GridUnitType.Star);
                return;
            }

            mainColumn.Width = new GridLength(1, GridUnitType.Star);
            subviewColumn.Width = new GridLength(mMinWidth, GridUnitType.Pixel);
        }

        internal void HideSubview()
        {
            if (mSubview == null)
                return;

            mWidthPercent = GetSubviewSizePercent();

            mSubview.IsVisible = false;
            mSplitter.IsVisible = false;

            ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            ColumnDefinitions[2].MinWidth = 0;
            ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
        }

        internal bool IsSubViewVisible()
        {
            return mSubview != null && mSubview.IsVisible;
        }

        /// <summary>
        /// The side view's share of the whole width, in percent, as last laid out.
        /// </summary>
        internal double GetSubviewSizePercent()
        {
            if (!IsSubViewVisible() || Bounds.Width <= 0)
                return mWidthPercent;

            return ColumnDefinitions[2].ActualWidth * 100 / Bounds.Width;
        }

        Control mMainView;
        Control mSubview;
        double mWidthPercent;
        double mMinWidth;
        double mMaxWidth = -1;

        readonly GridSplitter mSplitter;

        const double SPLITTER_WIDTH = 1;
    }
}
