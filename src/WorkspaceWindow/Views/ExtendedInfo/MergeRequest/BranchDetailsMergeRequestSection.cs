/*
 * Shows the merge requests that the shared AsyncMergeRequestLoader holds for the selected branch,
 * and otherwise an empty state with a New merge request button and a loading or error line.
 * UpdateSelectedBranch and Clear set mCurrentBranch and call RefreshVisualState. That method reads
 * the loader's state and either shows the list or shows progress and asks the loader to fetch that
 * branch. When the loader raises its loaded or failed event, the same refresh is posted to the UI
 * thread and runs again. The button opens the creation dialog and then runs CreateMergeRequest
 * with the stored workspace and repository. Dispose must be called to detach the loader events and
 * the click handler.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using Avalonia.Threading;

using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.MergeRequest
{
    internal class BranchDetailsMergeRequestSection : Border
    {
        internal MergeRequestInfoView InfoView => mInfoView;
        internal Panel EmptyStatePanel => mEmptyStatePanel;
        internal TextBlock EmptyStateMessage => mEmptyStateMessage;
        internal Button NewMergeRequestButton => mNewMergeRequestButton;
        internal ValidationArea LoadingArea => mLoadingArea;

        /// <summary>
        /// Stores the dependencies, builds the controls and subscribes to the loader; the fields
        /// read by the click handler and RefreshVisualState must be set before any event can
        /// arrive.
        /// </summary>
        internal BranchDetailsMergeRequestSection(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            PlasticWindow window,
            GuiHelpEvents guiHelpEvents,
            IProgressControls progressControls,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            AsyncMergeRequestLoader asyncMergeRequestLoader)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mWindow = window;
            mGuiHelpEvents = guiHelpEvents;
            mProgressControls = progressControls;
            mMergeRequestWindowLauncher = mergeRequestWindowLauncher;
            mAsyncMergeRequestLoader = asyncMergeRequestLoader;

            BuildComponents(
                wkInfo,
                repSpec,
                mergeRequestWindowLauncher,
                out mInfoView,
                out mEmptyStatePanel,
                out mEmptyStateMessage,
                out mNewMergeRequestButton,
                out mLoadingArea);

            // Success and failure share one handler because RefreshVisualState works out from the
            // loader's own state what to show.
            mAsyncMergeRequestLoader.MergeRequestsLoaded += MergeRequestsLoadFinished;
            mAsyncMergeRequestLoader.MergeRequestsLoadFailed += MergeRequestsLoadFinished;
        }

        /// <summary>
        /// Only replaces the spec passed to the creation dialog and CreateMergeRequest; the info
        /// view keeps the spec it was built with, and nothing is redrawn.
        /// </summary>
        internal void UpdateRepositorySpec(Codice.CM.Common.RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        /// <summary>
        /// For a branch the loader has not loaded yet, the refresh shows progress and requests a
        /// load.
        /// </summary>
        internal void UpdateSelectedBranch(BranchInfo branchInfo)
        {
            mCurrentBranch = branchInfo;
            RefreshVisualState();
        }

        /// <summary>
        /// With no branch, RefreshVisualState shows the empty panel with its message hidden, so
        /// only the button row remains.
        /// </summary>
        internal void Clear()
        {
            mCurrentBranch = null;
            RefreshVisualState();
        }

        /// <summary>
        /// Undoes the constructor's subscriptions and the click registration made in
        /// BuildComponents; otherwise the loader keeps a reference to this section and keeps
        /// posting refreshes to it.
        /// </summary>
        internal void Dispose()
        {
            mAsyncMergeRequestLoader.MergeRequestsLoaded -= MergeRequestsLoadFinished;
            mAsyncMergeRequestLoader.MergeRequestsLoadFailed -= MergeRequestsLoadFinished;

            mEventExceptionsCatcher.UnsetClickEvent(mNewMergeRequestButton, NewMergeRequestButton_Click);
            mInfoView.Dispose();
        }

        /// <summary>
        /// Posting to Dispatcher.UIThread runs the refresh on the UI thread whatever thread raises
        /// the loader event, since the refresh touches controls.
        /// </summary>
        void MergeRequestsLoadFinished()
        {
            Dispatcher.UIThread.Post(RefreshVisualState);
        }

        /// <summary>
        /// Chooses among three cases: no branch, a loaded branch, or a branch still to load.
        /// mDisplayedBranchId records which branch's list is on screen, or -1 for none.
        /// </summary>
        void RefreshVisualState()
        {
            if (mCurrentBranch == null)
            {
                mDisplayedBranchId = -1;
                HideLoading();
                SetEmptyState(false);
                return;
            }

            // A loaded branch shows its result, which may be an empty list.
            if (mAsyncMergeRequestLoader.IsLoaded(mCurrentBranch.Id))
            {
                mDisplayedBranchId = mCurrentBranch.Id;
                HideLoading();
                ShowMergeRequests(mAsyncMergeRequestLoader.GetMergeRequests(mCurrentBranch.Id));
                return;
            }

            // If a different branch's list is on screen, for example branch 12's while branch 15
            // loads, it is replaced by the bare empty panel. A reload of the same branch keeps its
            // list visible beside the progress line.
            if (mDisplayedBranchId != mCurrentBranch.Id)
            {
                mDisplayedBranchId = -1;
                SetEmptyState(false);
            }

            // LoadErrorMessage is read without a branch id. While it is non-null, the error is
            // shown and no request is made from here, even after the selected branch changes.
            string loadError = mAsyncMergeRequestLoader.LoadErrorMessage;

            if (loadError != null)
                ShowLoadError(loadError);
            else
            {
                ShowLoading();
                // When the load ends, MergeRequestsLoadFinished calls this method again, and it
                // then takes the IsLoaded path or the error path.
                mAsyncMergeRequestLoader.RequestMergeRequestsForBranch(mCurrentBranch.Id);
            }
        }

        /// <summary>
        /// An empty list shows the empty panel with its message. Otherwise the info view replaces
        /// the empty panel, which also hides the New merge request button because the button lives
        /// inside that panel.
        /// </summary>
        void ShowMergeRequests(List<MergeRequestData> mergeRequests)
        {
            if (mergeRequests.Count == 0)
            {
                SetEmptyState(true);
                return;
            }

            mEmptyStatePanel.IsVisible = false;
            mInfoView.IsVisible = true;
            mInfoView.SetInfo(mergeRequests);
        }

        /// <summary>
        /// False shows only the button row, which is used with no branch or while another branch
        /// loads; true also shows the empty-state text.
        /// </summary>
        void SetEmptyState(bool bShowEmptyStateMessage)
        {
            mInfoView.IsVisible = false;
            mEmptyStatePanel.IsVisible = true;
            mEmptyStateMessage.IsVisible = bShowEmptyStateMessage;
        }

        /// <summary>
        /// The button stays disabled until HideLoading or ShowLoadError enables it again.
        /// </summary>
        void ShowLoading()
        {
            mNewMergeRequestButton.IsEnabled = false;
            mLoadingArea.Progress.IsVisible = true;
            ShowLoadingAreaMessage(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestBranchDetailsLoading),
                AppUiFramework.Theme.ThemeBrushes.Name.Details);
        }

        /// <summary>
        /// The spinner is hidden but the label remains visible, colored with the error brush, and
        /// the button is usable.
        /// </summary>
        void ShowLoadError(string message)
        {
            mNewMergeRequestButton.IsEnabled = true;
            mLoadingArea.Progress.IsVisible = false;
            ShowLoadingAreaMessage(message, AppUiFramework.Theme.ThemeBrushes.Name.Error);
        }

        void HideLoading()
        {
            mNewMergeRequestButton.IsEnabled = true;
            mLoadingArea.Progress.IsVisible = false;
            mLoadingArea.Label.IsVisible = false;
        }

        /// <summary>
        /// Shared by the loading and error states; only the text and the brush differ.
        /// </summary>
        void ShowLoadingAreaMessage(string message, AppUiFramework.Theme.ThemeBrushes.Name foreground)
        {
            mLoadingArea.Label.Text = message;
            mLoadingArea.Label.Foreground = AppUiFramework.Theme.ThemeBrushes.GetBrush(foreground);
            mLoadingArea.Label.IsVisible = true;
        }

        /// <summary>
        /// An async void handler cannot pass exceptions to its caller, so any failure from the
        /// dialog or the creation is routed to ExceptionsHandler here.
        /// </summary>
        async void NewMergeRequestButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                if (mCurrentBranch == null)
                    return;

                MergeRequestCreationData creationData = await CreateMergeRequestDialog.CreateMergeRequestAsync(
                    mWindow, mWkInfo, mRepSpec, mCurrentBranch,
                    mWindow.WorkspacePanel.WorkspaceView,
                    mGuiHelpEvents, mMergeRequestWindowLauncher);

                // A null result from the dialog ends the handler without creating anything.
                if (creationData == null)
                    return;

                CreateMergeRequest.Run(
                    mWkInfo, mRepSpec, creationData, mWindow.WorkspacePanel.WorkspaceView, mProgressControls,
                    mMergeRequestWindowLauncher);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Styles this border with a one-pixel top edge and stacks the hidden info view above the
        /// empty-state panel. The out parameters let the constructor assign its readonly fields.
        /// </summary>
        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            out MergeRequestInfoView infoView,
            out Panel emptyStatePanel,
            out TextBlock emptyStateMessage,
            out Button newMergeRequestButton,
            out ValidationArea loadingArea)
        {
            Background = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                AppUiFramework.Theme.ThemeBrushes.Name.Dialog);
            BorderBrush = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                AppUiFramework.Theme.ThemeBrushes.Name.Base);
            BorderThickness = new Avalonia.Thickness(0, 1, 0, 0);
            Padding = new Avalonia.Thickness(8, 8, 10, 6);

            infoView = new MergeRequestInfoView(wkInfo, repSpec, mergeRequestWindowLauncher);
            infoView.Margin = new Avalonia.Thickness(2, 2, 0, 4);
            infoView.IsVisible = false;

            emptyStatePanel = BuildEmptyStatePanel(
                out emptyStateMessage, out newMergeRequestButton, out loadingArea);

            // Registered through mEventExceptionsCatcher to match the UnsetClickEvent call in
            // Dispose.
            mEventExceptionsCatcher.SetClickEvent(newMergeRequestButton, NewMergeRequestButton_Click);

            var verticalPanel = new StackPanel { Orientation = Orientation.Vertical };
            verticalPanel.Children.Add(infoView);
            verticalPanel.Children.Add(emptyStatePanel);

            Child = verticalPanel;
        }

        /// <summary>
        /// Builds the empty state as two rows: the wrapped message, initially hidden, then the
        /// button with the loading area beside it.
        /// </summary>
        static Panel BuildEmptyStatePanel(
            out TextBlock emptyStateMessage,
            out Button newMergeRequestButton,
            out ValidationArea loadingArea)
        {
            emptyStateMessage = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestBranchEmptyMessage));
            emptyStateMessage.Foreground = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                AppUiFramework.Theme.ThemeBrushes.Name.DialogDisabled);
            emptyStateMessage.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
            emptyStateMessage.TextAlignment = Avalonia.Media.TextAlignment.Left;
            emptyStateMessage.VerticalAlignment = VerticalAlignment.Center;
            emptyStateMessage.IsVisible = false;

            var emptyTextContainer = new Border
            {
                MinHeight = 28,
                Margin = new Avalonia.Thickness(2, 0, 0, 0),
                Padding = new Avalonia.Thickness(0, 0, 0, 4),
                Child = emptyStateMessage
            };

            newMergeRequestButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.NewMergeRequest));
            newMergeRequestButton.HorizontalAlignment = HorizontalAlignment.Left;
            newMergeRequestButton.MinHeight = 24;
            newMergeRequestButton.Padding = new Avalonia.Thickness(6, 2);
            newMergeRequestButton.Margin = new Avalonia.Thickness(2, 4, 4, 4);

            loadingArea = new ValidationArea();
            // The label starts hidden, so the row is only as tall as the button until a loading or
            // error message is shown.
            loadingArea.MinHeight = 0;
            loadingArea.Label.IsVisible = false;

            var buttonPanel = new DockPanel();
            buttonPanel.AddChildren(null, newMergeRequestButton, loadingArea, null, null);

            var layout = new StackPanel { Orientation = Orientation.Vertical };
            layout.Children.Add(emptyTextContainer);
            layout.Children.Add(buttonPanel);

            return layout;
        }

        /// <summary>
        /// Wraps the button's click handler; the same instance has to register and later unregister
        /// it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly Panel mEmptyStatePanel;
        readonly TextBlock mEmptyStateMessage;
        readonly Button mNewMergeRequestButton;
        readonly ValidationArea mLoadingArea;
        readonly MergeRequestInfoView mInfoView;

        readonly AsyncMergeRequestLoader mAsyncMergeRequestLoader;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly IProgressControls mProgressControls;
        readonly MergeRequestWindowLauncher mMergeRequestWindowLauncher;
        readonly PlasticWindow mWindow;
        readonly WorkspaceInfo mWkInfo;

        /// <summary>
        /// Null means no branch is selected; it is set only by UpdateSelectedBranch and Clear.
        /// </summary>
        BranchInfo mCurrentBranch;
        Codice.CM.Common.RepositorySpec mRepSpec;
        /// <summary>
        /// Id of the branch whose list was last shown, or -1 for none; it lets a reload of that
        /// branch keep its list on screen.
        /// </summary>
        long mDisplayedBranchId = -1;
    }
}
