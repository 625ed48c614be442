// Stands in for the UI framework's multi-line comment editor: a text editor with word wrap and
// a placeholder shown while it is empty.
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

using AvaloniaEdit;

namespace AppUiFramework.Controls.RichTextBox
{
    public class RichTextBox : TextEditor
    {
        protected override System.Type StyleKeyOverride { get { return typeof(TextEditor); } }

        public string Placeholder
        {
            get { return mPlaceholder; }
            set { mPlaceholder = value; InvalidateVisual(); }
        }

        public RichTextBox()
        {
            WordWrap = true;
            ShowLineNumbers = false;
            TextChanged += (sender, e) => InvalidateVisual();
        }

        public Task FocusTextAreaAsync()
        {
            return Dispatcher.UIThread.InvokeAsync(() => TextArea.Focus()).GetTask();
        }

        public override void Render(DrawingContext context)
        {
            base.Render(context);

            if (!string.IsNullOrEmpty(Text) || string.IsNullOrEmpty(mPlaceholder))
                return;

            FormattedText placeholder = new FormattedText(
                mPlaceholder,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily),
                FontSize,
                Brushes.Gray);

            context.DrawText(placeholder, new Point(Padding.Left + 2, Padding.Top));
        }

        string mPlaceholder;
    }
}
