/*
 * Shows a notice that a checkin created a changeset, with a link that opens that changeset's
 * differences and a button that copies a link to them. The constructor keeps the workspace,
 * repository and updater objects only to pass them on when the link is clicked, and it builds the
 * controls at once. Both buttons get their click handlers through a catcher owned by this control,
 * and Dispose removes them.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    /// <summary>
    /// The notice after a checkin: a link to the differences of the created changeset and a
    /// button that copies a link to them.
    /// </summary>
    internal class CheckinNotification : Border
    {
        internal CheckinNotification(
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

            // Runs after the fields are set because the link label text uses mCreatedChangesetId.
            // The catcher is a field initializer, so it already exists at this point.
            BuildComponents();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOpenChangesetButton, OpenChangesetButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCopyToClipboardButton, CopyToClipboardButton_Click);
        }

        void OpenChangesetButton_Click(object sender, RoutedEventArgs e)
        {
            // The feature use is tracked first. Then the changeset's differences open in a diff
            // window, using the same context objects this notice received.
            TrackFeatureUseEvent.For(mRepSpec, "open changeset from checkin notification link");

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

        void CopyToClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, "copy checkin notification link");

            // The clipboard is reached through the top level that contains this control. While the
            // notice is not attached to one, clipboard is null and the click copies nothing.
            IClipboard clipboard = TopLevel.GetTopLevel(this)?.Clipboard;

            // The link is built from the repository and the created changeset id, not from the
            // label text.
            clipboard?.SetTextAsync(
                GetDiffPlasticLink.FromChangesetId(mRepSpec, mCreatedChangesetId));
        }

        void BuildComponents()
        {
            Panel panel = Notifications.CreateContainerPanel();

            // The label reads as the lowercased localized word for changeset followed by the id.
            // For example, an id of 1234 gives changeset 1234.
            mOpenChangesetButton = Notifications.CreateLinkLabel(string.Format("{0} {1}",
                PlasticLocalization.GetString(PlasticLocalization.Name.Changeset).ToLower(),
                mCreatedChangesetId));
            mEventExceptionsCatcher.SetClickEvent(mOpenChangesetButton, OpenChangesetButton_Click);

            mCopyToClipboardButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.CopyToClipboard),
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyToClipboard),
                18);
            mEventExceptionsCatcher.SetClickEvent(mCopyToClipboardButton, CopyToClipboardButton_Click);

            // Children are added in display order: info icon, created message, changeset link,
            // copy button.
            panel.Children.Add(Notifications.CreateIcon(Notifications.IconType.Info));
            panel.Children.Add(Notifications.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinCreatedNotification)));
            panel.Children.Add(mOpenChangesetButton);
            panel.Children.Add(mCopyToClipboardButton);

            Child = panel;
        }

        Button mOpenChangesetButton;
        Button mCopyToClipboardButton;

        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IRefreshView mRefreshView;
        readonly long mCreatedChangesetId;

        /// <summary>
        /// Owned by this notice, so only this class's Dispose removes the handlers it adds.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
