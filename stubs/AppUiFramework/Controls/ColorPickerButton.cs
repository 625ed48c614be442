// Stands in for the UI framework's colour picker button: it shows the colour, and its flyout
// offers a palette; each pick is reported at once, and the closing of the flyout at the end.
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace AppUiFramework.Controls
{
    public class ColorPickerButton : Button, IDisposable
    {
        public interface IColorChangedListener
        {
            void OnColorChanged(Color color);
        }

        public interface IPopupClosedListener
        {
            void OnPopupClosed();
        }

        protected override Type StyleKeyOverride { get { return typeof(Button); } }

        public Color Color { get { return mColor; } }

        public ColorPickerButton(
            IColorChangedListener colorChangedListener,
            IPopupClosedListener popupClosedListener)
        {
            mColorChangedListener = colorChangedListener;
            mPopupClosedListener = popupClosedListener;

            Width = BUTTON_SIZE;
            Height = BUTTON_SIZE;
            MinWidth = 0;
            MinHeight = 0;
            Padding = new Thickness(0);

            WrapPanel palette = new WrapPanel { Width = PALETTE_COLUMNS * (SWATCH_SIZE + 4) };
            foreach (string color in PALETTE)
                palette.Children.Add(CreateSwatch(Color.Parse(color)));

            mFlyout = new Flyout { Content = palette };
            mFlyout.Closed += Flyout_Closed;
            Flyout = mFlyout;

            SetColor(Colors.Gray);
        }

        public void SetColor(Color color)
        {
            mColor = color;
            Background = new SolidColorBrush(color);
        }

        public void Dispose()
        {
            mFlyout.Closed -= Flyout_Closed;
        }

        Button CreateSwatch(Color color)
        {
            Button result = new Button();
            result.Width = SWATCH_SIZE;
            result.Height = SWATCH_SIZE;
            result.MinWidth = 0;
            result.MinHeight = 0;
            result.Margin = new Thickness(2);
            result.Background = new SolidColorBrush(color);
            result.Click += (sender, e) => Exceptions.EventExceptionsCatcher.Run(() =>
            {
                SetColor(color);
                mColorChangedListener.OnColorChanged(color);
            });
            return result;
        }

        void Flyout_Closed(object sender, EventArgs e)
        {
            Exceptions.EventExceptionsCatcher.Run(mPopupClosedListener.OnPopupClosed);
        }

        Color mColor;

        readonly Flyout mFlyout;
        readonly IColorChangedListener mColorChangedListener;
        readonly IPopupClosedListener mPopupClosedListener;

        static readonly string[] PALETTE =
        {
            "#E53935", "#D81B60", "#8E24AA", "#5E35B1", "#3949AB", "#1E88E5",
            "#039BE5", "#00ACC1", "#00897B", "#43A047", "#7CB342", "#C0CA33",
            "#FDD835", "#FFB300", "#FB8C00", "#F4511E", "#6D4C41", "#757575",
            "#546E7A", "#000000", "#FFFFFF", "#90CAF9", "#A5D6A7", "#FFCC80"
        };

        const double BUTTON_SIZE = 20;
        const double SWATCH_SIZE = 18;
        const int PALETTE_COLUMNS = 6;
    }
}
