/*
 * Shows a dialog with a label, one text box, Ok and Cancel buttons, and a validation area beside
 * the buttons. Ok doesn't close the dialog itself: it passes the current text, the dialog as its
 * closer and the progress controls to the caller's validation. Cancel closes the dialog with a
 * cancel result. Disposing removes the two click handlers that BuildComponents registered.
 */
using System;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticGui;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// Asks for one line of text. Ok hands the text to the caller's validation, which closes the
    /// dialog through the closer when the text is good, or shows why not in the notification label.
    /// </summary>
    internal class InputTextDialog : PlasticDialog, IDisposable
    {
        internal TextBox NameEntry { get { return mNameEntry; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal TextBox NotificationLabel { get { return mProgressControls.NotificationLabel; } }

        internal InputTextDialog(
            int dialogWidth,
            int horizontalAlignment,
            string title,
            string explanation,
            string entryLabel,
            string okButtonText,
            string initialText,
            Action<string, IPlasticDialogCloser, ProgressControlsForDialogs> validation)
        {
            mValidation = validation;

            Title = title;
            Width = dialogWidth;

            BuildComponents(horizontalAlignment, title, explanation, entryLabel, okButtonText, initialText);

            // Runs after BuildComponents, which creates the text box. The initial text is
            // selected, so typing replaces it.
            mNameEntry.SelectAllAndFocusAsync();
        }

        void IDisposable.Dispose()
        {
            // Removes the same handler delegates that BuildComponents set, through the same
            // catcher.
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            // The text is passed exactly as typed, and the validation alone decides whether the
            // dialog closes.
            mValidation(mNameEntry.Text, this, mProgressControls);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents(
            int horizontalAlignment,
            string title,
            string explanation,
            string entryLabel,
            string okButtonText,
            string initialText)
        {
            SetTitle(title);
            SetExplanation(explanation);

            // A null initial text starts the box empty.
            mNameEntry = ControlBuilder.TextBoxes.CreateTextBox(initialText ?? string.Empty);

            AddComponents(EntriesPacker.CreateEntriesHPanel(
                horizontalAlignment,
                ControlBuilder.TextBlocks.CreateTextBlock(entryLabel),
                mNameEntry));

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(okButtonText);
            // IsDefault makes Enter press Ok, and IsCancel below makes Escape press Cancel.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton);

            // Built last because it needs the Ok button and the validation area's progress control
            // and label. The validation receives it to report its progress or its errors.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label, mOkButton);
        }

        TextBox mNameEntry;
        Button mOkButton;
        Button mCancelButton;
        ProgressControlsForDialogs mProgressControls;

        readonly Action<string, IPlasticDialogCloser, ProgressControlsForDialogs> mValidation;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
