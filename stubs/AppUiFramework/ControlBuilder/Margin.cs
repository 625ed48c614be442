// Stands in for the UI framework's standard margins.
using Avalonia;

namespace AppUiFramework.ControlBuilder
{
    public static class Margin
    {
        public static Thickness DefaultLeft { get { return new Thickness(DEFAULT, 0, 0, 0); } }
        public static Thickness DefaultTop { get { return new Thickness(0, DEFAULT, 0, 0); } }
        public static Thickness DefaultRight { get { return new Thickness(0, 0, DEFAULT, 0); } }
        public static Thickness DefaultBottom { get { return new Thickness(0, 0, 0, DEFAULT); } }
        public static Thickness DefaultHorizontal { get { return new Thickness(DEFAULT, 0, DEFAULT, 0); } }
        public static Thickness DefaultVertical { get { return new Thickness(0, DEFAULT, 0, DEFAULT); } }
        public static Thickness DefaultAll { get { return new Thickness(DEFAULT); } }
        public static Thickness DialogButtonsMargin { get { return new Thickness(0, DEFAULT * 2, 0, 0); } }

        const double DEFAULT = 5;
    }
}
