/*
 * Shows a license notice strip for a workspace and keeps it hidden until there is something to
 * show. The constructor builds an icon, a content panel and a close button, then registers itself
 * with a LicenseUpdater and starts it. Each Update call classifies the license data, decides
 * whether the notice should be replaced, swaps in a new content control from LicenseDataClassifier
 * and shows the strip. That control is given this object as its INotificationControl, the
 * interface that hides the strip or sets its background and close-button visibility by level. A
 * user's close is remembered so the same notice is not reshown, except when the license expires
 * tomorrow.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;

using Codice.CM.Common;
using Codice.LogWrapper;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow.License;
using PlasticAvalonia.WorkspaceWindow.License;

using Images = AppUiFramework.ControlBuilder.Images;
using Buttons = AppUiFramework.ControlBuilder.Buttons;
using TextBlocks = AppUiFramework.ControlBuilder.TextBlocks;

namespace PlasticAvalonia.WorkspaceWindow
{
    internal class WorkspaceLicenseNotification :
        DockPanel,
        LicenseUpdater.ILicenseListener,
        WorkspaceLicenseNotification.INotificationControl
    {
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// The updater is created and started only after BuildComponents, because Update and
        /// UpdateNotificationLevel use mNotificationPanel and mCloseButton.
        /// </summary>
        internal WorkspaceLicenseNotification(
            Window window,
            WorkspaceInfo wkInfo)
        {
            mWindow = window;

            Height = HEIGHT;
            // The strip starts hidden and becomes visible only when Update produces a non-null
            // content control.
            IsVisible = false;

            BuildComponents();

            mLicenseUpdater = new LicenseUpdater(wkInfo);
            mLicenseUpdater.AddListener(this);
            mLicenseUpdater.Start();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCloseButton, CloseButton_Click);

            // Each replacement in UpdateLicenseNotificationControl disposes the previous content
            // control, so only the current one remains to dispose here.
            mLicenseUpdater.Dispose();
            (mLicenseNotificationControl as IDisposable)?.Dispose();
        }

        #region LicenseUpdater.ILicenseListener

        void LicenseUpdater.ILicenseListener.Update(
            LicenseData licenseData,
            string server)
        {
            LicenseDataClassifier.LicenseNotification newLicenseNotification =
                LicenseDataClassifier.GetLicenseNotification(licenseData);

            // Returns early only when the user already closed a notice of the same classification
            // and the license is not expiring tomorrow.
            if (!ShouldUpdateLicenseNotification(licenseData, newLicenseNotification))
                return;

            // The close flag is reset so that a later close applies to this new notice.
            mUserRequestCloseNotification = false;
            mLicenseNotification = newLicenseNotification;

            UpdateLicenseNotificationControl(licenseData, server);
            ShowLicenseNotificationControl(mLicenseNotificationControl);
        }

        #endregion

        internal Panel NotificationPanel { get { return mNotificationPanel; } }

        void INotificationControl.Hide()
        {
            IsVisible = false;
        }

        void INotificationControl.UpdateNotificationLevel(
            NotificationLevel level)
        {
            // Info and Warning keep the close button, while Error hides it so the user cannot
            // dismiss the strip.
            switch (level)
            {
                case NotificationLevel.Info:
                    Background = ThemeBrushes.GetBrush(
                        ThemeBrushes.Name.ApplicationBackgroundPrimary);
                    mCloseButton.IsVisible = true;
                    break;
                case NotificationLevel.Warning:
                    Background = ThemeBrushes.GetBrush(
                        ThemeBrushes.Name.ApplicationBackgroundSecondary);
                    mCloseButton.IsVisible = true;
                    break;
                case NotificationLevel.Error:
                    Background = ThemeBrushes.GetBrush(
                        ThemeBrushes.Name.ApplicationBackgroundError);
                    mCloseButton.IsVisible = false;
                    break;
            }
        }

        internal interface INotificationControl
        {
            void Hide();
            void UpdateNotificationLevel(NotificationLevel level);
        }

        internal enum NotificationLevel
        {
            Info,
            Warning,
            Error
        }

        void ShowLicenseNotificationControl(Control control)
        {
            // A null control means there is no notice: the strip is hidden, and the panel keeps
            // its old children without clearing them.
            if (control == null)
            {
                IsVisible = false;
                return;
            }

            mNotificationPanel.Children.Clear();
            mNotificationPanel.Children.Add(control);

            IsVisible = true;
        }

        bool ShouldUpdateLicenseNotification(
            LicenseData licenseData,
            LicenseDataClassifier.LicenseNotification licenseNotification)
        {
            // Example: the user closes a Warning notice and the next Update classifies the data as
            // Warning again, so this returns false and the strip stays hidden. If the
            // classification changes, or the license expires tomorrow, it returns true and the
            // notice is shown again.
            if (AllowUserToCloseNotification(licenseData) &&
                mUserRequestCloseNotification &&
                licenseNotification == mLicenseNotification)
                return false;

            return true;
        }

        void UpdateLicenseNotificationControl(
            LicenseData licenseData,
            string server)
        {
            Control newLicenseControl =
                LicenseDataClassifier.GetLicenseNotificationControl(
                    licenseData, mWindow, this, server);

            // The old control is disposed only after the new one has been obtained, and the new
            // one appears on screen only when ShowLicenseNotificationControl adds it to the panel.
            IDisposable disposable = mLicenseNotificationControl as IDisposable;
            if (disposable != null)
                disposable.Dispose();

            mLicenseNotificationControl = newLicenseControl;
        }

        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            IsVisible = false;
            // ShouldUpdateLicenseNotification reads this flag to keep the same notice closed.
            mUserRequestCloseNotification = true;
        }

        void BuildComponents()
        {
            Avalonia.Controls.Image iconImage = Images.CreateImage(
                PlasticImages.GetImage(
                    PlasticImages.Name.ImportantNotification,
                    ThemeBrushes.Name.DialogText),
                ICON_SIZE);
            iconImage.Margin = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal;

            mNotificationPanel = new Panel();

            mCloseButton = Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(
                    PlasticImages.Name.ActionClose,
                    ThemeBrushes.Name.DialogText),
                PlasticLocalization.GetString(PlasticLocalization.Name.CommentCloseButton));
            mCloseButton.Margin = new Avalonia.Thickness(0, 0, 5, 0);

            mEventExceptionsCatcher.SetClickEvent(
                mCloseButton, CloseButton_Click);

            this.AddChildren(
                null,
                iconImage,
                mNotificationPanel,
                mCloseButton,
                null);
        }

        static bool AllowUserToCloseNotification(LicenseData licenseData)
        {
            // A null licenseData makes the comparison false, so the notice can be closed.
            if (licenseData?.IsExpiringTomorrow() == true)
                return false;

            return true;
        }

        Button mCloseButton;
        Panel mNotificationPanel;
        Control mLicenseNotificationControl;
        /// <summary>
        /// Holds the last classification shown, which is compared with each new one to detect a
        /// change.
        /// </summary>
        LicenseDataClassifier.LicenseNotification mLicenseNotification;
        bool mUserRequestCloseNotification;

        readonly Window mWindow;
        readonly LicenseUpdater mLicenseUpdater;

        const int HEIGHT = 32;
        const int ICON_SIZE = 20;
    }
}
