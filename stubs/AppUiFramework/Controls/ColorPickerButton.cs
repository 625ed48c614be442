// Stand-in for the UI framework's colour picker button: a swatch that opens a palette; picking a
// colour reports it at once, and closing the palette reports that it closed.
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace AppUiFramework.Controls
{
    public class ColorPickerButton : Button
    {
        public interface IColorChangedListener
        {
            void OnColorChanged(Color color);
        }

        public interface IPopupClosedListener
        {
            void OnPopupClosed();
        }

        public Color Color { get { return mColor; } }

        protected override Type StyleKeyOverride { get { return typeof(Button); } }

        public ColorPickerButton(
            IColorChangedListener colorChangedListener,
            IPopupClosedListener popupClosedListener)
        {
            mColorChangedListener = colorChangedListener;
            mPopupClosedListener = popupClosedListener;

            Height = 20;
            mFlyout = new Flyout { Content = BuildPalette() };
            mFlyout.Closed += Flyout_Closed;
            Flyout = mFlyout;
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

        void Swatch_Click(object sender, RoutedEventArgs e)
        {
            SetColor(((SolidColorBrush)((Button)sender).Background).Color);
            mColorChangedListener.OnColorChanged(mColor);
        }

        void Flyout_Closed(object sender, EventArgs e)
        {
            mPopupClosedListener.OnPopupClosed();
        }

        // Hues round the colour wheel in two tones, then greys.
        Control BuildPalette()
        {
            UniformGrid grid = new UniformGrid { Columns = 8 };

            for (int i = 0; i < 24; i++)
            {
                double value = i < 16 ? (i < 8 ? 0.85 : 0.6) : 1 - (i - 16) / 7.0;
                Color color = i < 16 ?
                    HsvColor.ToRgb((i % 8) * 45, 0.7, value) :
                    HsvColor.ToRgb(0, 0, value);

                Button swatch = new Button
                {
                    Width = 22,
                    Height = 22,
                    Margin = new Thickness(2),
                    Background = new SolidColorBrush(color)
                };
                swatch.Click += Swatch_Click;
                grid.Children.Add(swatch);
            }

            return grid;
        }

        Color mColor;

        readonly Flyout mFlyout;
        readonly IColorChangedListener mColorChangedListener;
        readonly IPopupClosedListener mPopupClosedListener;
    }
}
