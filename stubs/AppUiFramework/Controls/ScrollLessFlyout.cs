// Stands in for the UI framework's flyout whose presenter adds no scroll viewer of its own, so
// the content's list does the scrolling.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace AppUiFramework.Controls
{
    public class ScrollLessFlyout : Flyout
    {
        public CornerRadius CornerRadius { get; set; }

        protected override Control CreatePresenter()
        {
            return new FlyoutPresenter
            {
                Content = Content,
                Padding = new Thickness(0),
                CornerRadius = CornerRadius,
                MaxHeight = double.PositiveInfinity,
                [ScrollViewer.VerticalScrollBarVisibilityProperty] = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled
            };
        }
    }
}
