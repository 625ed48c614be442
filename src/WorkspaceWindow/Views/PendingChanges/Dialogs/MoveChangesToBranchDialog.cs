/*
 * Asks where pending changes should be moved: either to a new branch named in a text box, or to an
 * existing branch picked through the branches explorer, plus whether to skip checking them in.
 * MoveChangesToBranchAsync shows the dialog and, after it closes, builds a result from the
 * check-in mode, the target branch held by the shared MoveChangesToBranchData, and whether the
 * dialog ended with Ok. Pressing OK copies the chosen mode, the picked branch and the typed name
 * into that shared data. It then hands the data to MoveChangesActions.AsyncSetUpTargetBranch
 * together with the progress controls. The two radio-button handlers keep the options mutually
 * exclusive and enable only the input that belongs to the checked option.
 */
using System;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.CM.Common;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.PendingChanges;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs
{
    internal class MoveChangesToBranchDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// The result object is read after the dialog closes whatever the outcome, so
        /// MoveChangesMode and TargetBranch are filled even on cancel. Only Result tells the caller
        /// whether the dialog closed with Ok. Any exception is passed to ExceptionsHandler and
        /// produces a freshly constructed MoveChangesToBranchResult instead.
        /// </summary>
        internal static async Task<MoveChangesToBranchResult> MoveChangesToBranchAsync(
            Window parent,
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchInfo workingBranch,
            GuiHelpEvents guiHelpEvents)
        {
            try
            {
                using (MoveChangesToBranchDialog dialog = new MoveChangesToBranchDialog(
                    wkInfo, repSpec, workingBranch, guiHelpEvents))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(parent);
                    MoveChangesToBranchResult result = dialog.GetMoveChangesToBranchResult();
                    result.Result = dialogResult == DialogResult.Ok;
                    return result;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return new MoveChangesToBranchResult();
            }
        }

        /// <summary>
        /// The data object is created before BuildComponents, and the focus call comes after it
        /// because mNewBranchEntry only exists once BuildComponents has run. The focus call is not
        /// awaited, so the constructor does not wait for focus to be applied.
        /// </summary>
        private MoveChangesToBranchDialog(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchInfo workingBranch,
            GuiHelpEvents guiHelpEvents)
        {
            mRepSpec = repSpec;
            mMoveChangesToBranchData = new MoveChangesToBranchData(
                wkInfo, repSpec, workingBranch);
            mGuiHelpEvents = guiHelpEvents;

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.MoveChangesToBranchDialogTitle);
            Width = DIALOG_WIDTH;

            BuildComponents(workingBranch);

            mNewBranchEntry.SelectAllAndFocusAsync();
        }

        /// <summary>
        /// Detaches every handler attached in the build methods: OK, Cancel, both radio buttons and
        /// the Choose button.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateNewBranchRadioButton, CreateNewBranchCheck_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mChooseTargetBranchButton, ChooseTargetBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mSelectExistingBranchRadioButton, SelectExistingBranchCheck_Clicked);
        }

        /// <summary>
        /// Being async void, this handler catches its own exceptions, because nothing awaits it.
        /// The query is "find branch on repository '…'" with mRepSpec inserted through
        /// string.Format. The explorer's answer is stored even when null, and in that case the text
        /// box keeps its previous text.
        /// </summary>
        private async void ChooseTargetBranch_Click(object sender, EventArgs e)
        {
            try
            {
                string query = string.Format("{0} on repository '{1}'",
                    "find branch",
                    mRepSpec);

                mSelectedExistingBranch = await BranchesExplorerDialog.AskForBranchAsync(
                    this,
                    query,
                    mGuiHelpEvents);

                if (mSelectedExistingBranch == null)
                    return;

                mExistingBranchEntry.Text = mSelectedExistingBranch.BranchName;
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The handler acts only when the click leaves this radio button checked. It then enables
        /// the new-name box, disables the Choose button and clears the other radio button by hand.
        /// </summary>
        private void CreateNewBranchCheck_Clicked(object sender, EventArgs e)
        {
            if (mCreateNewBranchRadioButton.IsChecked != true)
                return;

            mNewBranchEntry.IsEnabled = true;
            mChooseTargetBranchButton.IsEnabled = false;
            mSelectExistingBranchRadioButton.IsChecked = false;
        }

        /// <summary>
        /// Mirror of CreateNewBranchCheck_Clicked: it enables Choose, disables the new-name box and
        /// unchecks the create-new option.
        /// </summary>
        private void SelectExistingBranchCheck_Clicked(object sender, EventArgs e)
        {
            if (mSelectExistingBranchRadioButton.IsChecked != true)
                return;

            mNewBranchEntry.IsEnabled = false;
            mChooseTargetBranchButton.IsEnabled = true;
            mCreateNewBranchRadioButton.IsChecked = false;
        }

        private void CancelButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Both the picked existing branch and the typed new name are copied whatever the mode,
        /// with the mode recorded next to them. This method does not close the dialog itself; the
        /// dialog and its progress controls are passed to AsyncSetUpTargetBranch.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            MoveChangesBranchMode branchMode = GetSelectedBranchMode();

            mMoveChangesToBranchData.MoveChangesBranchMode = branchMode;
            mMoveChangesToBranchData.SelectedExistingBranch = mSelectedExistingBranch;
            mMoveChangesToBranchData.NewBranchName = mNewBranchEntry.Text;

            MoveChangesActions.AsyncSetUpTargetBranch(
                this, mProgressControls, mMoveChangesToBranchData);
        }

        /// <summary>
        /// Any state other than a checked create-new radio button, including a null IsChecked,
        /// counts as ExistingBranch.
        /// </summary>
        private MoveChangesBranchMode GetSelectedBranchMode()
        {
            if (mCreateNewBranchRadioButton.IsChecked == true)
                return MoveChangesBranchMode.NewBranch;

            return MoveChangesBranchMode.ExistingBranch;
        }

        /// <summary>
        /// Checking in is the default. Only an explicitly checked box (IsChecked == true) selects
        /// DoNotCheckin.
        /// </summary>
        private MoveChangesMode GetSelectedMoveChangesMode()
        {
            if (mDoNotCheckinChangesCheckButton.IsChecked == true)
                return MoveChangesMode.DoNotCheckin;

            return MoveChangesMode.CheckinChanges;
        }

        /// <summary>
        /// TargetBranch is taken from the shared data object rather than from the dialog's
        /// controls.
        /// </summary>
        private MoveChangesToBranchResult GetMoveChangesToBranchResult()
        {
            MoveChangesToBranchResult result = new MoveChangesToBranchResult();
            result.MoveChangesMode = GetSelectedMoveChangesMode();
            result.TargetBranch = mMoveChangesToBranchData.TargetBranch;
            return result;
        }

        /// <summary>
        /// The check box is created first because AddComponents packs it in. The progress controls
        /// come last because they need both the validation area and mOkButton.
        /// </summary>
        private void BuildComponents(BranchInfo workingBranch)
        {
            mDoNotCheckinChangesCheckButton = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.MoveChangesDoNotCheckin));

            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.MoveChangesToBranchDialogTitle));
            AddComponents(
                CreateNewBranchCreationArea(workingBranch),
                CreateExistingBranchSelectionArea(),
                EntriesPacker.CreateVPanel(mDoNotCheckinChangesCheckButton));

            ValidationArea validationArea = new ValidationArea();

            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = Buttons.CreatePrimaryButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.YesButton));

            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(
                mOkButton, OkButton_Click);

            mCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.NoButton));

            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton);

            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                mOkButton);
        }

        /// <summary>
        /// The create-new option starts checked, so the new-name box starts enabled and the Choose
        /// button disabled. The subtitle inserts the working branch's name into the localized text.
        /// </summary>
        private Panel CreateNewBranchCreationArea(BranchInfo workingBranch)
        {
            mCreateNewBranchRadioButton = Buttons.CreateRadioButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateNewBranchOption));

            mCreateNewBranchRadioButton.FontWeight = FontWeight.Bold;
            mEventExceptionsCatcher.SetClickEvent(
                mCreateNewBranchRadioButton, CreateNewBranchCheck_Clicked);
            // default selected option
            mCreateNewBranchRadioButton.IsChecked = true;

            var subtitle = TextBlocks.CreateMultilineTextBlock(string.Format(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesToBranchCreateNewSubtitle),
                workingBranch.BranchName));
            subtitle.Padding = new Thickness(LABEL_LEFT_MARGIN, 0, 0, VERTICAL_PADDING);

            var panel = EntriesPacker.CreateVPanel(
                mCreateNewBranchRadioButton, subtitle, CreateNewBranchNamePanel());
            panel.Margin = new Thickness(0, 0, 0, VERTICAL_PADDING);
            return panel;
        }

        /// <summary>
        /// The name box starts with a localized suggested name. SelectAllAndFocusAsync in the
        /// constructor selects that text so typing replaces it.
        /// </summary>
        private Panel CreateNewBranchNamePanel()
        {
            var newBranchLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesToBranchNewBranchName));
            newBranchLabel.Padding = new Thickness(LABEL_LEFT_EXTRA_MARGIN, 0, 0, 0);

            mNewBranchEntry = TextBoxes.CreateTextBox();
            mNewBranchEntry.Width = TEXT_INPUT_WIDTH;
            mNewBranchEntry.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.MoveChangesToBranchNameSuggestion);

            return EntriesPacker.CreateHPanel(5,
                newBranchLabel, mNewBranchEntry);
        }

        /// <summary>
        /// This radio button starts unchecked, and its subtitle joins two localized explanations on
        /// separate lines.
        /// </summary>
        private Panel CreateExistingBranchSelectionArea()
        {
            mSelectExistingBranchRadioButton = Buttons.CreateRadioButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesToBranchSelectTarget));

            mSelectExistingBranchRadioButton.FontWeight = FontWeight.Bold;
            mEventExceptionsCatcher.SetClickEvent(
                mSelectExistingBranchRadioButton, SelectExistingBranchCheck_Clicked);

            var subtitle = TextBlocks.CreateMultilineTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesToBranchMergeExplanation) +
                Environment.NewLine +
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesToBranchExistingExplanation));
            subtitle.Padding = new Thickness(LABEL_LEFT_MARGIN, 0, 0, VERTICAL_PADDING);

            var panel = EntriesPacker.CreateVPanel(
                mSelectExistingBranchRadioButton, subtitle, CreateExistingBranchNamePanel());
            panel.Margin = new Thickness(0, 0, 0, VERTICAL_PADDING);
            return panel;
        }

        /// <summary>
        /// The existing-branch box is disabled and stays so in this class. Its text is set only by
        /// ChooseTargetBranch_Click, and the Choose button starts disabled until the
        /// existing-branch option is checked.
        /// </summary>
        private Panel CreateExistingBranchNamePanel()
        {
            var existingBranchLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveChangesToBranchTargetEntryLabel));
            existingBranchLabel.Padding = new Thickness(LABEL_LEFT_EXTRA_MARGIN, 0, 0, 0);

            mExistingBranchEntry = TextBoxes.CreateTextBox();
            mExistingBranchEntry.MinWidth = TEXT_INPUT_WIDTH;
            mExistingBranchEntry.IsEnabled = false;

            mChooseTargetBranchButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChooseButton));

            mEventExceptionsCatcher.SetClickEvent(
                mChooseTargetBranchButton, ChooseTargetBranch_Click);

            mChooseTargetBranchButton.IsEnabled = false;

            return EntriesPacker.CreateHPanel(5,
                existingBranchLabel, mExistingBranchEntry, mChooseTargetBranchButton);
        }

        ProgressControlsForDialogs mProgressControls;
        CheckBox mDoNotCheckinChangesCheckButton;
        RadioButton mCreateNewBranchRadioButton;
        TextBox mNewBranchEntry;
        RadioButton mSelectExistingBranchRadioButton;
        TextBox mExistingBranchEntry;
        Button mChooseTargetBranchButton;
        Button mOkButton;
        Button mCancelButton;

        /// <summary>
        /// Holds the last answer from the branches explorer, including null, and OkButton_Click
        /// passes it on as is.
        /// </summary>
        BranchInfo mSelectedExistingBranch;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly MoveChangesToBranchData mMoveChangesToBranchData;
        readonly RepositorySpec mRepSpec;

        const int TEXT_INPUT_WIDTH = 200;
        /// <summary>
        /// Subtitles are indented 25 units and entry labels 35, so each label sits further right
        /// than the subtitle above it.
        /// </summary>
        const int LABEL_LEFT_MARGIN = 25;
        const int LABEL_LEFT_EXTRA_MARGIN = 35;
        const int VERTICAL_PADDING = 10;
        const int DIALOG_WIDTH = 640;
    }
}
