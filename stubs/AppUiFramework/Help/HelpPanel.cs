// Stands in for the UI framework's help panel of a view: a closable strip with the view's help text.
using Avalonia.Controls;
using Avalonia.Layout;

namespace AppUiFramework.Help
{
    public class HelpPanel : Border
    {
        public string HelpText { get { return mText.Text; } }

        public HelpPanel(string helpText)
        {
            mHelpText = helpText;
            mText.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
            mText.VerticalAlignment = VerticalAlignment.Center;
            Child = mText;
            IsVisible = false;
        }

        /// <summary>
        /// Shows the given text, or the view's own help when there is none.
        /// </summary>
        public void ShowHelp(string text)
        {
            mText.Text = text ?? mHelpText;
            IsVisible = true;
        }

        public void HideHelp()
        {
            IsVisible = false;
        }

        readonly string mHelpText;
        readonly TextBlock mText = new TextBlock();
    }
}
