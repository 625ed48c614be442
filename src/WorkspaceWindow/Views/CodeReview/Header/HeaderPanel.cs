/*
 * Builds the top bar of a code review window: a refresh button, the review title panel, a status
 * button that opens a StatusPopup flyout, a copy-link button and a help button, with a horizontal
 * separator below them. The click handlers only forward to IHeaderPanelOperations (help, reload,
 * link text) or to the clipboard. The owner pushes review data in afterwards through
 * SetReviewStatus and SetCurrentReviewerStatus. The status button stays disabled until a non-null
 * reviewer status arrives. Dispose must be called to unhook the three click handlers and to
 * dispose the title panel and the popup.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.CM.Common;
using Codice.Client.Common.EventTracking;

using AppUiFramework.Theme;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Header
{
    internal class HeaderPanel : DockPanel
    {
        /// <summary>
        /// BuildComponents must run before mTitlePanel.Initialize, because it is BuildComponents
        /// that creates mTitlePanel. The repository spec is stored first because the link handler
        /// needs it for event tracking.
        /// </summary>
        internal HeaderPanel(
            RepositorySpec repSpec,
            long reviewId,
            int reviewStatusId,
            string reviewTitle,
            Window parent,
            IHeaderPanelOperations headerPanelOperations,
            IStatusPanelOperations statusPanelOperations,
            IRefreshableView codeReviewsViewRefresher)
        {
            mHeaderPanelOperations = headerPanelOperations;
            mRepSpec = repSpec;

            BuildComponents(reviewStatusId, statusPanelOperations);
            mTitlePanel.Initialize(
                repSpec,
                reviewId,
                reviewTitle,
                codeReviewsViewRefresher,
                parent);
        }

        /// <summary>
        /// Exposed so the owner can reach the popup (for example to pass pending-change counts) and
        /// the buttons directly.
        /// </summary>
        internal StatusPopup StatusPopup { get { return mStatusPopup; } }
        internal Button StatusButton { get { return mStatusButton; } }
        internal Button RefreshButton { get { return mRefreshButton; } }

        /// <summary>
        /// A null id leaves the title panel's current status untouched instead of resetting it.
        /// </summary>
        internal void SetReviewStatus(int? reviewStatusId)
        {
            if (reviewStatusId != null)
                mTitlePanel.SetReviewStatus((int)reviewStatusId);
        }

        /// <summary>
        /// The popup only receives a status when one is given, but the button's enabled state
        /// follows the value in both cases. For example, passing null disables the status button
        /// and leaves the popup showing its previous selection.
        /// </summary>
        internal void SetCurrentReviewerStatus(CodeReviewStatus? currentReviewerStatus)
        {
            if (currentReviewerStatus != null)
                mStatusPopup.SetCurrentReviewerStatus((CodeReviewStatus)currentReviewerStatus);

            mStatusButton.IsEnabled = currentReviewerStatus != null;
        }

        /// <summary>
        /// Defers entirely to the title panel, which decides whether closing may go ahead while a
        /// title edit is unsaved.
        /// </summary>
        internal void HandleUnsavedTitle(out bool cancel)
        {
            mTitlePanel.HandleUnsavedTitle(out cancel);
        }

        /// <summary>
        /// Unhooks only the refresh, link and help handlers, because the status button has no click
        /// handler of its own; it opens its flyout instead.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mLinkButton, LinkButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mHelpButton, HelpButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mRefreshButton, RefreshButton_Click, mEventsTranslator);

            mTitlePanel.Dispose();
            mStatusPopup.Dispose();
        }

        void HelpButton_Click(object sender, EventArgs args)
        {
            mHeaderPanelOperations.ShowHelpForCodeReview(true);
        }

        void RefreshButton_Click(object sender, EventArgs args)
        {
            mHeaderPanelOperations.ReloadReview();
        }

        /// <summary>
        /// The clipboard is reached through the top-level window, so it is null while the panel is
        /// not attached to one, and then nothing is copied. The link text comes from the header
        /// operations, not from this panel.
        /// </summary>
        void LinkButton_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, "copy code review plastic link");

            IClipboard clipboard = TopLevel.GetTopLevel(this)?.Clipboard;

            clipboard?.ClearAsync();
            clipboard?.SetTextAsync(mHeaderPanelOperations.GetCodeReviewLink());
        }

        /// <summary>
        /// Sets up every child control and event hookup. It relies on mEventsTranslator, which its
        /// field initializer creates before the constructor body runs.
        /// </summary>
        void BuildComponents(
            int reviewStatusId,
            IStatusPanelOperations statusPanelOperations)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.PrimaryBgr);

            DockPanel headerContainer = new DockPanel
            {
                Margin = new Thickness(4, 10, 10, 10)
            };

            // The tooltip joins the localized label and the shortcut display string, giving a form
            // such as "Refresh (F5)" when the shortcut displays as F5.
            string refreshShortcut = String.Format(
                "{0} ({1})",
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton),
                GetPlasticShortcut.ForRefresh().ToDisplayString());

            mRefreshButton = ControlBuilder.Buttons.CreateFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.IconToolbarReload), refreshShortcut);
            EventExceptionsCatcher.SetClickEvent(
                mRefreshButton, RefreshButton_Click, mEventsTranslator);

            // The title panel is created with the initial status id and receives its remaining
            // data later, in the constructor's Initialize call.
            mTitlePanel = new TitlePanel(reviewStatusId);

            // The returned button and mStatusButton are the same object; CreateStatusButton also
            // stores the popup in mStatusPopup.
            Button statusButton = CreateStatusButton(statusPanelOperations);

            mLinkButton = CreateLinkButton();

            mHelpButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.IconHelp),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpTooltip));

            mHelpButton.Margin = new Thickness(5, 0, 0, 0);

            EventExceptionsCatcher.SetClickEvent(
                mHelpButton, HelpButton_Click, mEventsTranslator);

            DockPanel titleDockPanel = new DockPanel();

            titleDockPanel
                .AddChildren(
                    null,
                    mTitlePanel,
                    null, null, null);

            // The refresh button and the group of status, link and help buttons are placed around
            // titleDockPanel, which holds the title.
            headerContainer
                .AddChildren(
                    null, new Control[] { mRefreshButton },
                    titleDockPanel, new Control[]
                    {
                        statusButton,
                        mLinkButton,
                        mHelpButton
                    },
                    null);

            // The separator goes in after headerContainer, in the last slot of AddChildren.
            this
                .AddChildren(
                    null, null, headerContainer, null,
                    ControlBuilder.Separators.CreateHorizontalSeparator());
        }

        Button CreateLinkButton()
        {
            mLinkButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Link),
                PlasticLocalization.GetString(PlasticLocalization.Name.ReviewCopyLinkButton));

            EventExceptionsCatcher.SetClickEvent(
                mLinkButton, LinkButton_Click, mEventsTranslator);

            return mLinkButton;
        }

        /// <summary>
        /// The popup lives inside a flyout anchored to the button's bottom-left edge and gets the
        /// status operations that carry out a save. The button starts disabled;
        /// SetCurrentReviewerStatus enables it once a reviewer status is known.
        /// </summary>
        Button CreateStatusButton(IStatusPanelOperations statusPanelOperations)
        {
            Flyout flyout = new Flyout();

            flyout.Placement = PlacementMode.BottomEdgeAlignedLeft;
            mStatusPopup = new StatusPopup(flyout, statusPanelOperations);
            flyout.Content = mStatusPopup;

            mStatusButton = ControlBuilder.Buttons.CreatePrimaryFlyoutButton(flyout);

            mStatusButton.Content = PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatus);
            mStatusButton.Margin = ControlBuilder.Margin.DefaultRight;
            mStatusButton.IsEnabled = false;
            mStatusButton.Padding = new Thickness(left: 15, top: 0, right: 0, bottom: 0);

            return mStatusButton;
        }

        Button mRefreshButton;
        TitlePanel mTitlePanel;
        StatusPopup mStatusPopup;
        Button mLinkButton;
        Button mHelpButton;
        Button mStatusButton;

        RepositorySpec mRepSpec;
        IHeaderPanelOperations mHeaderPanelOperations;

        /// <summary>
        /// Created at field initialization so it exists before BuildComponents registers the click
        /// handlers through it, and the same instance is used again in Dispose to unregister them.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
