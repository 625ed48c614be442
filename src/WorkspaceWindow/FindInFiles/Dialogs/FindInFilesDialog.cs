/*
 * A modal dialog that collects find-in-files options. The static entry point builds it, awaits its
 * result and turns an Ok with non-empty text into a FindInFilesOptions. Those options are stored
 * in a static field shared by every instance, so the next dialog opens with them; a cancelled or
 * empty search leaves them unchanged. Click handlers are attached through an
 * EventExceptionsCatcher in BuildComponents and detached in Dispose, which the using block in the
 * entry point calls.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.FindInFiles;

namespace PlasticAvalonia.WorkspaceWindow.FindInFiles.Dialogs
{
    /// <summary>
    /// Asks what to look for, how, and in which files; it starts with the last options given.
    /// </summary>
    internal class FindInFilesDialog : PlasticDialog, IDisposable
    {
        internal TextBox TextEntry { get { return mTextEntry; } }
        internal Button FindButton { get { return mFindButton; } }

        /// <summary>
        /// Null when the dialog is cancelled or nothing is given to look for.
        /// </summary>
        internal static async Task<FindInFilesOptions> GetFindInFilesOptionsAsync(
            WorkspaceInfo wkInfo, Window window)
        {
            using (FindInFilesDialog dialog = new FindInFilesDialog())
            {
                DialogResult result = await dialog.ShowDialog<DialogResult>(window);

                // The text box is checked directly, so a blank search returns null before the
                // options are read or saved. Whitespace-only text counts as given.
                if (result != DialogResult.Ok || string.IsNullOrEmpty(dialog.mTextEntry.Text))
                    return null;

                // Saved only on a confirmed search, and shared by every later dialog in the
                // process.
                mLastOptions = dialog.GetOptions();
                return mLastOptions;
            }
        }

        void IDisposable.Dispose()
        {
            // Detaches the same handlers BuildComponents attached through the catcher.
            mEventExceptionsCatcher.UnsetClickEvent(mFindButton, FindButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
        }

        FindInFilesDialog()
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.FindInFiles);
            Width = DIALOG_WIDTH;

            BuildComponents();

            // BuildComponents must run first so these controls exist before the last options are
            // copied into them.
            mTextEntry.Text = mLastOptions.Text;
            mMatchCaseCheck.IsChecked = mLastOptions.MatchCase;
            mWholeWordCheck.IsChecked = mLastOptions.WholeWord;
            // The scope enum's value serves as the combo index, which relies on the item order set
            // in BuildComponents.
            mScopeCombo.SelectedIndex = (int)mLastOptions.Scope;

            // The focus request is started but not awaited.
            mTextEntry.FocusAsync();
        }

        /// <summary>
        /// An unticked or indeterminate check gives false; with no selection (index -1) the scope
        /// falls back to the enum value 0.
        /// </summary>
        FindInFilesOptions GetOptions()
        {
            return new FindInFilesOptions
            {
                Text = mTextEntry.Text,
                MatchCase = mMatchCaseCheck.IsChecked == true,
                WholeWord = mWholeWordCheck.IsChecked == true,
                Scope = (FindInFilesScope)Math.Max(mScopeCombo.SelectedIndex, 0)
            };
        }

        void FindButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents()
        {
            mTextEntry = new TextBox();

            mMatchCaseCheck = new CheckBox();
            mMatchCaseCheck.Content = PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesMatchCase);

            mWholeWordCheck = new CheckBox();
            mWholeWordCheck.Content = PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesWholeWord);

            // In the order of FindInFilesScope.
            mScopeCombo = new ComboBox();
            mScopeCombo.ItemsSource = new[]
            {
                PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesScopeAll),
                PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesScopeVisible),
                PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesScopeCurrent)
            };

            AddComponents(
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesTextLabel)),
                mTextEntry,
                mMatchCaseCheck,
                mWholeWordCheck,
                mScopeCombo);

            mFindButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.FindInFiles));
            // Enter triggers Find through IsDefault, and Escape triggers Cancel through IsCancel.
            mFindButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mFindButton, FindButton_Click);

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mFindButton, mCancelButton);
        }

        TextBox mTextEntry;
        CheckBox mMatchCaseCheck;
        CheckBox mWholeWordCheck;
        ComboBox mScopeCombo;
        Button mFindButton;
        Button mCancelButton;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        static FindInFilesOptions mLastOptions = new FindInFilesOptions { Text = string.Empty };

        const int DIALOG_WIDTH = 450;
    }
}
