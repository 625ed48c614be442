// Stands in for the UI framework's combo box factory.
using Avalonia.Controls;

namespace AppUiFramework.ControlBuilder
{
    public static class ComboBoxes
    {
        public static ComboBox CreateComboBox(bool isEditable)
        {
            ComboBox result = new ComboBox();
            result.IsEditable = isEditable;
            result.MinWidth = 150;
            return result;
        }
    }
}
