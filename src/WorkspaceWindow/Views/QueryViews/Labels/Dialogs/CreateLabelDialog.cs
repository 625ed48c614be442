/*
 * A modal Avalonia dialog that collects a new label's name, comments, target changeset and two
 * options, and returns them as a LabelCreationData. CreateLabelAsync builds the dialog, awaits
 * ShowDialog and then reads the fields back through GetResultData however the dialog was closed,
 * setting Result to true only for DialogResult.Ok. The constructor builds the controls first and
 * then fills the read-only changeset box with the workspace's current changeset. The Browse button
 * can replace that value with a changeset picked in a ChangesetExplorerDialog, and Create passes a
 * freshly built LabelCreationData to LabelCreationValidation.AsyncValidation. Click handlers are
 * registered through an EventExceptionsCatcher and removed again in Dispose.
 */
using System;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Exceptions;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews.Labels;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels.Dialogs
{
    internal class CreateLabelDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// NotificationLabel is read from mProgressControls, which BuildComponents creates during
        /// construction, so it is available as soon as the dialog exists.
        /// </summary>
        internal TextBox LabelNameEntry { get { return mLabelName; } }
        internal TextBox CommentsTextView { get { return mCommentsTextView; } }
        internal TextBox ChangesetEntry { get { return mChangesetEntry; } }
        internal TextBox NotificationLabel { get { return mProgressControls.NotificationLabel; } }
        internal Button ExploreChangesetsButton { get { return mExploreChangesetButton; } }
        internal Button LabelAllXlinkedRepositories { get { return mLabelAllXlinkedRepositoriesCheckButton; } }
        internal Button CreateButton { get { return mCreateButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        internal RepositorySpec RepSpec { get { return mRepSpec; } }

        /// <summary>
        /// Any exception raised while showing the dialog or reading its data goes to
        /// ExceptionsHandler, and the caller gets a default-constructed LabelCreationData instead
        /// of an exception.
        /// </summary>
        internal static async Task<LabelCreationData> CreateLabelAsync(
            WorkspaceInfo wkInfo,
            Window window,
            GuiHelpEvents guiHelpEvents)
        {
            try
            {
                using (CreateLabelDialog dialog = new CreateLabelDialog(wkInfo, guiHelpEvents))
                {
                    DialogResult dialogResult =
                        await dialog.ShowDialog<DialogResult>(window);

                    // This runs after Cancel too. long.Parse is reliable here because the
                    // changeset box is read-only and is filled only from a long or a changeset id.
                    LabelCreationData result = dialog.GetResultData();
                    result.Result = dialogResult == DialogResult.Ok;
                    return result;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return new LabelCreationData();
            }
        }

        /// <summary>
        /// The using block in CreateLabelAsync calls this after ShowDialog returns. It unhooks the
        /// three click handlers that BuildComponents and CreateChangesetArea registered.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mExploreChangesetButton, ExploreChangesetsButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateButton, CreateLabelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click);
        }

        /// <summary>
        /// Holds the last object GetResultData built, so that XlinksToLabel carries over between
        /// Create attempts. It stays null until the first call.
        /// </summary>
        LabelCreationData mResultData = null;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher(); 

        CreateLabelDialog(
            WorkspaceInfo wkInfo,
            GuiHelpEvents guiHelpEvents)
        {
            mGuiHelpEvents = guiHelpEvents;
            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.LabelCreateDialogTitle);
            Width = DIALOG_WIDTH;
            BuildComponents();

            mWkInfo = wkInfo;
            // The repository spec is resolved once, and RepSpec keeps that value even when the
            // user browses to another changeset.
            mRepSpec = PlasticGui.Plastic.API.GetRepositorySpec(wkInfo);
            mCurrentChangeset = PlasticGui.Plastic.API.GetCurrentChangesetOnWorkspace(wkInfo);

            mChangesetEntry.Text = mCurrentChangeset.ToString();

            // Gives the name box keyboard focus when the dialog opens.
            mLabelName.FocusAsync();
        }

        /// <summary>
        /// Builds a new object on every call from the current control values and copies
        /// XlinksToLabel from the previous object. On the first call there is no previous object,
        /// so null is passed. For example, the text "42" becomes changeset 42.
        /// </summary>
        LabelCreationData GetResultData()
        {
            mResultData = new LabelCreationData(
                mRepSpec,
                long.Parse(mChangesetEntry.Text),
                mLabelName.Text,
                mCommentsTextView.Text,
                mLabelContentDependentCheckButton.IsChecked.Value,
                mLabelAllXlinkedRepositoriesCheckButton.IsChecked.Value,
                mResultData?.XlinksToLabel);

            return mResultData;
        }

        /// <summary>
        /// This is an async void handler, so nothing awaits it, and its exceptions are handled in
        /// the catch below rather than passed to a caller.
        /// </summary>
        async void ExploreChangesetsButton_Clicked(object sender, EventArgs args)
        {
            try
            {
                ChangesetInfo chosenChangeset = await ChangesetExplorerDialog.AskForChangesetAsync(
                    this, mWkInfo, mGuiHelpEvents);

                // A null result leaves the current changeset unchanged.
                if (chosenChangeset == null)
                    return;

                mChangesetEntry.Text = chosenChangeset.ChangesetId.ToString();

                // Clears the carried XlinksToLabel so that the next GetResultData does not reuse
                // xlinks collected for the previous changeset.
                if (mResultData != null)
                    mResultData.XlinksToLabel = null;
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Does not close the dialog itself. It only hands the current data, the dialog and
        /// mProgressControls to AsyncValidation.
        /// </summary>
        void CreateLabelButton_Click(object sender, EventArgs e)
        {
            LabelCreationValidation.AsyncValidation(
                GetResultData(), this, mProgressControls);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            // A Cancel result makes CreateLabelAsync set Result to false.
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// The order of steps matters: mCreateButton must exist before ProgressControlsForDialogs
        /// is built around it. The ValidationArea's Progress and Label are the controls that the
        /// progress controls drive.
        /// </summary>
        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.LabelCreateDialogTitle));

            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreateLabelDialogDescription));

            AddComponents(
                CreateLabelNameArea(),
                CreateCommentsArea(),
                CreateChangesetArea(),
                CreateCheckButtonsArea());

            ValidationArea validationArea = new ValidationArea();

            AddLeftPanelInButtonsArea(validationArea);

            mCreateButton = ControlBuilder.Buttons.CreatePrimaryButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CreateLabelButton));
            // IsDefault makes Enter trigger Create, and IsCancel on the cancel button makes Escape
            // trigger Cancel.
            mCreateButton.IsDefault = true;

            mEventExceptionsCatcher.SetClickEvent(mCreateButton, CreateLabelButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                     PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mCreateButton, mCancelButton, null);

            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label, mCreateButton);
        }

        Panel CreateLabelNameArea()
        {
            mLabelName = ControlBuilder.TextBoxes.CreateTextBox();

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LabelNameText)),
                mLabelName);
        }

        Panel CreateCommentsArea()
        {
            mCommentsTextView = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);

            mCommentsTextView.Height = COMMENTS_TEXTBOX_HEIGHT;

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LabelCommentsTextHint)),
                mCommentsTextView);
        }

        Panel CreateChangesetArea()
        {
            mChangesetEntry = ControlBuilder.TextBoxes.CreateTextBox();
            // Being read-only, the box changes only through Browse, which keeps its text a number
            // that GetResultData can parse.
            mChangesetEntry.IsReadOnly = true;

            mExploreChangesetButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.BrowseText));

            mEventExceptionsCatcher.SetClickEvent(
                mExploreChangesetButton, ExploreChangesetsButton_Clicked);

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LabelChangesetHint)),
                mChangesetEntry,
                mExploreChangesetButton);
        }

        /// <summary>
        /// Builds the two option check boxes, each in its own row, and stacks them vertically.
        /// GetResultData reads their IsChecked values directly.
        /// </summary>
        Panel CreateCheckButtonsArea()
        {
            mLabelAllXlinkedRepositoriesCheckButton = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.LabelAllXlinkedRepositories));

            mLabelContentDependentCheckButton = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.LabelContentDependent));

            Panel labelAllXlinkedRepositoriesPanel = EntriesPacker.CreateEntryHPanel(
                HORIZONTAL_ALIGNMENT,
                mLabelAllXlinkedRepositoriesCheckButton);

            Panel labelContentDependentPanel = EntriesPacker.CreateEntryHPanel(
                HORIZONTAL_ALIGNMENT,
                mLabelContentDependentCheckButton);

            return EntriesPacker.CreateVPanel(
                labelAllXlinkedRepositoriesPanel,
                labelContentDependentPanel);
        }

        TextBox mLabelName;
        TextBox mCommentsTextView;
        TextBox mChangesetEntry;
        Button mExploreChangesetButton;
        CheckBox mLabelAllXlinkedRepositoriesCheckButton;
        CheckBox mLabelContentDependentCheckButton;
        Button mCreateButton;
        Button mCancelButton;

        ProgressControlsForDialogs mProgressControls;

        /// <summary>
        /// Used only to put the initial value in the changeset box.
        /// </summary>
        readonly long mCurrentChangeset;
        readonly RepositorySpec mRepSpec;
        readonly WorkspaceInfo mWkInfo;
        readonly GuiHelpEvents mGuiHelpEvents;
        /// <summary>
        /// The dialog width and the comments box height, in Avalonia's device-independent units.
        /// HORIZONTAL_ALIGNMENT is passed to every EntriesPacker row.
        /// </summary>
        const int DIALOG_WIDTH = 550;
        const int HORIZONTAL_ALIGNMENT = 150;
        const int COMMENTS_TEXTBOX_HEIGHT = 150;
    }
}
