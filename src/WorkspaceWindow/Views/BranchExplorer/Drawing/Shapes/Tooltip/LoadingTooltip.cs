/*
 * Shows one vertically centered localized message while task info is pending. The constructor
 * builds the text block and starts with the loading message. SetError and SetLoading only swap the
 * text between the unavailable and loading messages, so they can be called repeatedly and in any
 * order.
 */
using AppUiFramework;

using Avalonia.Controls;

using PlasticGui;
using Avalonia.Layout;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Tooltip
{
    internal class LoadingTooltip : Border
    {
        internal TextBlock MessageTextBlock { get { return mMessageTextBlock; } }

        internal LoadingTooltip()
        {
            BuildComponents();
            SetLoading();
        }

        internal void SetError()
        {
            mMessageTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.TaskInfoAreNotAvailable);
        }

        internal void SetLoading()
        {
            mMessageTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.TaskLoadingMessage);
        }

        void BuildComponents()
        {
            mMessageTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            mMessageTextBlock.VerticalAlignment = VerticalAlignment.Center;

            Panel panel = new Panel();
            panel.Children.Add(mMessageTextBlock);

            Child = panel;
        }

        TextBlock mMessageTextBlock;
    }
}
