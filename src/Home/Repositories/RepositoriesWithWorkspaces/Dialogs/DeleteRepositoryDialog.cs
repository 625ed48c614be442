/*
 * Shows a modal confirmation before a repository is deleted and reports whether the user accepted.
 * ConfirmDeleteAsync builds the dialog, whose constructor lays out the explanation, a name entry
 * and the Delete and Cancel buttons. Each change to the entry re-evaluates whether Delete may be
 * pressed. The two buttons close the dialog with Ok or Cancel, which ConfirmDeleteAsync turns into
 * a boolean.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.CM.Common;
using PlasticGui;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs
{
    /// <summary>
    /// Confirms the deletion of a repository: OK is enabled only once the user has typed the
    /// repository's name.
    /// </summary>
    internal class DeleteRepositoryDialog : PlasticDialog
    {
        internal TextBox RepNameEntry { get { return mRepNameEntry; } }
        internal Button OKButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        /// <summary>
        /// Awaits the modal dialog over parentWindow and yields true only for DialogResult.Ok;
        /// Cancel, Escape or any other way of closing gives false, so callers delete only on true.
        /// </summary>
        internal static async Task<bool> ConfirmDeleteAsync(Window parentWindow, RepositoryInfo repInfo)
        {
            DeleteRepositoryDialog dialog = new DeleteRepositoryDialog(repInfo);

            return await dialog.ShowDialog<DialogResult>(parentWindow) == DialogResult.Ok;
        }

        DeleteRepositoryDialog(RepositoryInfo repInfo)
        {
            // Captured once here and compared with the typed text on every change.
            mRepName = repInfo.Name;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.DeleteRepositoryTitle);
            Width = 500;

            BuildComponents();
        }

        void RepNameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Exact, case-sensitive ordinal comparison: for a repository named Assets, typing
            // assets, or Assets with a trailing space, keeps Delete disabled.
            mOkButton.IsEnabled = mRepNameEntry.Text == mRepName;
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.DeleteRepositoryTitle));
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.DeleteRepositoryExplanation, mRepName));

            mRepNameEntry = ControlBuilder.TextBoxes.CreateTextBox(string.Empty);
            mEventExceptionsCatcher.SetTextChangedEvent(mRepNameEntry, RepNameEntry_TextChanged);
            AddComponents(mRepNameEntry);

            mOkButton = ControlBuilder.Buttons.CreateDangerButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
            // Starts disabled because the entry starts empty, so Delete cannot be pressed before a
            // matching name is typed.
            mOkButton.IsEnabled = false;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            // IsCancel makes the Escape key press this button, so Escape also closes the dialog
            // with Cancel.
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton);
        }

        TextBox mRepNameEntry;
        Button mOkButton;
        Button mCancelButton;

        readonly string mRepName;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
