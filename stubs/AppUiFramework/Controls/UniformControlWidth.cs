// Stands in for the UI framework's helper that gives a set of controls the width of the widest.
using Avalonia;
using Avalonia.Controls;

namespace AppUiFramework.Controls
{
    public static class UniformControlWidth
    {
        /// <summary>
        /// At least the given width, wider when its content asks for more.
        /// </summary>
        public static void AdjustWidth(Control control, double minWidth)
        {
            control.Measure(Size.Infinity);
            control.MinWidth = System.Math.Max(minWidth, control.DesiredSize.Width);
        }

        /// <summary>
        /// The widest width the controls ask for.
        /// </summary>
        public static double GetMaxWidth(params Control[] controls)
        {
            double result = 0;

            foreach (Control control in controls)
            {
                control.Measure(Size.Infinity);
                result = System.Math.Max(result, control.DesiredSize.Width);
            }

            return result;
        }

        public static void MakeUniformWidths(double width, params Control[] controls)
        {
            foreach (Control control in controls)
                control.Width = width;
        }

        /// <summary>
        /// The width also fits any of the given texts, which the first control may show later.
        /// </summary>
        public static void MakeUniformWidths(string[] otherTexts, params Control[] controls)
        {
            MakeUniformWidths(controls);

            ContentControl first = controls.Length == 0 ? null : controls[0] as ContentControl;

            if (first == null)
                return;

            object content = first.Content;
            double width = first.MinWidth;
            first.MinWidth = 0;

            foreach (string text in otherTexts)
            {
                first.Content = text;
                first.Measure(Size.Infinity);
                width = System.Math.Max(width, first.DesiredSize.Width);
            }

            first.Content = content;

            foreach (Control control in controls)
                control.MinWidth = width;
        }

        public static void MakeUniformWidths(params Control[] controls)
        {
            double width = 0;

            foreach (Control control in controls)
            {
                control.Measure(Size.Infinity);
                width = System.Math.Max(width, control.DesiredSize.Width);
            }

            foreach (Control control in controls)
                control.MinWidth = width;
        }
    }
}
