/*
 * Applies the shared look of the review-type button groups: minimum button height, button padding,
 * left alignment and margin.
 */
using Avalonia;
using Avalonia.Layout;

using AppUiFramework.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Type
{
    internal static class ReviewTypeButtonGroupStyle
    {
        internal static void Set(ButtonGroup buttonGroup)
        {
            buttonGroup.SetButtonsMinHeight(BUTTON_MIN_HEIGHT);
            buttonGroup.SetButtonsPadding(mButtonPadding);

            buttonGroup.HorizontalAlignment = HorizontalAlignment.Left;
            buttonGroup.Margin = mMargin;
        }

        /// <summary>
        /// Thickness(5, 8) gives 5 on the left and right and 8 on the top and bottom. Button
        /// padding is 14 horizontal and 6 vertical.
        /// </summary>
        static Thickness mMargin = new Thickness(HORIZONTAL_MARGIN, VERTICAL_MARGIN);
        static Thickness mButtonPadding = new Thickness(14, 6);
        const double BUTTON_MIN_HEIGHT = 26;
        const double HORIZONTAL_MARGIN = 5;
        const double VERTICAL_MARGIN = 8;
    }
}
