/*
 * Shows the branch list's error state: a bold error heading with a small error icon, a wrapped
 * message and a retry button. SetError puts the exception's message in the icon's tooltip and
 * enables the retry button. A retry click clears the tooltip, disables the button and asks the
 * view given at construction to refresh. The button stays disabled until SetError is called again,
 * so each SetError allows one retry click from this panel.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList
{
    internal class ErrorPanel : StackPanel
    {
        /// <summary>
        /// Exposed together with RetryButton so that callers can reach the tooltip host and the
        /// button directly.
        /// </summary>
        internal Border ErrorDetailsPanel { get { return mErrorDetailsPanel; } }
        internal Button RetryButton { get { return mRetryButton; } }
        internal ErrorPanel(IRefreshableView refreshableView)
        {
            mRefreshableView = refreshableView;
            BuildComponents(out mRetryButton, out mErrorDetailsPanel);
        }

        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mRetryButton, RetryButtonClick,
                mEventsTranslator);
        }

        /// <summary>
        /// The exception must not be null, because its Message is read without a check.
        /// </summary>
        internal void SetError(Exception exception)
        {
            mRetryButton.IsEnabled = true;

            ToolTip.SetTip(mErrorDetailsPanel, exception.Message);
        }

        void RetryButtonClick(object sender, RoutedEventArgs e)
        {
            // The tooltip and button are reset before Refresh runs. If the refresh reports a new
            // error through SetError while it runs, that error is therefore not wiped afterwards.
            ToolTip.SetTip(mErrorDetailsPanel, null);
            mRetryButton.IsEnabled = false;

            mRefreshableView.Refresh();
        }

        void BuildComponents(
            out Button retryButton,
            out Border errorDetailsPanel)
        {
            Spacing = 5;

            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            StackPanel errorStackPanel = new StackPanel();
            errorStackPanel.Orientation = Orientation.Horizontal;
            errorStackPanel.Spacing = 5;

            TextBlock problemOccurred = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ErrorHasOccurred));
            problemOccurred.FontWeight = FontWeight.SemiBold;

            Image errorImage = Images.CreateImage(
                PlasticImages.GetImage(
                    PlasticImages.Name.ErrorSmall));
            errorImage.Width = errorImage.Height = 16;

            // The icon sits in a Border that carries the tooltip. A transparent background, unlike
            // no background, makes the whole border area respond to the pointer in Avalonia.
            errorDetailsPanel = new Border();
            errorDetailsPanel.Child = errorImage;
            errorDetailsPanel.Background = Brushes.Transparent;

            problemOccurred.VerticalAlignment = VerticalAlignment.Center;
            errorDetailsPanel.VerticalAlignment = VerticalAlignment.Center;

            errorStackPanel.Children.Add(problemOccurred);
            errorStackPanel.Children.Add(errorDetailsPanel);

            TextBlock errorTextBlock = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ErrorLoadingBranchesMessage));
            errorTextBlock.TextWrapping = TextWrapping.Wrap;
            // Two default margins on every side keep the wrapped message clear of the panel edges.
            errorTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll * 2;
            errorTextBlock.TextAlignment = TextAlignment.Center;
            TextBlocks.AddTextDescriptorClass(errorTextBlock);

            retryButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CommandRetry));

            retryButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop * 2;

            errorStackPanel.HorizontalAlignment = HorizontalAlignment.Center;
            errorTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            retryButton.HorizontalAlignment = HorizontalAlignment.Center;

            EventExceptionsCatcher.SetClickEvent(
                retryButton, RetryButtonClick,
                mEventsTranslator);

            Children.Add(errorStackPanel);
            Children.Add(errorTextBlock);
            Children.Add(retryButton);
        }

        readonly IRefreshableView mRefreshableView;
        readonly Button mRetryButton;
        readonly Border mErrorDetailsPanel;

        /// <summary>
        /// Created at declaration, so it exists before the constructor's BuildComponents call
        /// registers the retry handler; Dispose relies on this same instance.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator =
            new ProtectedEventsTranslator();
    }
}
