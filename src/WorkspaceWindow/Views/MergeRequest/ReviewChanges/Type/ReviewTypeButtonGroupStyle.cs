/*
 * Gives a ButtonGroup the shared review-type look: buttons at least 26 units high, padding of 14
 * horizontal and 6 vertical, left alignment, and an outer margin of 5 horizontal and 8 vertical.
 */
using Avalonia;
using Avalonia.Layout;
using AppUiFramework.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Type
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
        /// These two-argument Thickness values are horizontal first, then vertical.
        /// </summary>
        static Thickness mMargin = new Thickness(HORIZONTAL_MARGIN, VERTICAL_MARGIN);
        static Thickness mButtonPadding = new Thickness(14.0, 6.0);

        const double BUTTON_MIN_HEIGHT = 26d;
        const double HORIZONTAL_MARGIN = 5.0;
        const double VERTICAL_MARGIN = 8.0;
    }
}
