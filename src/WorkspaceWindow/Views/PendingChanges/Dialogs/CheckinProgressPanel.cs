/*
 * A docked panel that shows check-in upload progress, with an upload icon on the left and a cancel
 * button on the right. Between them sit a header, an overall progress bar with its size text, and
 * a per-block bar with its text. The constructor keeps the workspace path, creates a
 * CheckinUploadProgressRender from localized labels, and builds the controls. Callers then pass
 * each CheckinStatus with its ProgressData to Refresh. Cancel stops nothing by itself: it sets a
 * flag that callers read through CancelPressed, and Dispose detaches the click handler that was
 * attached when the controls were built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

using static Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime;
using Codice.Client.BaseCommands.CheckIn.Progress;
using Codice.Client.Commands.CheckIn;
using AppUiFramework;
using PlasticAvalonia.Ui;
using AppUiFramework.Forms.Controls;
using ProgressData = Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime.ProgressData;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs
{
#nullable disable
    internal class CheckinProgressPanel : DockPanel
    {
        internal Button CancelButton { get { return mCancelButton; } }
        internal bool CancelPressed { get { return mbCancelPressed; } }

        internal CheckinProgressPanel(string wkPath)
        {
            mWkPath = wkPath;

            mProgressRender = new CheckinUploadProgressRender(
              PlasticLocalization.GetString(PlasticLocalization.Name.CheckinUpdateQueryView),
              PlasticLocalization.GetString(PlasticLocalization.Name.CheckinResolveChangesHeader),
              PlasticLocalization.GetString(PlasticLocalization.Name.NewChangesFound),
              PlasticLocalization.GetString(PlasticLocalization.Name.UploadPerformance),
              PlasticLocalization.GetString(PlasticLocalization.Name.UploadRemaining),
              PlasticLocalization.GetString(PlasticLocalization.Name.UploadResumed));

            BuildComponents();
        }

        internal void Refresh(
          CheckinStatus status,
          ProgressData progressData)
        {
            // A null status leaves every control as it was. The header check skips the refresh if
            // the controls were not built.
            if (status == null)
                return;

            if (mTotalProgressHeader == null)
                return;

            // The status string is only the default header. Further down it is replaced by the
            // current file info whenever that info is not empty.
            mTotalProgressHeader.Text = status.StatusString;

            // This depends on the enum order: every status at or after CheckinComplete disables
            // Cancel. Refresh never enables the button again.
            if (status.Status >= EnumCheckinStatus.CheckinComplete)
            {
                mCancelButton.IsEnabled = false;
            }

            // While a change is being added, only the header text is updated, and the bars and
            // size texts keep their last values.
            if (status.Status == EnumCheckinStatus.CurrentChangeAdd)
                return;

            // A single tick count is read here and passed to both render calls, so the block
            // visibility check and the block size text use the same instant.
            int time = System.Environment.TickCount;

            mTotalProgressField.Text = mProgressRender.GetUploadSize(
                status.TransferredSize, status.TotalSize, progressData);

            mTotalProgressBar.Value =
                GetProgressBarPercent.ForTransfer(
                    status.TransferredSize,
                    status.TotalSize);

            // The render decides from the status and the time whether the per-block bar and text
            // are shown. Both are updated below even when they are hidden, so they are current
            // when they reappear.
            bool bShowCurrentBlock = mProgressRender.NeedShowCurrentBlockForCheckinStatus(
                status, time);

            string currentFileInfo = mProgressRender.GetCurrentFileInfo(
                status.CurrentCheckinBlock, mWkPath);

            if (!string.IsNullOrEmpty(currentFileInfo))
                mTotalProgressHeader.Text = currentFileInfo;

            mCurrentBlockProgressField.IsVisible = bShowCurrentBlock;
            mCurrentBlockProgressBar.IsVisible = bShowCurrentBlock;

            int uploadCurrentBlockPercent = GetProgressBarPercent.ForTransfer(
                status.CurrentCheckinBlock.UploadedSize,
                status.CurrentCheckinBlock.BlockSize);

            mCurrentBlockProgressBar.Value = uploadCurrentBlockPercent;

            mCurrentBlockProgressField.Text =
                mProgressRender.GetCurrentBlockUploadSize(status.CurrentCheckinBlock, time);
        }

        /// <summary>
        /// This is a plain method and not IDisposable, so owners must call it themselves to remove
        /// the Cancel handler.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton,
                CancelButton_Clicked);
        }

        void BuildComponents()
        {
            Panel imagePanel = CreateImagePanel();
            Panel progressPanel = CreateProgressPanel();
            Panel cancelPanel = CreateCancelPanel();

            // The image and cancel panels are docked to the sides. The progress panel has no dock
            // and is added last, so with DockPanel's default last-child fill it takes the
            // remaining middle space.
            DockPanel.SetDock(imagePanel, Dock.Left);
            DockPanel.SetDock(cancelPanel, Dock.Right);

            Children.Add(imagePanel);
            Children.Add(cancelPanel);
            Children.Add(progressPanel);
        }

        Panel CreateImagePanel()
        {
            Panel panel = new Panel();
            panel.Margin = new Avalonia.Thickness(5);

            Image image = ControlBuilder.Images.CreateImage(PlasticImages.GetImage(PlasticImages.Name.IconUpload32));
            image.Width = 30;
            image.Height = 30;

            panel.Children.Add(image);
            return panel;
        }

        Panel CreateProgressPanel()
        {
            StackPanel stackPanel = new StackPanel();

            mTotalProgressHeader = ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.ForgetCurrentlyUploadingHeader));
            mTotalProgressHeader.Margin = new Thickness(0, 0, 0, 5);

            mTotalProgressBar = ControlBuilder.ProgressBars.CreateProgressBar();

            mTotalProgressField = ControlBuilder.TextBlocks.CreateTextBlock();
            mTotalProgressField.Margin = new Thickness(0, 0, 0, 5);

            mCurrentBlockProgressBar = ControlBuilder.ProgressBars.CreateProgressBar();
            // The per-block bar starts hidden and is shown only once Refresh decides a block
            // should be displayed.
            mCurrentBlockProgressBar.IsVisible = false;

            mCurrentBlockProgressField = ControlBuilder.TextBlocks.CreateTextBlock();
            mCurrentBlockProgressField.Margin = new Thickness(0, 0, 0, 5);

            stackPanel.Orientation = Avalonia.Layout.Orientation.Vertical;

            stackPanel.Children.Add(mTotalProgressHeader);
            stackPanel.Children.Add(mTotalProgressBar);
            stackPanel.Children.Add(mTotalProgressField);
            stackPanel.Children.Add(mCurrentBlockProgressBar);
            stackPanel.Children.Add(mCurrentBlockProgressField);

            return stackPanel;
        }

        Panel CreateCancelPanel()
        {
            Panel panel = new Panel();
            panel.Margin = new Avalonia.Thickness(5);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ButtonCancel),
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton),
                18);

            // With IsCancel set, pressing Escape triggers this button.
            mCancelButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton,
                CancelButton_Clicked);

            panel.Children.Add(mCancelButton);
            return panel;
        }

        /// <summary>
        /// Disabling the button prevents repeat clicks. The flag stays true for the life of the
        /// panel, because nothing resets it.
        /// </summary>
        void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            mCancelButton.IsEnabled = false;
            mbCancelPressed = true;
        }

        readonly EventExceptionsCatcher
            mEventExceptionsCatcher = new EventExceptionsCatcher();

        TextBlock mTotalProgressHeader;
        ProgressBar mTotalProgressBar;
        TextBlock mTotalProgressField;
        ProgressBar mCurrentBlockProgressBar;
        TextBlock mCurrentBlockProgressField;
        Button mCancelButton;
        bool mbCancelPressed;

        readonly string mWkPath;
        readonly
            CheckinUploadProgressRender mProgressRender;
    }
}
