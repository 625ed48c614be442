/*
 * Shows a yellow bar saying the client is outdated, with an inline link that runs an update
 * action. The two factory methods choose the Plastic or Gluon message. The constructor parses that
 * message with LinkParser into plain text plus a link position and length. It then lays out the
 * text before the link, a link button and the text after it inside a wrap panel. The
 * WorkspaceModeNotificationUpdater shows and hides the bar through the panel interface, and
 * clicking the link calls IUpdateAction.Launch.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace PlasticAvalonia.WorkspaceWindow
{
    internal class WorkspaceModeNotification : WrapPanel, WorkspaceModeNotificationUpdater.IWorkspaceModeNotificationPanel
    {
        readonly IUpdateAction mUpdateAction;
        /// <summary>
        /// BuildComponents replaces this initial button, so Dispose unhooks the click handler from
        /// the button that was built there.
        /// </summary>
        Button mLinkButton = new Button();

        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        private const int HEIGHT = 32;
        private const int TEXT_RIGHT_MARGIN = 3;
        private const int TEXT_TOP_MARGIN = 8;

        internal static WorkspaceModeNotification BuildForPlastic(IUpdateAction updateAction)
        {
            return new WorkspaceModeNotification(updateAction, PlasticLocalization.GetString(PlasticLocalization.Name.PlasticClientOutdatedMessage));
        }

        internal static WorkspaceModeNotification BuildForGluon(IUpdateAction updateAction)
        {
            return new WorkspaceModeNotification(updateAction, PlasticLocalization.GetString(PlasticLocalization.Name.GluonClientOutdatedMessage));
        }

        internal void Dispose()
        {
            // Removes the handler that BuildLinkButton attached through the same catcher.
            mEventExceptionsCatcher.UnsetClickEvent(mLinkButton, ButtonLink_Click);
        }

        public interface IUpdateAction
        {
            void Launch();
        }

        private WorkspaceModeNotification(IUpdateAction updateAction, string labelText)
        {
            mUpdateAction = updateAction;

            BuildComponents(labelText);
        }

        void WorkspaceModeNotificationUpdater.IWorkspaceModeNotificationPanel.ShowNotification()
        {
            IsVisible = true;
        }

        void WorkspaceModeNotificationUpdater.IWorkspaceModeNotificationPanel.HideNotification()
        {
            IsVisible = false;
        }
        void ButtonLink_Click(object sender, RoutedEventArgs e)
        {
            mUpdateAction.Launch();
        }

        void BuildComponents(string labelText)
        {
            LinkText linkText = LinkParser.ParseString(labelText);

            // Avalonia TextBlocks do not allow IsHitTestVisible=false
            // So we cannot make them completely transparent to pointer events
            // Instead, we use 3 text blocks to split the text around the link button
            // It is ugly but the only way to support embedded in-line links without 
            // having to depend on 3rd party text controls
            var beforeLinkTextBlock = BuildTextBlock(linkText.PlainText, 0, linkText.LinkPosition);
            beforeLinkTextBlock.Margin = new Avalonia.Thickness(12, TEXT_TOP_MARGIN, TEXT_RIGHT_MARGIN, 0);

            mLinkButton = BuildLinkButton(linkText.PlainText, linkText.LinkAction, linkText.LinkPosition, linkText.LinkLength);
            mLinkButton.Margin = new Avalonia.Thickness(0, TEXT_TOP_MARGIN, TEXT_RIGHT_MARGIN, 0);

            // Example: for plain text of length 40 with the link at 10 and length 6, the text
            // before uses indices 0 to 9 and the link uses 10 to 15. The text after starts at 16
            // with length 24.
            int afterLinkPos = linkText.LinkPosition + linkText.LinkLength;
            var afterLinkTextBlock = BuildTextBlock(linkText.PlainText, afterLinkPos, linkText.PlainText.Length - afterLinkPos);
            afterLinkTextBlock.Margin = new Avalonia.Thickness(0, TEXT_TOP_MARGIN, TEXT_RIGHT_MARGIN, 0);

            Children.Add(beforeLinkTextBlock);
            Children.Add(mLinkButton);
            Children.Add(afterLinkTextBlock);

            Height = HEIGHT;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ApplicationBackgroundYellow);
        }

        /// <summary>
        /// The endIndex argument is passed to Substring as a length, and the caller supplies
        /// LinkLength.
        /// </summary>
        Button BuildLinkButton(string text, string link, int startIndex, int endIndex)
        {
            Button button = Buttons.CreateUnderlineLinkLabel(text.Substring(startIndex, endIndex).Trim());
            button.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.DialogText);
            button.FontWeight = Avalonia.Media.FontWeight.Bold;
            // The click handler does not read Tag; it calls mUpdateAction.Launch.
            button.Tag = link;

            mEventExceptionsCatcher.SetClickEvent(button, ButtonLink_Click);

            return button;
        }

        static TextBlock BuildTextBlock(string text, int startIndex, int length)
        {
            // Trimming removes the spaces around each split point, so the gaps between pieces come
            // from the margins instead.
            TextBlock textBlock = TextBlocks.CreateTextBlock(text.Substring(startIndex, length).Trim());
            textBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.DialogText);
            return textBlock;
        }
    }
}
