/*
 * Shows the extended-trial countdown in a wrap panel with the same three-part layout: the text
 * before the link, an underlined link button, and the text after it. The remaining day count picks
 * both the localized message and the notification level. The level moves from Info to Warning to
 * Error as the expiry gets closer. The link action is kept in the button's Tag and opened on
 * click. Dispose unhooks the click handler registered through the EventExceptionsCatcher.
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
    internal class ExtendedTrialNotificationPanel : WrapPanel, IDisposable
    {
        /// <summary>
        /// Reassigned in BuildComponents. Dispose unsets the handler on whichever button this field
        /// holds at that moment.
        /// </summary>
        Button mLinkButton = new();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
        const int TEXT_RIGHT_MARGIN = 3;
        /// <summary>
        /// Day thresholds used by GetLevel. Each comparison is strictly greater than, so exactly 5
        /// days counts as Error and exactly 10 days counts as Warning.
        /// </summary>
        const int DAYS_FOR_WARNING = 5;
        const int DAYS_FOR_INFO = 10;
        public ExtendedTrialNotificationPanel(
            WorkspaceLicenseNotification.INotificationControl notificationControl,
            int remainingDays)
        {
            BuildComponents(notificationControl, remainingDays);
            VerticalAlignment = VerticalAlignment.Center;
            Margin = new(0, 2, 0, 0);
        }

        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mLinkButton, LinkLabel_LinkClicked);
        }

        void LinkLabel_LinkClicked(object sender, RoutedEventArgs e)
        {
            // The Tag carries the parsed LinkAction. If it is not a string, the cast passes null.
            OpenBrowser.TryOpen(mLinkButton.Tag as string);
        }

        void BuildComponents(
            WorkspaceLicenseNotification.INotificationControl notificationControl,
            int remainingDays)
        {
            // The message text depends on the day count, and the parsed link position and length
            // drive the substring splits below.
            LinkText notification = LinkParser.ParseString(
                GetLinkLabelText(remainingDays));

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

            // The trailing text starts right after the link and runs to the end of the plain text,
            // so LinkPosition plus LinkLength must not exceed the text length.
            int secondTextIndex = notification.LinkPosition + notification.LinkLength;
            TextBlock secondText = ControlBuilder.TextBlocks.CreateTextBlock(
                notification.PlainText.Substring(secondTextIndex, notification.PlainText.Length - secondTextIndex).Trim());
            secondText.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextColor);

            Children.Add(firstText);
            Children.Add(mLinkButton);
            Children.Add(secondText);

            // The level is set after the children are added and comes only from remainingDays, not
            // from the message text.
            notificationControl.UpdateNotificationLevel(GetLevel(remainingDays));
        }

        /// <summary>
        /// Zero days selects the expired message and one day selects the tomorrow message. Any
        /// other value, including a negative one, is formatted into the X-days message.
        /// </summary>
        static string GetLinkLabelText(int remainingDays)
        {
            if (remainingDays == 0)
                return PlasticLocalization.GetString(PlasticLocalization.Name.TrialLicenseExpired);

            if (remainingDays == 1)
                return PlasticLocalization.GetString(PlasticLocalization.Name.TrialLicenseExpiresTomorrow);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.TrialLicenseExpiresInXDays, remainingDays);
        }

        /// <summary>
        /// For example, 12 days gives Info, 10 and 6 give Warning, and 5, 0 or a negative count
        /// give Error.
        /// </summary>
        static WorkspaceLicenseNotification.NotificationLevel GetLevel(int remainingDays)
        {
            if (remainingDays > DAYS_FOR_INFO)
                return WorkspaceLicenseNotification.NotificationLevel.Info;

            if (remainingDays > DAYS_FOR_WARNING)
                return WorkspaceLicenseNotification.NotificationLevel.Warning;

            return WorkspaceLicenseNotification.NotificationLevel.Error;
        }
    }
}
