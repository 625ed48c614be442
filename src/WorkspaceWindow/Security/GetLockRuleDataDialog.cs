/*
 * Answers IGetLockRuleData by showing a modal dialog that asks for a lock rule, prefilled from the
 * file path, and turning the answer into a LockRuleData. A new dialog is created for each request,
 * shown over the owner window and disposed in the same call, so its click handlers are attached
 * and detached each time. The answer counts as accepted only when OK closed the dialog and the
 * rule is not blank. The returned rule is trimmed.
 */
using System;
using System.IO;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Items.LockRules;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    /// <summary>
    /// Asks for the lock rule of a lock and checkout, proposing the selected file's extension.
    /// </summary>
    internal class GetLockRuleDataDialog : IGetLockRuleData
    {
        internal GetLockRuleDataDialog(Window window)
        {
            mWindow = window;
        }

        LockRuleData IGetLockRuleData.GetLockRuleData(string path)
        {
            using (Dialog dialog = new Dialog(path))
            {
                // The rule is read only after the dialog has closed with the result passed to
                // Close.
                DialogResult dialogResult = dialog.ShowDialogSync<DialogResult>(mWindow);

                // Result is true only for OK with non-blank text, so Cancel or an all-space rule
                // gives false. The rule is still returned trimmed, so "  *.psd " becomes "*.psd".
                // A null text stays null.
                return new LockRuleData
                {
                    Result = dialogResult == DialogResult.Ok &&
                        !string.IsNullOrWhiteSpace(dialog.Rule),
                    Rule = dialog.Rule == null ? null : dialog.Rule.Trim()
                };
            }
        }

        class Dialog : PlasticDialog, IDisposable
        {
            internal string Rule { get { return mRuleTextBox.Text; } }

            internal Dialog(string path)
            {
                Title = PlasticLocalization.GetString(PlasticLocalization.Name.LockRuleDialogTitle);
                Width = DIALOG_WIDTH;

                SetTitle(Title);
                SetExplanation(PlasticLocalization.GetString(
                    PlasticLocalization.Name.LockRuleDialogExplanation, Path.GetFileName(path)));

                // A file with an extension gets a wildcard rule for that extension, so
                // art/logo.psd proposes *.psd. A file without an extension, such as Makefile,
                // proposes its own name.
                string extension = Path.GetExtension(path);
                mRuleTextBox = TextBoxes.CreateTextBox();
                mRuleTextBox.Text = string.IsNullOrEmpty(extension) ?
                    Path.GetFileName(path) : "*" + extension;

                AddComponents(
                    TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.LockRuleLabel)),
                    mRuleTextBox);

                mOkButton = Buttons.CreatePrimaryButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LockAndCheckoutButton));
                // IsDefault and IsCancel let Enter and Escape press OK and Cancel, so keyboard
                // answers go through the same handlers and results as clicks.
                mOkButton.IsDefault = true;
                mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Clicked);

                mCancelButton = Buttons.CreateButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
                mCancelButton.IsCancel = true;
                mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

                AddButtons(mOkButton, mCancelButton);
            }

            /// <summary>
            /// Detaches both click handlers. GetLockRuleData's using block calls this once the
            /// dialog has closed.
            /// </summary>
            void IDisposable.Dispose()
            {
                mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Clicked);
                mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
            }

            void OkButton_Clicked(object sender, EventArgs e)
            {
                Close(DialogResult.Ok);
            }

            void CancelButton_Clicked(object sender, EventArgs e)
            {
                Close(DialogResult.Cancel);
            }

            readonly TextBox mRuleTextBox;
            readonly Button mOkButton;
            readonly Button mCancelButton;
            readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

            const int DIALOG_WIDTH = 500;
        }

        readonly Window mWindow;
    }
}
