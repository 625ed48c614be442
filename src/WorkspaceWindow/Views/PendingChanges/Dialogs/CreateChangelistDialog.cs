/*
 * A modal dialog that creates a new changelist, or edits an existing one when a ChangeListInfo is
 * given. Both static entry points build the dialog, await ShowDialog, and then read the name,
 * description and persistence into a ChangelistCreationData. Its Result is true only when the
 * dialog closed with DialogResult.Ok. Any exception goes to ExceptionsHandler, and a new empty
 * ChangelistCreationData is returned. The OK button does not close the dialog: it hands the name,
 * the dialog and its progress controls to ChangelistCreationValidation, while Cancel closes with
 * DialogResult.Cancel. Disposing detaches both click handlers.
 */
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs
{
#nullable disable
    internal class CreateChangelistDialog : PlasticDialog, System.IDisposable
    {
        internal TextBox ChangelistNameEntry { get { return mChangelistName; } }

        internal TextBox DescriptionTextView { get { return mDescriptionTextView; } }

        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal Button ChangelistPersistentCheckbox { get { return mChangelistPersistentCheckbox; } }

        internal static async Task<ChangelistCreationData> CreateChangelistAsync(
            Codice.CM.Common.WorkspaceInfo wkInfo, Window window)
        {
            try
            {
                // Passing a null changelist puts the dialog in create mode. The using block
                // disposes the dialog, which unhooks the button handlers, only after the result
                // has been read.
                using (var dialog = new CreateChangelistDialog(wkInfo, null))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // The data is read even when the user cancelled, so callers must check Result
                    // before using the name or description.
                    ChangelistCreationData result = dialog.GetResultData();
                    result.Result = dialogResult == DialogResult.Ok;
                    return result;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                // On failure the returned object comes from the parameterless constructor, and
                // Result is not set here.
                return new ChangelistCreationData();
            }
        }

        internal static async Task<ChangelistCreationData> EditChangelistAsync(
            Codice.CM.Common.WorkspaceInfo wkInfo, Window window, ChangeListInfo changelistInfo)
        {
            try
            {
                using (CreateChangelistDialog dialog = new CreateChangelistDialog(wkInfo, changelistInfo))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    ChangelistCreationData result = dialog.GetResultData();
                    result.Result = dialogResult == DialogResult.Ok;
                    return result;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return new ChangelistCreationData();
            }
        }

        ChangelistCreationData mResultData = null;

        readonly EventExceptionsCatcher
            mEventExceptionsCatcher = new EventExceptionsCatcher();

        CreateChangelistDialog(
               Codice.CM.Common.WorkspaceInfo wkInfo,
               ChangeListInfo changelistInfo)
        {
            mWkInfo = wkInfo;
            mChangelistToEdit = changelistInfo;

            // This title is temporary. BuildComponents sets it again, with the edit title in edit
            // mode.
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.ChangelistNew);

            Width = DIALOG_WIDTH;

            BuildComponents();

            // The focus request is not awaited, so the constructor returns before focus is
            // actually applied.
            mChangelistName.FocusAsync();
        }

        /// <summary>
        /// This is an explicit interface implementation, so it runs through the using blocks above
        /// or through a cast to IDisposable.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton,
                CreateChangelistButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton,
                CancelButton_Click);
        }

        void CreateChangelistButton_Click(object sender, System.EventArgs e)
        {
            // In create mode the name always counts as changed. In edit mode string.Equals
            // compares ordinally, so renaming "Docs" to "docs" also counts as changed.
            bool bChangelistNameHasChanged = mChangelistToEdit == null ||
                !mChangelistToEdit.Name.Equals(mChangelistName.Text);

            ChangelistCreationValidation.Validation(
                mWkInfo,
                mChangelistName.Text,
                bChangelistNameHasChanged,
                this,
                mProgressControls);
        }

        void CancelButton_Click(object sender, System.EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// A new ChangeListInfo is built from the controls, even in edit mode, and its type is
        /// always Regular. The object being edited is never modified.
        /// </summary>
        ChangelistCreationData GetResultData()
        {
            ChangeListInfo ret = new ChangeListInfo();
            ret.Name = mChangelistName.Text;
            ret.Description = mDescriptionTextView.Text;
            ret.IsPersistent = mChangelistPersistentCheckbox.IsChecked.Value;
            ret.Type = ChangeListType.Regular;

            mResultData = new ChangelistCreationData(ret);

            return mResultData;
        }

        void BuildComponents()
        {
            // Edit mode is chosen solely by whether a changelist to edit was supplied.
            bool isEditMode = mChangelistToEdit != null;

            PlasticLocalization.Name changelistTitleName = isEditMode ?
                 PlasticLocalization.Name.ChangelistEditTitle :
                 PlasticLocalization.Name.ChangelistNew;

            PlasticLocalization.Name changelistExplanationName = isEditMode ?
                 PlasticLocalization.Name.ChangelistEditExplanation :
                 PlasticLocalization.Name.ChangelistNewExplanation;

            Title = PlasticLocalization.GetString(changelistTitleName);
            SetTitle(PlasticLocalization.GetString(changelistTitleName));
            SetExplanation(PlasticLocalization.GetString(changelistExplanationName));

            // In create mode the name and description start empty and the persistent checkbox
            // starts unchecked.
            AddComponents(
                CreateChangeListNameArea(isEditMode ? mChangelistToEdit.Name : null),
                CreateDescriptionArea(isEditMode ? mChangelistToEdit.Description : null),
                CreateCheckButtonsArea(isEditMode ? mChangelistToEdit.IsPersistent : false)
            );

            // The validation area on the left of the buttons supplies the progress indicator and
            // label that mProgressControls uses during validation.
            ValidationArea warningArea = new ValidationArea();
            AddLeftPanelInButtonsArea(warningArea);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(PlasticLocalization.GetString(
               isEditMode ? PlasticLocalization.Name.SaveButton : PlasticLocalization.Name.CreateButton));

            // With IsDefault set, pressing Enter triggers OK and so runs validation.
            mOkButton.IsDefault = true;

            mEventExceptionsCatcher.SetClickEvent(
                mOkButton,
                CreateChangelistButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton,
                CancelButton_Click);

            AddButtons(mOkButton, mCancelButton, null);

            // The OK button is the only control handed to the progress controls together with the
            // warning area's indicator and label.
            mProgressControls = new ProgressControlsForDialogs(
                warningArea.Progress, warningArea.Label,
                new Control[] { mOkButton });
        }

        Panel CreateChangeListNameArea(
            string name)
        {
            mChangelistName = ControlBuilder.TextBoxes.CreateTextBox();

            // A null or empty name leaves the text box blank.
            if (!string.IsNullOrEmpty(name))
                mChangelistName.Text = name;

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                   PlasticLocalization.GetString(PlasticLocalization.Name.ChangelistNameLabel)),
                mChangelistName
            );
        }

        Panel CreateDescriptionArea(
            string description)
        {
            mDescriptionTextView = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            mDescriptionTextView.Height = DESCRIPTION_TEXTBOX_HEIGHT;

            if (!string.IsNullOrEmpty(description))
                mDescriptionTextView.Text = description;

            return EntriesPacker.CreateEntriesHPanel(
               HORIZONTAL_ALIGNMENT,
               ControlBuilder.TextBlocks.CreateTextBlock(
                  PlasticLocalization.GetString(PlasticLocalization.Name.ChangelistDescriptionLabel)),
               mDescriptionTextView
            );
        }

        Panel CreateCheckButtonsArea(bool isPersistent)
        {
            mChangelistPersistentCheckbox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangelistCreatePersistent));

            mChangelistPersistentCheckbox.IsChecked = isPersistent;

            Panel persistentPanel = EntriesPacker.CreateEntryHPanel(
                HORIZONTAL_ALIGNMENT,
                mChangelistPersistentCheckbox
            );

            // The checkbox row is wrapped in a vertical panel so it stacks like the other entry
            // areas.
            return EntriesPacker.CreateVPanel(persistentPanel);
        }

        PlasticGui.IProgressControls mProgressControls;

        Avalonia.Controls.CheckBox mChangelistPersistentCheckbox;
        Button mOkButton;
        Button mCancelButton;
        TextBox mChangelistName;
        TextBox mDescriptionTextView;

        readonly Codice.CM.Common.WorkspaceInfo mWkInfo;
        readonly ChangeListInfo mChangelistToEdit;

        /// <summary>
        /// DIALOG_WIDTH is the window width. HORIZONTAL_ALIGNMENT is passed to every entry panel so
        /// their labels line up, and the description box gets a fixed height.
        /// </summary>
        const int DIALOG_WIDTH = 650;
        const int HORIZONTAL_ALIGNMENT = 70;
        const int DESCRIPTION_TEXTBOX_HEIGHT = 150;
    }
}
