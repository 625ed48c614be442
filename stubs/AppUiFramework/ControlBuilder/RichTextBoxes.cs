// Stands in for the UI framework's factory of comment editors.
using AppUiFramework.Controls.RichTextBox;

namespace AppUiFramework.ControlBuilder
{
    public static class RichTextBoxes
    {
        public static RichTextBox CreateTextBoxMultiline(string placeholder)
        {
            RichTextBox result = new RichTextBox();
            result.Placeholder = placeholder;
            return result;
        }
    }
}
