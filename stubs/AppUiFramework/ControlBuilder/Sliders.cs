// Stands in for the UI framework's slider factory.
using Avalonia.Controls;

namespace AppUiFramework.ControlBuilder
{
    public static class Sliders
    {
        public static Slider CreateSlider()
        {
            Slider result = new Slider();
            result.IsSnapToTickEnabled = true;
            result.TickFrequency = 1;
            return result;
        }
    }
}
