/*
 * Shows an "unable to load" message with an error icon, a retry hint and a retry button for a view
 * that can be refreshed. SetError re-enables the button and puts the exception message in the
 * icon's tooltip. A click clears the tooltip, disables the button and asks the view to refresh, so
 * the button stays disabled until SetError is called again. The icon border and the button are
 * exposed to callers, and Dispose removes the click handler that BuildComponents registered.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchesList;

namespace PlasticAvalonia.WorkspaceWindow.BranchesList
{
    internal class ErrorPanel : StackPanel
    {
        internal Border ErrorDetailsPanel => mErrorDetailsPanel;
        internal Button RetryButton => mRetryButton;

        internal ErrorPanel(IRefreshableView refreshableView)
        {
            mRefreshableView = refreshableView;

            BuildComponents(
                out mRetryButton, out mErrorDetailsPanel);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mRetryButton, RetryButtonClick);
        }

        internal void SetError(System.Exception exception)
        {
            mRetryButton.IsEnabled = true;
            // The error text is shown only as a tooltip on the icon border; exception must not be
            // null.
            ToolTip.SetTip(mErrorDetailsPanel, exception.Message);
        }

        void RetryButtonClick(
            object sender, 
            RoutedEventArgs e)
        {
            // Clearing the old message first keeps a stale error from showing while the refresh
            // runs.
            ToolTip.SetTip(mErrorDetailsPanel, null);

            // Disabling the button before Refresh stops repeated clicks from starting more
            // refreshes; SetError is what enables it again.
            mRetryButton.IsEnabled = false;
            mRefreshableView.Refresh();
        }

        void BuildComponents(out Button retryButton, out Border errorDetailsPanel)
        {
            Spacing = 5;
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            StackPanel messageStackPanel = new StackPanel();
            messageStackPanel.Orientation = Orientation.Horizontal;
            messageStackPanel.Spacing = 5;

            TextBlock unableToLoadLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchesListUnableToLoad));
            unableToLoadLabel.FontWeight = FontWeight.DemiBold;

            Image img = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.IcoNotificationError));
            img.Width = img.Height = 16;

            // The icon sits inside a Border with a transparent background, so the tooltip area is
            // a hit-testable box around the image.
            errorDetailsPanel = new Border();
            errorDetailsPanel.Child = img;
            errorDetailsPanel.Background = Brushes.Transparent;

            unableToLoadLabel.VerticalAlignment = VerticalAlignment.Center;
            errorDetailsPanel.VerticalAlignment = VerticalAlignment.Center;

            messageStackPanel.Children.Add(unableToLoadLabel);
            messageStackPanel.Children.Add(errorDetailsPanel);

            TextBlock tryAgainLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchesListTapRetry));
            tryAgainLabel.TextWrapping = TextWrapping.Wrap;
            tryAgainLabel.Margin = ControlBuilder.Margin.DefaultAll * 2;
            tryAgainLabel.TextAlignment = TextAlignment.Center;

            ControlBuilder.TextBlocks.AddTextDescriptorClass(
                tryAgainLabel);

            retryButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.RetryButton));
            retryButton.Margin = ControlBuilder.Margin.DefaultTop * 2;

            messageStackPanel.HorizontalAlignment = HorizontalAlignment.Center;
            tryAgainLabel.HorizontalAlignment = HorizontalAlignment.Center;
            retryButton.HorizontalAlignment = HorizontalAlignment.Center;

            mEventExceptionsCatcher.SetClickEvent(retryButton, RetryButtonClick);

            Children.Add(messageStackPanel);
            Children.Add(tryAgainLabel);
            Children.Add(retryButton);
        }

        readonly IRefreshableView mRefreshableView;

        readonly Button mRetryButton;
        readonly Border mErrorDetailsPanel;

        readonly EventExceptionsCatcher
            mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
