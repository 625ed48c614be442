/*
 * Shows the localized license-expired message in a wrap panel as three pieces: the text before the
 * link, an underlined bold link button, and the text after it. Clicking the link opens the link
 * action, which is stored in the button's Tag. Building the panel also raises the host
 * notification to Error level. Dispose removes the click handler that was registered through the
 * EventExceptionsCatcher.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Utils;
using PlasticGui;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.License.Notification
{
    internal class ExpiredLicenseNotificationPanel : WrapPanel, IDisposable
    {
        /// <summary>
        /// Replaced by the button created in BuildComponents. Dispose unhooks the handler from
        /// whatever button this field holds at that time, so the click handler must stay attached
        /// to this field's button.
        /// </summary>
        Button mLinkButton = new();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
        const int TEXT_RIGHT_MARGIN = 3;
        public ExpiredLicenseNotificationPanel(WorkspaceLicenseNotification.INotificationControl notificationControl)
        {
            BuildComponents(notificationControl);
            VerticalAlignment = VerticalAlignment.Center;
            Margin = new(0, 2, 0, 0);
        }

        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mLinkButton, LinkLabel_LinkClicked);
        }

        void LinkLabel_LinkClicked(object sender, RoutedEventArgs e)
        {
            // The Tag holds the LinkAction set during the build. The as cast yields null if the
            // Tag is not a string.
            OpenBrowser.TryOpen(mLinkButton.Tag as string);
        }

        void BuildComponents(WorkspaceLicenseNotification.INotificationControl notificationControl)
        {
            // The parser gives the plain text together with the link's start index and length, and
            // the three substrings below are cut from those values.
            LinkText notification = LinkParser.ParseString(
                PlasticLocalization.GetString(PlasticLocalization.Name.LicenseHasExpired));

            TextBlock firstText = ControlBuilder.TextBlocks.CreateTextBlock(
                notification.PlainText.Substring(0, notification.LinkPosition).Trim());
            firstText.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextColor);
            firstText.Margin = new Avalonia.Thickness(0, 0, TEXT_RIGHT_MARGIN, 0);

            mLinkButton = ControlBuilder.Buttons.CreateUnderlineLinkLabel(
                notification.PlainText.Substring(notification.LinkPosition, notification.LinkLength).Trim());
            mLinkButton.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextColor);
            mLinkButton.FontWeight = Avalonia.Media.FontWeight.Bold;
            mLinkButton.Tag = notification.LinkAction;
            mLinkButton.Margin = new Avalonia.Thickness(0, 0, TEXT_RIGHT_MARGIN, 0);

            mEventExceptionsCatcher.SetClickEvent(mLinkButton, LinkLabel_LinkClicked);

            // The index just past the link starts the trailing text. For example, with PlainText
            // "ab LINK cd" (length 10), LinkPosition 3 and LinkLength 4, the index is 7 and
            // Substring(7, 3) gives " cd", trimmed to "cd".
            int secondTextIndex = notification.LinkPosition + notification.LinkLength;
            TextBlock secondText = ControlBuilder.TextBlocks.CreateTextBlock(
                notification.PlainText.Substring(secondTextIndex, notification.PlainText.Length - secondTextIndex).Trim());
            secondText.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextColor);

            Children.Add(firstText);
            Children.Add(mLinkButton);
            Children.Add(secondText);

            // An expired license is always shown at Error level.
            notificationControl.UpdateNotificationLevel(
                WorkspaceLicenseNotification.NotificationLevel.Error);
        }
    }
}
