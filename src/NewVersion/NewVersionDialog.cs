/*
 * A modal dialog that shows the running assembly's version and any newer one the updater knows of,
 * and shows the download button only when there is a newer one. ShowAsync builds the dialog, asks
 * the updater to check again, then waits; the NewVersionFound subscription refreshes the text if
 * that check finishes while the dialog is open. Only an Ok result, which the download button
 * gives, starts the download, after the status bar's progress has been shown at 0 percent.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.Utils;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.NewVersion;
using PlasticGui.NewVersion.NewVersionUpdater;

namespace PlasticAvalonia.NewVersion
{
    /// <summary>
    /// Says whether a newer version is known, checking again while open, and offers to download
    /// it; the download goes on in the status bar once the dialog closes.
    /// </summary>
    internal class NewVersionDialog : PlasticDialog
    {
        internal TextBlock ExplanationTextBlock { get { return mExplanationTextBlock; } }
        internal Button DownloadButton { get { return mDownloadButton; } }

        internal static async Task ShowAsync(
            WindowStatusBar statusBar,
            NewVersionNotificationLogic newVersionNotificationLogic,
            INewVersionUpdater newVersionUpdater,
            Window parentWindow)
        {
            // The constructor subscribes to NewVersionFound before CheckNow runs, so a version
            // found by this check reaches a live handler.
            NewVersionDialog dialog = new NewVersionDialog(newVersionUpdater);

            newVersionUpdater.CheckNow();

            // The close button and Escape (IsCancel) both give Cancel, so only the download button
            // carries on past this point.
            if (await dialog.ShowDialog<DialogResult>(parentWindow) != DialogResult.Ok)
                return;

            // Showing 0 first makes the bar visible before the first progress report arrives.
            statusBar.DownloadNewVersionBar.ShowProgress(0);
            newVersionNotificationLogic.DownloadNewVersion();
        }

        NewVersionDialog(INewVersionUpdater newVersionUpdater)
        {
            mNewVersionUpdater = newVersionUpdater;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.NewVersionTitle);
            Width = 420;

            BuildComponents();
            UpdateNewVersion();

            mNewVersionUpdater.NewVersionFound += UpdateNewVersion;
            // Unsubscribing on Closed stops the updater from calling back into a dialog that is
            // already closed.
            Closed += (sender, e) => mNewVersionUpdater.NewVersionFound -= UpdateNewVersion;
        }

        /// <summary>
        /// Runs once at construction and again on each NewVersionFound; a null NewVersion means no
        /// newer version is known, and then the download button is hidden, so Ok can't be chosen.
        /// </summary>
        void UpdateNewVersion()
        {
            string current = ApplicationVersion.GetExecutingAssemblyVersion().ToString();

            mExplanationTextBlock.Text = mNewVersionUpdater.NewVersion == null ?
                PlasticLocalization.GetString(PlasticLocalization.Name.NoNewVersionExplanation, current) :
                PlasticLocalization.GetString(PlasticLocalization.Name.NewVersionAvailableExplanation,
                    mNewVersionUpdater.NewVersion, current);

            mDownloadButton.IsVisible = mNewVersionUpdater.NewVersion != null;
        }

        void DownloadButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void CloseButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents()
        {
            // The text block has to exist before the constructor's first UpdateNewVersion call,
            // which is why BuildComponents runs first.
            mExplanationTextBlock = ControlBuilder.TextBlocks.CreateMultilineTextBlock(string.Empty);
            AddComponents(mExplanationTextBlock);

            mDownloadButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DownloadNewVersionButton));
            mDownloadButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mDownloadButton, DownloadButton_Click);

            Button closeButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseButton));
            closeButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(closeButton, CloseButton_Click);

            AddButtons(mDownloadButton, closeButton);
        }

        TextBlock mExplanationTextBlock;
        Button mDownloadButton;

        readonly INewVersionUpdater mNewVersionUpdater;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
