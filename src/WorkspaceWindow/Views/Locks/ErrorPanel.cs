/*
 * Builds a centered stack holding one wrapping text block with the framework's error class.
 * SetErrorText replaces the message and ErrorText reads it back.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.Locks
{
    /// <summary>
    /// Shown instead of the locks list when they could not be loaded: the error's text.
    /// </summary>
    internal class ErrorPanel : StackPanel
    {
        internal string ErrorText { get { return mErrorTextBlock.Text; } }

        internal ErrorPanel()
        {
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            mErrorTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mErrorTextBlock.TextWrapping = TextWrapping.Wrap;
            // The error class gives this text the styling defined for that class, unlike the plain
            // text block of the empty-state panel.
            ControlBuilder.TextBlocks.AddErrorClass(mErrorTextBlock);

            Children.Add(mErrorTextBlock);
        }

        internal void SetErrorText(string errorText)
        {
            mErrorTextBlock.Text = errorText;
        }

        readonly TextBlock mErrorTextBlock;
    }
}
