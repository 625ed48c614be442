// Stands in for the UI framework's text box factory, including read-only selectable labels.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace AppUiFramework.ControlBuilder
{
    public static class TextBoxes
    {
        public static TextBox CreateTextBox()
        {
            return CreateTextBox(string.Empty);
        }

        public static TextBox CreateTextBox(string text)
        {
            TextBox result = new TextBox();
            result.Text = text;
            return result;
        }

        // The text is the watermark shown while the box is empty.
        public static TextBox CreateTextBoxMultiline(string watermark)
        {
            TextBox result = CreateTextBox();
            result.Watermark = watermark;
            result.AcceptsReturn = true;
            result.TextWrapping = TextWrapping.Wrap;
            return result;
        }

        public static Controls.DropDownTextBox CreateDropDownTextBox(string text, ContextMenu dropDown)
        {
            return new Controls.DropDownTextBox(text, dropDown);
        }

        public static void AddH5Class(TextBox textBox)
        {
            textBox.Classes.Add("h5");
            textBox.FontSize = 12;
        }

        public static TextBox CreatePasswordTextBox()
        {
            TextBox result = CreateTextBox();
            result.PasswordChar = '*';
            return result;
        }

        public static TextBox CreateSelectableLabel()
        {
            return CreateSelectableLabel(string.Empty);
        }

        /// <summary>
        /// A read-only, borderless text box: it reads as a label but its text can be selected and
        /// copied.
        /// </summary>
        public static TextBox CreateSelectableLabel(string text)
        {
            TextBox result = CreateTextBox(text);
            result.IsReadOnly = true;
            result.BorderThickness = new Thickness(0);
            result.Background = Brushes.Transparent;
            result.Padding = new Thickness(0);
            result.MinHeight = 0;
            result.TextWrapping = TextWrapping.Wrap;
            return result;
        }

        public static void AddSquareCornersClass(TextBox textBox)
        {
            textBox.Classes.Add("squareCorners");
            textBox.CornerRadius = new CornerRadius(0);
        }

        public static TextBox CreateSelectableMultilineLabel()
        {
            return CreateSelectableMultilineLabel(string.Empty);
        }

        public static TextBox CreateSelectableMultilineLabel(string text)
        {
            TextBox result = CreateSelectableLabel(text);
            result.AcceptsReturn = true;
            return result;
        }
    }
}
