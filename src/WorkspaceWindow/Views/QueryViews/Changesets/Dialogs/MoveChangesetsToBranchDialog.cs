/*
 * Shows a modal dialog that picks the branch to move changesets to and returns the target branch.
 * The target is either a new branch named in a text box or an existing branch chosen through a
 * branch explorer. The two mode radio buttons switch which controls are enabled and uncheck each
 * other. On Move, the mode, the selected branch and the typed name are written into a
 * MoveChangesetsToBranchData, which is handed with this dialog and its progress controls to
 * MoveChangesetsActions.AsyncSetUpTargetBranch. After the dialog closes,
 * MoveChangesetsToBranchAsync copies TargetBranch from that data into the result and sets Result
 * from whether it closed with Ok.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets.Dialogs
{
    /// <summary>
    /// The constructor is private, so instances are made only through MoveChangesetsToBranchAsync.
    /// </summary>
    internal class MoveChangesetsToBranchDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// These accessors return controls built by BuildComponents. NewBranchToggle and
        /// ExistingBranchToggle return the radio buttons typed as Button.
        /// </summary>
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        internal TextBox NewBranchEntry { get { return mNewBranchEntry; } }
        internal Button SelectBranchButton { get { return mChooseTargetBranchButton; } }
        internal TextBox ExistingBranchEntry { get { return mExistingBranchEntry; } }
        internal TextBox
            NotificationLabel
        { get { return mProgressControls.NotificationLabel; } }

        internal Button NewBranchToggle { get { return mCreateNewBranchRadioButton; } }
        internal Button ExistingBranchToggle { get { return mSelectExistingBranchRadioButton; } }

        internal static async Task<MoveChangesetsToBranchResult> MoveChangesetsToBranchAsync(
            Window window,
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ChangesetInfo changeset,
            GuiHelpEvents guiHelpEvents)
        {
            // The branch lookup runs before the try block, so an exception from it reaches the
            // caller rather than the handler below. The branch feeds the explanation text and
            // becomes the working branch of the data object.
            BranchInfo parentBranchInfo = BranchInfoCache.GetBranch(repSpec, changeset.BranchId);

            try
            {
                using (MoveChangesetsToBranchDialog dialog = new MoveChangesetsToBranchDialog(
                    wkInfo, repSpec, parentBranchInfo, changeset, guiHelpEvents))
                {
                    // Waits until the dialog closes, and Result is true only when it closed with
                    // Ok.
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    var result = dialog.GetMoveChangesetsToBranchResult();
                    result.Result = dialogResult == DialogResult.Ok;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Failures while building, showing or reading the dialog are reported here, and a
                // freshly constructed MoveChangesetsToBranchResult is returned instead.
                ExceptionsHandler.HandleException(ex);
                return new MoveChangesetsToBranchResult();
            }
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        MoveChangesetsToBranchDialog(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchInfo workingBranch,
            ChangesetInfo workingChangeset,
            GuiHelpEvents guiHelpEvents)
        {
            mRepSpec = repSpec;
            mGuiHelpEvents = guiHelpEvents;
            // This data object is shared state: OkButton_Click fills it, the actions helper
            // receives it, and GetMoveChangesetsToBranchResult reads its TargetBranch after the
            // dialog closes.
            mMoveChangesetsToBranchData = new MoveChangesetsToBranchData(wkInfo, repSpec, workingBranch);

            Width = DIALOG_WIDTH;
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.MoveChangesetsToBranchTitle);

            BuildComponents(workingBranch, workingChangeset);

            // This runs after BuildComponents, which creates mNewBranchEntry. Focus starts in the
            // new-branch name because that mode is checked at first.
            mNewBranchEntry.FocusAsync();
        }

        /// <summary>
        /// Removes all five click handlers that BuildComponents and the two area builders
        /// registered through the catcher.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCreateNewBranchRadioButton, CreateNewBranchCheck_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mChooseTargetBranchButton, ChooseTargetBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSelectExistingBranchRadioButton, SelectExistingBranchCheck_Click);
        }

        MoveChangesetsToBranchResult GetMoveChangesetsToBranchResult()
        {
            // Only TargetBranch is copied, and the caller sets Result from the dialog result. A
            // cancelled dialog therefore still carries whatever TargetBranch the data holds.
            var result = new MoveChangesetsToBranchResult();
            result.TargetBranch = mMoveChangesetsToBranchData.TargetBranch;
            return result;
        }

        MoveChangesetsBranchMode GetSelectedBranchMode()
        {
            // Comparing the nullable IsChecked with true treats null as unchecked. Any state other
            // than checked on the new-branch button therefore means SelectExistingBranch.
            return mCreateNewBranchRadioButton.IsChecked == true ?
                MoveChangesetsBranchMode.CreateNewBranch :
                MoveChangesetsBranchMode.SelectExistingBranch;
        }

        /// <summary>
        /// This is an async void handler, so it catches and reports its own exceptions, since no
        /// caller awaits it.
        /// </summary>
        async void ChooseTargetBranch_Click(object sender, EventArgs e)
        {
            try
            {
                // Builds the explorer query from the repository spec's string form. For example, a
                // spec printing as repo@server gives: find branch on repository 'repo@server'.
                var query = string.Format("{0} on repository '{1}'", "find branch", mRepSpec);
                mSelectedExistingBranch = await BranchesExplorerDialog.AskForBranchAsync(
                    this, query, mGuiHelpEvents);

                // A null answer from the explorer leaves the entry text unchanged.
                if (mSelectedExistingBranch == null)
                    return;

                // The entry only displays the name. OkButton_Click passes the BranchInfo field,
                // not this text.
                mExistingBranchEntry.Text = mSelectedExistingBranch.BranchName;
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Runs on each click of the new-branch radio button but acts only when the button ends up
        /// checked. It then enables the name entry, disables the chooser and the existing-branch
        /// entry, and unchecks the other radio button so one mode stays checked.
        /// </summary>
        void CreateNewBranchCheck_Click(object sender, EventArgs e)
        {
            if (mCreateNewBranchRadioButton.IsChecked.Value != true)
                return;

            mNewBranchEntry.IsEnabled = true;
            mChooseTargetBranchButton.IsEnabled = false;

            mSelectExistingBranchRadioButton.IsChecked = false;
            mExistingBranchEntry.IsEnabled = false;
        }

        /// <summary>
        /// Mirrors CreateNewBranchCheck_Click for existing-branch mode. It enables the chooser and
        /// the existing-branch entry, disables the name entry and unchecks the new-branch button.
        /// </summary>
        void SelectExistingBranchCheck_Click(object sender, EventArgs e)
        {
            if (mSelectExistingBranchRadioButton.IsChecked.Value != true)
                return;

            mNewBranchEntry.IsEnabled = false;
            mChooseTargetBranchButton.IsEnabled = true;

            mCreateNewBranchRadioButton.IsChecked = false;
            mExistingBranchEntry.IsEnabled = true;
        }

        void CancelButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Cancel);
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            // All three values are copied whatever the mode, so AsyncSetUpTargetBranch receives
            // both the selected branch and the typed name along with the mode.
            mMoveChangesetsToBranchData.MoveChangesetsBranchMode = GetSelectedBranchMode();
            mMoveChangesetsToBranchData.SelectedExistingBranch = mSelectedExistingBranch;
            mMoveChangesetsToBranchData.NewBranchName = mNewBranchEntry.Text;

            // Passes the filled data, this dialog and the progress controls to
            // MoveChangesetsActions. In this class, Close is called only with Cancel.
            MoveChangesetsActions.AsyncSetUpTargetBranch(
                this,
                mProgressControls,
                mMoveChangesetsToBranchData);
        }

        void BuildComponents(BranchInfo workingBranch, ChangesetInfo workingChangeset)
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.MoveChangesetsToBranchTitle));
            // The explanation format gets the working branch's name as its first argument and the
            // changeset id as its second.
            SetExplanation(string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.MoveChangesetsToBranchExplanation),
                workingBranch.BranchName,
                workingChangeset.ChangesetId));

            AddComponents(
                CreateNewBranchCreationArea(),
                ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MoveChangesetsToBranchExplanation2)),
                CreateExistingBranchSelectionArea());

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.MoveButton));
            // Through IsDefault and IsCancel, Enter triggers Move and Escape triggers Cancel.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton, null);

            // The progress controls reuse the validation area's progress and label, and the Move
            // button is the only control they receive.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { mOkButton });
        }

        Panel CreateNewBranchCreationArea()
        {
            mCreateNewBranchRadioButton = ControlBuilder.Buttons.CreateRadioButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.MoveChangesetsNewBranchCheck));
            mEventExceptionsCatcher.SetClickEvent(mCreateNewBranchRadioButton, CreateNewBranchCheck_Click);
            // New-branch mode is the initial choice, which matches the enabled name entry and the
            // disabled existing-branch controls built in CreateExistingBranchSelectionArea.
            mCreateNewBranchRadioButton.IsChecked = true;

            var newBranchLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchNameField));

            mNewBranchEntry = ControlBuilder.TextBoxes.CreateTextBox();

            return EntriesPacker.CreateVPanel(
                mCreateNewBranchRadioButton,
                EntriesPacker.CreateEntriesHPanel(HORIZONTAL_ALIGNMENT, newBranchLabel, mNewBranchEntry));
        }

        Panel CreateExistingBranchSelectionArea()
        {
            mSelectExistingBranchRadioButton = ControlBuilder.Buttons.CreateRadioButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectExistingBranchCheck));
            mSelectExistingBranchRadioButton.IsChecked = false;
            mEventExceptionsCatcher.SetClickEvent(mSelectExistingBranchRadioButton, SelectExistingBranchCheck_Click);

            var targetBranchLabel = ControlBuilder.TextBlocks.CreateLabelTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.TargetBranch));

            mExistingBranchEntry = ControlBuilder.TextBoxes.CreateTextBox();
            // The existing-branch entry and Choose button start disabled because new-branch mode
            // starts checked. SelectExistingBranchCheck_Click enables them.
            mExistingBranchEntry.IsEnabled = false;

            mChooseTargetBranchButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChooseButton));
            mEventExceptionsCatcher.SetClickEvent(mChooseTargetBranchButton, ChooseTargetBranch_Click);
            mChooseTargetBranchButton.IsEnabled = false;

            return EntriesPacker.CreateVPanel(
                mSelectExistingBranchRadioButton,
                EntriesPacker.CreateEntriesHPanel(
                    HORIZONTAL_ALIGNMENT,
                    targetBranchLabel,
                    mExistingBranchEntry,
                    mChooseTargetBranchButton));
        }

        MoveChangesetsToBranchData mMoveChangesetsToBranchData;
        /// <summary>
        /// These control fields are assigned by BuildComponents and its two area builders.
        /// </summary>
        ProgressControlsForDialogs mProgressControls;
        TextBox mNewBranchEntry;
        TextBox mExistingBranchEntry;
        Button mOkButton;
        Button mCancelButton;
        RadioButton mCreateNewBranchRadioButton;
        RadioButton mSelectExistingBranchRadioButton;
        Button mChooseTargetBranchButton;

        /// <summary>
        /// Holds the last answer from the branch explorer. It is null until a branch is chosen, and
        /// again after the explorer returns null.
        /// </summary>
        BranchInfo mSelectedExistingBranch;
        readonly RepositorySpec mRepSpec;
        readonly GuiHelpEvents mGuiHelpEvents;

        /// <summary>
        /// These are the dialog width and the value EntriesPacker receives for each labelled row.
        /// </summary>
        const int DIALOG_WIDTH = 500;
        const int HORIZONTAL_ALIGNMENT = 140;
    }
}
