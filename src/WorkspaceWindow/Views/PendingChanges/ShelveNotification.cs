using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input.Platform;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    /// <summary>
    /// Represents a UI element that displays a notification about shelved changes, including a 
    /// link to open the shelve and a button to copy the link to the clipboard.
    /// </summary>
    internal class ShelveNotification : Border
    {
        #region Interface

        /// <summary>
        /// Initializes a new instance of the <see cref="ShelveNotification"/> class.
        /// </summary>
        /// <param name="wkInfo">The workspace information.</param>
        /// <param name="repSpec">The repository specification.</param>
        /// <param name="registerDiffWindows">The diff windows registry.</param>
        /// <param name="pendingChangesUpdater">The updater for pending changes.</param>
        /// <param name="incomingChangesUpdater">The updater for incoming changes.</param>
        /// <param name="shelvedChangesUpdater">The updater for shelved changes.</param>
        /// <param name="workspaceWindow">The workspace window.</param>
        /// <param name="refreshView">The view capable of refreshing its content.</param>
        /// <param name="createdChangesetId">The ID of the newly created changeset.</param>
        internal ShelveNotification(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            long createdChangesetId)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mRegisterDiffWindows = registerDiffWindows;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;
            mRefreshView = refreshView;
            mCreatedChangesetId = createdChangesetId;

            // The buttons are created here and handed back through out parameters so the readonly
            // fields can only be assigned in the constructor.
            BuildComponents(
                createdChangesetId,
                out mOpenShelveButton,
                out mCopyToClipboardButton);
        }

        /// <summary>
        /// Disposes the resources used by the ShelveNotification.
        /// </summary>
        internal void Dispose()
        {
            // Click handlers were attached through the exceptions catcher, so they must be
            // detached through the same instance; both buttons always exist once the constructor
            // has run.
            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenShelveButton, OpenShelveButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyToClipboardButton, CopyToClipboardButton_Click);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Builds the components of the shelve notification.
        /// </summary>
        /// <param name="createdChangesetId">The ID of the newly created changeset.</param>
        /// <param name="openShelveButton">The button to open the shelve.</param>
        /// <param name="copyToClipboardButton">The button to copy the link to the clipboard.</param>
        void BuildComponents(
            long createdChangesetId,
            out Button openShelveButton,
            out Button copyToClipboardButton)
        {
            Panel panel = Notifications.CreateContainerPanel();

            // The copy button is built before the message, but it is added to the panel last so it
            // shows at the end: icon, message, then button.
            BuildCopyToClipboardButton(out copyToClipboardButton);

            panel.Children.Add(
                Notifications.CreateIcon(
                    Notifications.IconType.Info));
            panel.Children.Add(
                BuildMessage(
                    createdChangesetId,
                    out openShelveButton));
            panel.Children.Add(copyToClipboardButton);

            Child = panel;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Event handler for the open shelve button click event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        void OpenShelveButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(
                mRepSpec,
                "open shelve from notification link");

            // Opens the diff for the stored changeset id, not the displayed one; the label shows
            // its absolute value.
            NotificationOperations.ShowDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                mRefreshView,
                mCreatedChangesetId);
        }

        /// <summary>
        /// Event handler for the copy to clipboard button click event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        void CopyToClipboardButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(
                mRepSpec,
                "copy shelve notification link");

            // The notification may not be attached to a visual tree yet; with no top level,
            // clicking copies nothing and raises no error.
            IClipboard clipboard = TopLevel.GetTopLevel(this)?.Clipboard;

            // Neither call is awaited. The two run in order on the UI thread, but any failure in
            // either is not observed here.
            clipboard?.ClearAsync();

            clipboard?.SetTextAsync(
                GetDiffPlasticLink.FromChangesetId(
                    mRepSpec, mCreatedChangesetId));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds the message component of the shelve notification.
        /// </summary>
        /// <param name="createdChangesetId">The ID of the created changeset.</param>
        /// <param name="openShelveButton">The button to open the shelve.</param>
        /// <returns>The message component of the shelve notification.</returns>
        Panel BuildMessage(
            long createdChangesetId,
            out Button openShelveButton)
        {
            // The localized text is read with an empty argument and trailing space removed, so the
            // shelve link can follow it as a separate control.
            var strShelvedSuccessfully = PlasticLocalization.GetString(
                PlasticLocalization.Name.ShelveCreatedNotification, string.Empty).TrimEnd();
            // Shelve ids may be negative, so the absolute value is shown, for example id -42
            // displays as "shelve 42".
            var strShelve = string.Format("{0} {1}",
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.Shelve).ToLower(),
                    Math.Abs(createdChangesetId));
            var strDot = ".";

            openShelveButton = Notifications
                .CreateLinkLabel(
                    strShelve);

            // The right margin is zeroed so the trailing dot sits right against the link text.
            openShelveButton.Margin = new Thickness(
                openShelveButton.Margin.Left,
                openShelveButton.Margin.Top,
                0,
                openShelveButton.Margin.Bottom);

            mEventExceptionsCatcher.SetClickEvent(
                openShelveButton, OpenShelveButton_Click);

            return new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    Notifications.CreateTextBlock(strShelvedSuccessfully),
                    openShelveButton,
                    Notifications.CreateTextBlock(strDot)
                }
            };
        }

        /// <summary>
        /// Builds the "copy to clipboard" button for the shelve notification.
        /// </summary>
        /// <param name="copyToClipboardButton">The button to copy the link to the clipboard.</param>
                void BuildCopyToClipboardButton(out Button copyToClipboardButton)
        {
            // 18 is passed as the button size for the icon button.
            copyToClipboardButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.CopyToClipboard), 
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CopyToClipboard),
                18);

            mEventExceptionsCatcher.SetClickEvent(
                copyToClipboardButton, CopyToClipboardButton_Click);
        }

        #endregion

        #region Private fields

        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IRefreshView mRefreshView;
        readonly long mCreatedChangesetId;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        readonly Button mOpenShelveButton;
        readonly Button mCopyToClipboardButton;

        #endregion
    }
}
