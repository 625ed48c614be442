/*
 * Builds the header strip shown above a code review or merge request: a refresh button, a title
 * panel, and a row of switch, optional status, copy-link and help buttons. Most state and editing
 * is handed to the TitlePanel, so the status, subtitle and unsaved-title methods here just forward
 * to it. Click handlers go through one EventExceptionsCatcher, and Dispose removes them through
 * that same catcher. The constructor must store the branch before it builds the controls, because
 * the switch button reads it to decide whether to show itself.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.Theme;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.MergeRequest;

using Codice.CM.Common;

using PlasticAvalonia.Ui;


namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Header
{
    /// <summary>
    /// Docked header control. The parent view keeps it and must call Dispose when it closes the
    /// review, so the click handlers are released.
    /// </summary>
    internal class HeaderPanel : DockPanel
    {
        /// <summary>
        /// Exposed so the owning view can reach the refresh and switch buttons directly.
        /// </summary>
        internal Button RefreshButton { get { return mRefreshButton; } }
        internal Button SwitchButton { get { return mSwitchButton; } }

        internal HeaderPanel(
            RepositorySpec repSpec,
            RepObjectInfo repObjectInfo,
            long reviewId,
            bool isMergeRequest,
            MergeRequestStatus mergeRequestStatus,
            string reviewTitle,
            Window parent,
            IHeaderPanelOperations headerPanelOperations,
            StatusPanel statusPanel,
            IRefreshableView codeReviewsViewRefresher,
            IWorkspaceWindow workspaceWindow,
            GuiHelpEvents guiHelpEvents,
            LaunchWindow.IWindowHandler launchWindowHandler,
            PlasticWindow plasticWindow)
        {
            // Set these fields before BuildComponents runs: CreateSwitchButton reads mBranchInfo
            // while the controls are being built.
            mHeaderPanelOperations = headerPanelOperations;
            mRepSpec = repSpec;
            // The reviewed object is stored only if it is a branch; for any other kind of object
            // the cast gives null, and the switch button stays hidden.
            mBranchInfo = repObjectInfo as BranchInfo;
            mLaunchWindowHandler = launchWindowHandler;
            mPlasticWindow = plasticWindow;

            BuildComponents(
                repSpec,
                reviewId,
                isMergeRequest,
                reviewTitle,
                headerPanelOperations,
                codeReviewsViewRefresher,
                workspaceWindow,
                parent,
                statusPanel,
                guiHelpEvents,
                out mRefreshButton,
                out mTitlePanel,
                out mLinkButton,
                out mHelpButton,
                out mSwitchButton);

            // Must come after BuildComponents, because mTitlePanel is only assigned through its
            // out parameter.
            SetMergeRequestStatus(isMergeRequest, mergeRequestStatus);
        }

        /// <summary>
        /// A null id leaves the shown status unchanged; otherwise the number is cast straight to
        /// CodeReviewStatus and passed on to the title panel.
        /// </summary>
        internal void SetReviewStatus(int? reviewStatusId)
        {
            if (reviewStatusId == null)
                return;

            mTitlePanel.SetReviewStatus((CodeReviewStatus)reviewStatusId);
        }

        internal void SetMergeRequestStatus(bool isMergeRequest, MergeRequestStatus status)
        {
            mTitlePanel.SetMergeRequestStatus(isMergeRequest, status);
        }

        internal void SetSubtitle(
            string leadingText,
            long sourceBranchId,
            System.Collections.Generic.List<BranchInfo> destinationBranches,
            long selectedDestinationBranchId,
            bool isDestinationEditable)
        {
            mTitlePanel.SetSubtitle(
                leadingText,
                sourceBranchId,
                destinationBranches,
                selectedDestinationBranchId,
                isDestinationEditable);
        }

        /// <summary>
        /// The title panel decides whether an edited, unsaved title should stop the caller; cancel
        /// comes back true when it should.
        /// </summary>
        internal void HandleUnsavedTitle(out bool cancel)
        {
            mTitlePanel.HandleUnsavedTitle(out cancel);
        }

        /// <summary>
        /// Removes the four handlers registered in CreateContentPanel and its button helpers, then
        /// disposes the title panel.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mLinkButton, LinkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mHelpButton, HelpButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSwitchButton, SwitchButton_Click);

            mTitlePanel.Dispose();
        }

        void RefreshButton_Click(object sender, System.EventArgs args)
        {
            mHeaderPanelOperations.ReloadReview();
        }

        /// <summary>
        /// This button is visible only when mBranchInfo is not null, so the branch name used in the
        /// question is expected to exist here.
        /// </summary>
        void SwitchButton_Click(object sender, System.EventArgs args)
        {
            if (!GuiMessage.ShowQuestion(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewSwitchTitle),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CodeReviewSwitchMessage, mBranchInfo.Name),
                    PlasticLocalization.GetString(PlasticLocalization.Name.YesButton)))
            {
                // The user declined, so nothing is tracked or opened.
                return;
            }

            TrackFeatureUseEvent.For(mRepSpec, "switch from merge request");

            // Opens a workspace for the review's branch, or creates one, in the same repository.
            OpenOrCreateWorkspace.ForRepositoryOnBranch(
                mRepSpec, mPlasticWindow, mLaunchWindowHandler, mBranchInfo, null);
        }

        void LinkButton_Click(object sender, System.EventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, "copy code review plastic link");

            // GetTopLevel gives null when the panel is not attached to a window; then the
            // null-conditional calls below do nothing and no link is copied.
            var clipboard = Avalonia.Controls.TopLevel.GetTopLevel(this)?.Clipboard;

            clipboard?.ClearAsync();
            clipboard?.SetTextAsync(mHeaderPanelOperations.GetCodeReviewLink());
        }

        void HelpButton_Click(object sender, System.EventArgs args)
        {
            mHeaderPanelOperations.ShowHelpForCodeReview(true);
        }

        /// <summary>
        /// Paints the toolbar background and fills this panel with the content panel plus a
        /// horizontal separator. The out parameters pass the created controls back so the
        /// constructor can keep them in its readonly fields.
        /// </summary>
        void BuildComponents(
            RepositorySpec repSpec,
            long reviewId,
            bool isMergeRequest,
            string reviewTitle,
            IHeaderPanelOperations headerPanelOperations,
            IRefreshableView codeReviewView,
            IWorkspaceWindow workspaceWindow,
            Window parentWindow,
            StatusPanel statusPanel,
            GuiHelpEvents guiHelpEvents,
            out Button refreshButton,
            out TitlePanel titlePanel,
            out Button linkButton,
            out Button helpButton,
            out Button switchButton)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ViewToolbarBackgroundBrush);

            this.AddChildren(null, null, CreateContentPanel(
                repSpec, reviewId, isMergeRequest, reviewTitle, headerPanelOperations, codeReviewView,
                workspaceWindow, parentWindow, statusPanel, guiHelpEvents,
                out refreshButton, out titlePanel, out linkButton, out helpButton, out switchButton),
                null,
                ControlBuilder.Separators.CreateHorizontalSeparator());
        }

        /// <summary>
        /// Lays out the header row: the refresh button goes in the slot before the title panel, and
        /// the other buttons in the slot after it. Left to right, the trailing buttons run switch,
        /// status (only when a StatusPanel is given), copy link, help.
        /// </summary>
        Panel CreateContentPanel(
            RepositorySpec repSpec,
            long reviewId,
            bool isMergeRequest,
            string reviewTitle,
            IHeaderPanelOperations headerPanelOperations,
            IRefreshableView codeReviewView,
            IWorkspaceWindow workspaceWindow,
            Window parentWindow,
            StatusPanel statusPanel,
            GuiHelpEvents guiHelpEvents,
            out Button refreshButton,
            out TitlePanel titlePanel,
            out Button linkButton,
            out Button helpButton,
            out Button switchButton)
        {
            var headerPanel = new DockPanel();
            headerPanel.Margin = new Avalonia.Thickness(5, 0);

            // The tooltip joins the localized label and the refresh shortcut as "label
            // (shortcut)".
            refreshButton = ControlBuilder.Buttons.CreateFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionRefresh),
                string.Format(
                    "{0} ({1})",
                    PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton),
                    Ui.GetPlasticShortcut.ForRefresh().ToDisplayString()));
            mEventExceptionsCatcher.SetClickEvent(refreshButton, RefreshButton_Click);
            refreshButton.Margin = new Avalonia.Thickness(0, 10);

            titlePanel = new TitlePanel(
                repSpec, reviewId, isMergeRequest, reviewTitle,
                headerPanelOperations, codeReviewView, workspaceWindow, parentWindow, guiHelpEvents);

            switchButton = CreateSwitchButton();
            linkButton = CreateLinkButton();
            helpButton = CreateHelpButton();

            var buttonsCollection = new System.Collections.Generic.List<Control>();
            buttonsCollection.Add(switchButton);
            if (statusPanel != null)
            {
                // The status button gets the same margin as its neighbours, so the row stays
                // evenly spaced.
                statusPanel.Button.Margin = new Avalonia.Thickness(5, 10, 0, 10);
                buttonsCollection.Add(statusPanel.Button);
            }
            buttonsCollection.Add(linkButton);
            buttonsCollection.Add(helpButton);

            headerPanel.AddChildren<Control>(
                null, new Control[] { refreshButton }, titlePanel, buttonsCollection.ToArray(), null);

            return headerPanel;
        }

        Button CreateSwitchButton()
        {
            Button button = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewSwitch));
            button.Margin = new Avalonia.Thickness(5, 10, 0, 10);
            // Hidden when the reviewed object is not a branch, since switching needs a branch to
            // open.
            button.IsVisible = mBranchInfo != null;
            mEventExceptionsCatcher.SetClickEvent(button, SwitchButton_Click);
            return button;
        }

        Button CreateLinkButton()
        {
            Button button = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Link),
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyLinkToClipboard),
                18);
            button.Margin = new Avalonia.Thickness(5, 10, 0, 10);
            mEventExceptionsCatcher.SetClickEvent(button, LinkButton_Click);
            return button;
        }

        Button CreateHelpButton()
        {
            Button button = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ToolbarHelp),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpButton),
                18);

            button.Margin = new Avalonia.Thickness(5, 10);
            mEventExceptionsCatcher.SetClickEvent(button, HelpButton_Click);
            return button;
        }

        readonly Button mRefreshButton;
        readonly TitlePanel mTitlePanel;
        readonly Button mLinkButton;
        readonly Button mHelpButton;
        readonly Button mSwitchButton;

        readonly PlasticGui.WorkspaceWindow.MergeRequest.IHeaderPanelOperations mHeaderPanelOperations;
        readonly Codice.CM.Common.RepositorySpec mRepSpec;
        readonly BranchInfo mBranchInfo;
        readonly LaunchWindow.IWindowHandler mLaunchWindowHandler;
        readonly PlasticWindow mPlasticWindow;

        /// <summary>
        /// Single catcher for every click handler in this panel; Dispose needs this same instance
        /// to remove them.
        /// </summary>
        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher = new AppUiFramework.Exceptions.EventExceptionsCatcher();
    }
}
