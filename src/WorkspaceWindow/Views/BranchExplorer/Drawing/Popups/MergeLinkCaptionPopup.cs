/*
 * Shows a bordered caption with a bold title and a body for a merge link, placed on a canvas at a
 * clicked point. ShowAt stores the point and adds the control to the canvas. Each arrange pass
 * then sets its canvas position, moving it left when its width would run past the right edge of
 * the enclosing scroll viewer. RemoveFromVisualTree takes it off the canvas again.
 */
using Codice.Client.BaseCommands.BranchExplorer;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Text;
using Avalonia.Controls;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using Avalonia;
using Avalonia.Media;
using Avalonia.Layout;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Popups
{
    internal class MergeLinkCaptionPopup : Border
    {
        internal MergeLinkCaptionPopup(LinkDrawInfo linkDrawInfo)
        {
            BuildComponents(linkDrawInfo);
        }

        /// <summary>
        /// The position is set during arrange because the width is known only then, and it relies
        /// on ShowAt having stored the click point first.
        /// </summary>
        protected override global::Avalonia.Size ArrangeOverride(global::Avalonia.Size finalSize)
        {
            Size result = base.ArrangeOverride(finalSize);

            Point point = CalculatePopupPosition(result.Width, mMouseClickPoint);

            Canvas.SetLeft(this, point.X);
            Canvas.SetTop(this, point.Y);

            return result;
        }

        /// <summary>
        /// The point is stored before the control is added, because adding it leads to the arrange
        /// pass that reads it.
        /// </summary>
        internal void ShowAt(Canvas canvas, Point point)
        {
            mMouseClickPoint = point;

            canvas.Children.Add(this);
        }

        /// <summary>
        /// Does nothing if the control is not on a canvas or not among its children.
        /// </summary>
        internal void RemoveFromVisualTree()
        {
            Canvas canvasParent = Parent as Canvas;

            if (canvasParent == null)
                return;

            int index = canvasParent.Children.IndexOf(this);

            if (index == -1)
                return;

            canvasParent.Children.RemoveAt(index);
        }

        /// <summary>
        /// Converts the popup's right edge from canvas to scroll viewer coordinates, and keeps the
        /// click point if that edge fits in the viewport width. Otherwise the overflow, in viewport
        /// pixels, is divided by the zoom level to get canvas units and subtracted from x, but x
        /// never goes left of the viewport's left edge in canvas terms. Example: right edge at 1100
        /// with viewport 1000 and zoom 2 gives 100 over, so x moves 50 left.
        /// </summary>
        Point CalculatePopupPosition(double popupWidth, Point mouseClickPoint)
        {
            Canvas anyParentCanvas = VisualTreeFinder.FindParent<Canvas>(this);
            ScrollViewer mainScroll = VisualTreeFinder.FindParent<ScrollViewer>(this);

            double x = anyParentCanvas.TranslatePoint(
                new Point(mouseClickPoint.X + popupWidth, 0),
                mainScroll).Value.X;

            if (x <= mainScroll.Viewport.Width)
                return mouseClickPoint;

            double overZoomWidth = x - mainScroll.Viewport.Width;

            double scrollXTranslatedToCanvas = mainScroll.TranslatePoint(
                new Point(0, 0),
                anyParentCanvas).Value.X;

            BranchExplorerViewer branchExplorerViewer = VisualTreeFinder.FindParent<BranchExplorerViewer>(this);
            double xPosition = mouseClickPoint.X - (overZoomWidth / branchExplorerViewer.Zoom.ZoomLevel);

            if (xPosition < scrollXTranslatedToCanvas)
                xPosition = scrollXTranslatedToCanvas;

            return new Point(xPosition, mouseClickPoint.Y);
        }

        void BuildComponents(LinkDrawInfo linkDrawInfo)
        {
            MergeLinkCaption caption = MergeLinkCaption.GetCaptionForLink(linkDrawInfo);

            // A very high z-index keeps the caption above the other canvas children.
            ZIndex = 999999;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.WhiteTransparent);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.LowPriority);
            BorderThickness = new Thickness(1);

            StackPanel stackPanel = new StackPanel();
            stackPanel.Margin = new Thickness(5);
            stackPanel.Orientation = Orientation.Vertical;

            var title = TextBlocks.CreateTextBlock(caption.Title);
            title.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Foreground);
            title.FontWeight = FontWeight.Bold;

            var body = TextBlocks.CreateTextBlock(caption.Body);
            body.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Foreground);

            stackPanel.Children.Add(title);
            stackPanel.Children.Add(body);

            Child = stackPanel;
        }

        Point mMouseClickPoint;
    }
}
