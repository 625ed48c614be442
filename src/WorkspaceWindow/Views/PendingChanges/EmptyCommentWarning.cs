using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Controls;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

using static PlasticAvalonia.Preferences.PreferencesWindow;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    /// <summary>
    /// Provides functionality to handle empty comment warnings during checkin and shelve operations.
    /// </summary>
    internal static class EmptyCommentWarning
    {
        /// <summary>
        /// Determines whether the current operation can be checked-in with an empty comment.
        /// </summary>
        /// <param name="window">Pending changes view window.</param>
        /// <param name="commentsPanel">Comments panel.</param>
        /// <returns>True if the operation can proceed without an empty comment, false otherwise.</returns>
        internal static async Task<bool> CanCheckinWithEmptyCommentAsync(
            Window window,
            CommentsPanel commentsPanel,
            IWindowHandler preferencesWindowHandler)
        {
            return await CanProceedWithEmptyCommentAsync(
                false,
                window,
                commentsPanel, preferencesWindowHandler);
        }

        /// <summary>
        /// Determines whether the current operation can be shelved with an empty comment.
        /// </summary>
        /// <param name="window">Pending changes view window.</param>
        /// <param name="commentsPanel">Comments panel.</param>
        /// <returns>True if the operation can proceed without an empty comment, false otherwise.</returns>
        internal static async Task<bool> CanShelveWithEmptyCommentAsync(
            Window window,
            CommentsPanel commentsPanel, IWindowHandler preferencesWindowHandler)
        {
            return await CanProceedWithEmptyCommentAsync(
                true, // shelving
                window,
                commentsPanel,
                preferencesWindowHandler);
        }

        /// <summary>
        /// Determines whether the operation can proceed with an empty comment.
        /// </summary>
        /// <param name="bShelve">True if the operation is a shelve operation, false otherwise.</param>
        /// <param name="window">Pending changes view window.</param>
        /// <param name="commentsPanel">Comments panel.</param>
        /// <returns>True if the operation can proceed with an empty comment, false otherwise.</returns>
        internal static async Task<bool> CanProceedWithEmptyCommentAsync(
            bool bShelve, Window window, CommentsPanel commentsPanel,
            IWindowHandler preferencesWindowHandler)
        {
            // Only an empty or null comment reaches the warning; a comment of just spaces or
            // newlines counts as present and proceeds straight away.
            if (!string.IsNullOrEmpty(commentsPanel.TextBox.Text))
                return true;

            // If the user performs a "checkin" operation, the
            // "ShowEmptyCommentWarning" setting will determine whether to show the warning or not.
            // However, if the user performs a "shelve" operation,
            // we should prioritize the "ShowEmptyShelveCommentWarning" setting over the other setting.
            if (!bShelve && !PlasticGuiConfig.Get().Configuration.ShowEmptyCommentWarning
                || bShelve && !PlasticGuiConfig.Get().Configuration.ShowEmptyShelveCommentWarning)
            {
                // Each operation reads only its own setting, so turning off the checkin warning
                // leaves the shelve warning on, and the reverse.
                return true;
            }

            // Assumes the comment panel is enabled and the text box is visible at this point
            commentsPanel.SetEmptyErrorState(bShelve);

            // The warning stays visible while this awaits; the red watermark set above is the
            // visual cue behind the dialog, and the default result is Cancel.
            var (result, checkBoxValue) = await MessageBox.ShowCustomMessageWithDontShowAgainCheckBoxAsync(
                window,
                GetDialogTitle(bShelve),
                GetDialogMessage(bShelve),
                PlasticLocalization.GetString(PlasticLocalization.Name.DialogCancelButton),
                GetDialogNeutralButtonText(bShelve),
                null,
                MessageBoxIcon.Info,
                DialogResult.Cancel,
                GetDontShowAgainButtonContent(preferencesWindowHandler));

            // A None result means the dialog was closed without picking a button, so the checkbox
            // is not saved in that case; any button press, Cancel included, saves it.
            if (result != DialogResult.None)
                SaveDontShowAgainPreference(bShelve, checkBoxValue);

            // The error state is cleared whatever the answer, so the panel never keeps the red
            // border once the dialog is gone.
            commentsPanel.UnsetEmptyErrorState();

            // Proceed with the checkin operation without a comment
            if (result == DialogResult.Ok)
                return true;

            // Return focus to the comment text box
            commentsPanel.TextBox.FocusAsync();
            // The focus call is not awaited; false is returned at once and the caller stops the
            // operation.
            return false;
        }

        /// <summary>
        /// Retrieves the dialog title based on whether the operation is a shelve operation.
        /// </summary>
        /// <param name="bShelve">True if the operation is a shelve operation, false otherwise.</param>
        /// <returns>The dialog title.</returns>
        static string GetDialogTitle(bool bShelve)
        {
            return bShelve
                ? PlasticLocalization.GetString(PlasticLocalization.Name.EmptyCommentShelveTitle)
                : PlasticLocalization.GetString(PlasticLocalization.Name.EmptyCommentCheckinTitle);
        }

        /// <summary>
        /// Retrieves the dialog message based on whether the operation is a shelve operation.
        /// </summary>
        /// <param name="bShelve">True if the operation is a shelve operation, false otherwise.</param>
        /// <returns>The dialog message.</returns>
        static string GetDialogMessage(bool bShelve)
        {
            return bShelve
                ? PlasticLocalization.GetString(PlasticLocalization.Name.EmptyCommentShelveMessage)
                : PlasticLocalization.GetString(PlasticLocalization.Name.EmptyCommentCheckinMessage);
        }

        /// <summary>
        /// Retrieves the text for the neutral button (checkin/shelve without comment) based 
        /// on the operation type.
        /// </summary>
        /// <param name="bShelve">True if the operation is a shelve operation, false otherwise.</param>
        /// <returns>The text for the neutral button.</returns>
        static string GetDialogNeutralButtonText(bool bShelve)
        {
            return bShelve
                ? PlasticLocalization.GetString(PlasticLocalization.Name.ShelveWithoutCommentButton)
                : PlasticLocalization.GetString(PlasticLocalization.Name.CheckinWithoutCommentButton);
        }

        /// <summary>
        /// Saves the user's preference regarding the "don't show again" checkbox.
        /// </summary>
        /// <param name="bShelve">True if the operation is a shelve operation, false otherwise.</param>
        /// <param name="checkBoxValue">The value of the "don't show again" checkbox.</param>
        static void SaveDontShowAgainPreference(bool bShelve, bool checkBoxValue)
        {
            // Only a ticked box writes settings; an unticked box never turns a warning back on, so
            // this is a one-way opt-out.
            if (!checkBoxValue)
                return;

            if (bShelve)
            {
                // Stores false because the setting means "show the warning", the inverse of the
                // checkbox.
                PlasticGuiConfig.Get().Configuration.ShowEmptyShelveCommentWarning = !checkBoxValue;
                PlasticGuiConfig.Get().Save();
            }
            else
            {
                PlasticGuiConfig.Get().Configuration.ShowEmptyCommentWarning = !checkBoxValue;
                PlasticGuiConfig.Get().Save();
            }
        }

        /// <summary>
        /// Creates the content for the "don't show again" button content, including a label 
        /// and a link to navigate to preferences.
        /// </summary>
        /// <returns>The control representing the "don't show again" button content.</returns>
        static Control GetDontShowAgainButtonContent(
            IWindowHandler preferencesWindowHandler)
        {
            // The preferences link is built into the dialog so the opt-out can later be undone
            // from the Comments options tab.
            Codice.Client.Common.MultiLinkLabelData labelData =
                new Codice.Client.Common.MultiLinkLabelData(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.OpenPreferencesFromDialogLabel),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.OpenPreferencesFromDialogLink),
                    () =>
                    {
                        // The handler is called on click, which can be after this dialog has
                        // closed, so it targets whichever window is active then, not the dialog's
                        // owner.
                        preferencesWindowHandler.LaunchPreferencesWindowInFirstActiveWindow(
                            PlasticAvalonia.Preferences.PreferencesToolbarArea.TabItem.CommentsOptions);
                    });

            return AppUiFramework.Controls.MultiLinkLabel.BuildForMessageBox(labelData);
        }
    }
}
