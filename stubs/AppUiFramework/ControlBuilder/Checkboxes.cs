// Stands in for the UI framework's check box factory.
using Avalonia.Controls;

namespace AppUiFramework.ControlBuilder
{
    public static class Checkboxes
    {
        public static CheckBox CreateCheckBox()
        {
            return new CheckBox();
        }

        public static CheckBox CreateCheckBox(object content)
        {
            CheckBox result = new CheckBox();
            result.Content = content;
            return result;
        }

        public static CheckBox CreateThreeStateCheckBox(string text)
        {
            CheckBox result = CreateCheckBox(text);
            result.IsThreeState = true;
            return result;
        }
    }
}
