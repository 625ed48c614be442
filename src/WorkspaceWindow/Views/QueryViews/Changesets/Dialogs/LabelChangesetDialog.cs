/*
 * Shows a modal dialog that collects a label name, a comment and an all-xlinked-repositories flag
 * for one changeset, and returns them as ChangesetLabelData. LabelAsync builds the dialog, awaits
 * ShowDialog, then reads the controls through GetResultData and sets Result from whether the
 * dialog closed with Ok. The Label button passes the current data to ChangesetLabelValidation
 * along with the shared progress controls, and Cancel closes with Cancel. Click handlers are
 * registered through one EventExceptionsCatcher while building and removed when the using block
 * disposes the dialog.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;
using AvaloniaEdit.Utils;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Utils;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets.Dialogs
{
    /// <summary>
    /// The constructor is private, so instances are made only through LabelAsync.
    /// </summary>
    internal class LabelChangesetDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// These accessors return controls created by BuildComponents. NotificationLabel reads
        /// through the progress controls, so it is usable only after construction.
        /// </summary>
        internal TextBox LabelNameEntry { get { return mLabelNameEntry; } }
        internal TextBox CommentsTextView { get { return mCommentsTextView; } }
        internal TextBox
            NotificationLabel
        { get { return mProgressControls.NotificationLabel; } }
        internal Button OkButton { get { return mLabelButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal CheckBox LabelAllXlinkedRepositories { get { return mLabelAllXlinkedRepositoriesCheckButton; } }

        internal static async Task<ChangesetLabelData> LabelAsync(
            RepositorySpec repSpec,
            ChangesetInfo changesetInfo,
            Window window)
        {
            try
            {
                // When the cache has no name for the changeset's branch, an empty name goes into
                // the explanation text instead of failing.
                string branchName;
                if (!BranchInfoCache.TryGetBranchName(
                        repSpec, changesetInfo.BranchId, out branchName))
                    branchName = string.Empty;

                using (LabelChangesetDialog dialog = new LabelChangesetDialog(
                           repSpec, branchName, changesetInfo))
                {
                    // Waits until the dialog closes. The controls can still be read afterwards,
                    // because disposal only removes click handlers.
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // GetResultData rebuilds the data from the final control values. Result is
                    // then true only for an Ok close, so Cancel or closing the window yields
                    // false.
                    var resultData = dialog.GetResultData();
                    resultData.Result = dialogResult == DialogResult.Ok;
                    return resultData;
                }
            }
            catch (Exception ex)
            {
                // Any exception from building, showing or reading the dialog is reported here. A
                // freshly constructed ChangesetLabelData is returned instead of throwing to the
                // caller.
                ExceptionsHandler.HandleException(ex);
                return new ChangesetLabelData();
            }
        }

        /// <summary>
        /// Removes the two click handlers registered in BuildComponents, through the same catcher
        /// that added them.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mLabelButton, LabelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
        }

        /// <summary>
        /// Holds the last data built by GetResultData and is null until its first call.
        /// </summary>
        ChangesetLabelData mResultData = null;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        LabelChangesetDialog(
            RepositorySpec repSpec,
            string branchName,
            ChangesetInfo changesetInfo)
        {
            mRepSpec = repSpec;
            mChangesetInfo = changesetInfo;

            Width = DIALOG_WIDTH;
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.LabelChangesetTitle);

            // BuildComponents creates every control, so it must run before anything touches
            // mLabelNameEntry, such as the focus request below.
            BuildComponents(ChangesetLabelUserInfo.GetExplanation(repSpec, branchName, changesetInfo));

            mLabelNameEntry.FocusAsync();
        }

        ChangesetLabelData GetResultData()
        {
            // Each call builds a new object from the current texts and checkbox. Only
            // XlinksToLabel is carried over from the previous instance, and it is null on the
            // first call. IsChecked.Value assumes the checkbox never holds null.
            mResultData = new ChangesetLabelData(
                mRepSpec,
                mLabelNameEntry.Text,
                mChangesetInfo.ChangesetId,
                mCommentsTextView.Text,
                mLabelAllXlinkedRepositoriesCheckButton.IsChecked.Value,
                mResultData?.XlinksToLabel);

            return mResultData;
        }

        void LabelButton_Click(object sender, EventArgs e)
        {
            // Passes freshly built data, this dialog and the progress controls to the validation
            // helper. In this class, Close is called only with Cancel.
            ChangesetLabelValidation.AsyncValidation(
                GetResultData(), this, mProgressControls);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents(string explanation)
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.LabelChangesetTitle));
            SetExplanation(explanation);

            AddComponents(
                CreateLabelNameArea(),
                CreateCommentsArea(),
                CreateCheckButtonArea());

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mLabelButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.LabelChangesetButton));
            // IsDefault lets Enter trigger the label button and IsCancel below lets Escape trigger
            // cancel, both through the catcher-wrapped handlers.
            mLabelButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mLabelButton, LabelButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mLabelButton, mCancelButton, null);

            // The progress controls reuse the validation area's progress and label, and the label
            // button is the only control they receive.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { mLabelButton });
        }

        Panel CreateLabelNameArea()
        {
            mLabelNameEntry = ControlBuilder.TextBoxes.CreateTextBox();

            // The same HORIZONTAL_ALIGNMENT value is passed to EntriesPacker for the name and
            // comments rows.
            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateLabelTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LabelNameField)),
                mLabelNameEntry);
        }

        Panel CreateCommentsArea()
        {
            mCommentsTextView = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            mCommentsTextView.Height = COMMENTS_TEXT_BOX_HEIGHT;

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateLabelTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CommentsField)),
                mCommentsTextView);
        }

        Panel CreateCheckButtonArea()
        {
            mLabelAllXlinkedRepositoriesCheckButton = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.LabelAllRepos));

            return EntriesPacker.CreateHPanel(
                HORIZONTAL_ALIGNMENT,
                mLabelAllXlinkedRepositoriesCheckButton);
        }

        ProgressControlsForDialogs mProgressControls;
        TextBox mLabelNameEntry;
        TextBox mCommentsTextView;
        CheckBox mLabelAllXlinkedRepositoriesCheckButton;
        Button mLabelButton;
        Button mCancelButton;

        readonly RepositorySpec mRepSpec;
        readonly ChangesetInfo mChangesetInfo;

        /// <summary>
        /// These are the dialog width, the value given to EntriesPacker for each labelled row, and
        /// the fixed height of the multiline comments box.
        /// </summary>
        const int DIALOG_WIDTH = 550;
        const int HORIZONTAL_ALIGNMENT = 100;
        const int COMMENTS_TEXT_BOX_HEIGHT = 200;
    }
}
