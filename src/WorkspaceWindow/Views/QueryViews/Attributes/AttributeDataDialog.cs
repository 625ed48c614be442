/*
 * Shows a modal dialog for creating or editing an attribute in a repository, and returns the
 * entered name and comment together with whether the user confirmed. The static entry points build
 * the dialog and await ShowDialog. They then read both fields into an AttributeData whose Result
 * is true only when the dialog closed with Ok. A null AttributeInfo means create mode, while a
 * non-null one pre-fills the fields and switches the title, explanation and primary button to edit
 * wording. Click handlers are attached through an exception catcher and are detached again by
 * Dispose, which the using blocks trigger.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Interactivity;

using Codice.CM.Common;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.Attributes;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes
{
    internal class AttributeDataDialog : PlasticDialog, IDisposable
    {
        internal TextBox NameTextField { get { return mAttributeNameTextField; } }
        internal TextBox CommentTextView { get { return mComments; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal TextBox NotificationLabel { get { return mProgressControls.NotificationLabel; } }

        /// <summary>
        /// Resolves the workspace's repository spec and runs the create flow against it, so the
        /// returned data carries that spec.
        /// </summary>
        internal static async Task<AttributeData> CreateAttributeInWkAsync(
            WorkspaceInfo wkInfo,
            Window window)
        {
            return await CreateAttributeInRepoAsync(
                Plastic.API.GetRepositorySpec(wkInfo),
                window);
        }

        internal static async Task<AttributeData> CreateAttributeInRepoAsync(
            RepositorySpec repSpec,
            Window window)
        {
            // Any exception while building or showing the dialog is reported through
            // ExceptionsHandler, and the caller gets default(AttributeData) instead of an
            // exception.
            try
            {
                using (AttributeDataDialog dialog = new AttributeDataDialog(
                           repSpec, null))
                {
                    DialogResult dialogResult =
                        await dialog.ShowDialog<DialogResult>(window);

                    // The fields are read even after a cancel, so callers must check Result before
                    // trusting the name and comment.
                    AttributeData result = dialog.GetAttributeData();
                    // Only DialogResult.Ok counts as confirmation; closing with Cancel or any
                    // other result sets Result to false.
                    result.Result = dialogResult == DialogResult.Ok;
                    return result;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return default(AttributeData);
            }
        }

        /// <summary>
        /// Same flow as creation, but the existing AttributeInfo is passed so the fields start
        /// pre-filled and the texts use edit wording.
        /// </summary>
        internal static async Task<AttributeData> EditAttributeAsync(
            RepositorySpec repSpec,
            AttributeInfo attributeInfo,
            Window window)
        {
            try
            {
                using (AttributeDataDialog dialog = new AttributeDataDialog(
                           repSpec,
                           attributeInfo))
                {
                    DialogResult dialogResult =
                        await dialog.ShowDialog<DialogResult>(window);

                    AttributeData result = dialog.GetAttributeData();
                    result.Result = dialogResult == DialogResult.Ok;
                    return result;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return default(AttributeData);
            }
        }

        internal AttributeDataDialog(
            RepositorySpec repSpec,
            AttributeInfo attributeInfo)
        {
            mRepSpec = repSpec;
            mAttributeInfo = attributeInfo;

            Width = DIALOG_WIDTH;

            // BuildComponents must run before the focus call below, because it is what creates
            // mAttributeNameTextField.
            BuildComponents(mAttributeInfo);

            // The returned task is not awaited, since a constructor cannot await.
            mAttributeNameTextField.SelectAllAndFocusAsync();
        }

        /// <summary>
        /// Detaches the two click handlers registered in BuildComponents; the static helpers reach
        /// it through their using blocks once ShowDialog has returned.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click);
        }

        /// <summary>
        /// Builds a new AttributeData from the current text on every call. It keeps the original
        /// AttributeInfo (null when creating), so consumers can tell a create from an edit.
        /// </summary>
        AttributeData GetAttributeData()
        {
            return new AttributeData(
                mRepSpec,
                mAttributeInfo,
                mAttributeNameTextField.Text,
                mComments.Text);
        }

        /// <summary>
        /// This handler never calls Close itself; the data, this dialog and the progress controls
        /// are handed to AttributeDataValidation instead.
        /// </summary>
        void OkButton_Click(object sender, EventArgs e)
        {
            AttributeDataValidation.AsyncValidation(
                GetAttributeData(),
                this,
                mProgressControls);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents(AttributeInfo attributeInfo)
        {
            PlasticLocalization.Name titleString;
            PlasticLocalization.Name explanationString;

            // A non-null attributeInfo means edit mode; null means create mode.
            if (attributeInfo != null)
            {
                titleString = PlasticLocalization.Name.EditAttributeDialogTitle;
                explanationString = PlasticLocalization.Name.EditAttributeDialogExplanation;
            }
            else
            {
                titleString = PlasticLocalization.Name.CreateAttributeDialogTitle;
                explanationString = PlasticLocalization.Name.CreateAttributeDialogExplanation;
            }

            Title = PlasticLocalization.GetString(titleString);

            SetTitle(Title);
            // The explanation text is formatted with the repository spec as its argument.
            SetExplanation(PlasticLocalization.GetString(
                explanationString, mRepSpec));

            // In create mode both ?. accesses yield null, and the area builders then leave their
            // fields empty.
            AddComponents(
                CreateNameArea(attributeInfo?.Name),
                CreateCommentArea(attributeInfo?.Comment));

            mOkButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(attributeInfo != null ?
                    PlasticLocalization.Name.SaveButton :
                    PlasticLocalization.Name.CreateButton));
            // IsDefault lets Enter trigger Ok, and IsCancel on the close button lets Escape
            // trigger Cancel.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CloseButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton);

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            // These controls are passed to the progress helper as the ones allowed while progress
            // shows; the comment box is not among them.
            Control[] allowedControlsWhileProgress = new Control[]
            {
                mOkButton, mCancelButton, mAttributeNameTextField
            };

            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                allowedControlsWhileProgress);
        }

        Panel CreateCommentArea(string comment)
        {
            return EntriesPacker.CreateVPanel(
                CreateCommentTextArea(comment),
                CreateCommentHelpArea());
        }

        Panel CreateNameArea(string name)
        {
            mAttributeNameTextField = TextBoxes.CreateTextBox();

            if (!string.IsNullOrEmpty(name))
                mAttributeNameTextField.Text = name;

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.AttributeNamePlusTypeLabel)),
                mAttributeNameTextField);
        }

        Panel CreateCommentTextArea(string comment)
        {
            // Created empty; text is assigned afterwards only when a non-empty comment was
            // supplied.
            mComments = TextBoxes.CreateTextBoxMultiline(string.Empty);
            mComments.Height = COMMENTS_HEIGHT;

            if (!string.IsNullOrEmpty(comment))
                mComments.Text = comment;

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.AttributeCommentLabel)),
                mComments);
        }

        Panel CreateCommentHelpArea()
        {
            TextBlock content =
                TextBlocks.CreateMultilineTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.AttributeCommentHelpLabel));

            return EntriesPacker.CreateEntryHPanel(
               HORIZONTAL_ALIGNMENT, content);
        }

        ProgressControlsForDialogs mProgressControls;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        TextBox mAttributeNameTextField;
        TextBox mComments;
        Button mOkButton;
        Button mCancelButton;

        const int DIALOG_WIDTH = 650;
        /// <summary>
        /// The same value is passed to the name, comment and help rows, so all three panels get the
        /// same first argument.
        /// </summary>
        const int HORIZONTAL_ALIGNMENT = 150;
        const int COMMENTS_HEIGHT = 200;

        /// <summary>
        /// Fixed at construction and copied into every AttributeData; together with the attribute
        /// info it identifies what is being created or edited.
        /// </summary>
        readonly RepositorySpec mRepSpec;
        /// <summary>
        /// Null in create mode; it selects the dialog texts and the primary button label.
        /// </summary>
        readonly AttributeInfo mAttributeInfo;
    }
}
