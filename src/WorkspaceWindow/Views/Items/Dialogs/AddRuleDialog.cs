/*
 * Shows a modal dialog where the user picks a source branch and a destination branch and returns
 * them as a user-defined expansion rule. Each branch is picked through a branch explorer dialog
 * whose query is limited to that side's repository. CreateRuleAsync builds the dialog and awaits
 * it. It reads the two chosen BranchInfo fields only when the result is OK, and it turns any
 * exception into a handled error and a null result. The text boxes are read-only, so only the
 * Choose handlers fill them, and each handler sets the text and the matching BranchInfo together.
 * Click handlers are attached through one EventExceptionsCatcher while the controls are built, and
 * Dispose, run by the using block in CreateRuleAsync, detaches them.
 */
using System;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.Help;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs
{
    internal class AddRuleDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// Accessors for the built controls; they are set by BuildComponents during construction
        /// and stay null before it runs.
        /// </summary>
        internal TextBox SourceBranchTextField { get { return mSourceBranch; } }
        internal TextBox DestinationBranchTextField { get { return mDestinationBranch; } }
        internal Button ChooseSourceBranchButton { get { return mChooseSourceBranch; } }
        internal Button ChooseDestinationBranchButton { get { return mChooseDestinationBranch; } }
        internal Button CreateButton { get { return mCreateButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        /// <summary>
        /// Returns null when the dialog ends with any result other than OK or when an exception is
        /// thrown; otherwise returns a rule with both chosen branches and IsUserDefined set to
        /// true.
        /// </summary>
        internal static async Task<ExpansionRuleData> CreateRuleAsync(
            RepositorySpec sourceRepository,
            RepositorySpec destinationRepository,
            Window window,
            GuiHelpEvents guiHelpEvents)
        {
            try
            {
                // The using block calls the explicit IDisposable.Dispose after the dialog closes,
                // on every path out of this block, which detaches the four click handlers.
                using (AddRuleDialog dialog = new AddRuleDialog(
                    sourceRepository,
                    destinationRepository,
                    guiHelpEvents))
                {
                    // Any result other than OK counts as a cancellation, including the Cancel
                    // button and Escape, because the Cancel button has IsCancel set.
                    if (await dialog.ShowDialog<DialogResult>(window) != DialogResult.OK)
                        return null;

                    // Both infos are non-null here. OK is only produced after both text boxes
                    // passed the empty check, and the text boxes can only be filled by the Choose
                    // handlers, which set the matching info at the same time.
                    return new ExpansionRuleData()
                    {
                        SourceBranch = dialog.mSourceBranchInfo,
                        DestinationBranch = dialog.mDestinationBranchInfo,
                        IsUserDefined = true
                    };
                }
            }
            catch (Exception ex)
            {
                // Errors from building or showing the dialog are reported here and not rethrown,
                // so callers get null, the same as on cancel.
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Removes the handlers attached in BuildComponents, CreateSourceBranchArea and
        /// CreateDestinationBranchArea. It uses the same catcher instance that attached them.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mChooseSourceBranch, ChooseSourceBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mChooseDestinationBranch, ChooseDestinationBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateButton, CreateButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click);
        }

        /// <summary>
        /// Private, so instances are only created through CreateRuleAsync. The repositories are
        /// stored before BuildComponents runs, so they are ready for the Choose handlers' queries.
        /// </summary>
        AddRuleDialog(
            RepositorySpec sourceRepository,
            RepositorySpec destinationRepository,
            GuiHelpEvents guiHelpEvents)
        {
            mSourceRepository = sourceRepository;
            mDestinationRepository = destinationRepository;
            mGuiHelpEvents = guiHelpEvents;

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.AddRuleDialogTitle);

            Width = DIALOG_WIDTH;

            BuildComponents();

            // Focus can only be set after BuildComponents, because mSourceBranch is created inside
            // it.
            mSourceBranch.FocusAsync();
        }

        /// <summary>
        /// Declared async void because it is an event handler. The try/catch keeps an exception
        /// from the awaited branch picker from escaping the handler.
        /// </summary>
        async void ChooseSourceBranch_Click(object sender, EventArgs args)
        {
            try
            {
                // For example, a repository whose ToString() gives "repo@server" produces the
                // query "find branch on repository 'repo@server'".
                string query = string.Format("{0} on repository '{1}'",
                    "find branch",
                    mSourceRepository.ToString());

                BranchInfo chosenBranch = await ExplorerDialogs.BranchesExplorerDialog.AskForBranchAsync(
                    this, query, mGuiHelpEvents);

                // Null means the picker was dismissed without a choice; the earlier selection, if
                // any, stays as it was.
                if (chosenBranch == null)
                    return;

                // Setting the text together with the info is what lets CreateButton_Click check
                // only the text and still guarantee the info.
                mSourceBranch.Text = chosenBranch.Name;
                mSourceBranchInfo = chosenBranch;
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        async void ChooseDestinationBranch_Click(object sender, EventArgs args)
        {
            try
            {
                // Same query shape as the source picker, but limited to the destination
                // repository.
                string query = string.Format("{0} on repository '{1}'",
                    "find branch",
                    mDestinationRepository.ToString());

                BranchInfo chosenBranch = await ExplorerDialogs.BranchesExplorerDialog.AskForBranchAsync(
                    this, query, mGuiHelpEvents);

                if (chosenBranch == null)
                    return;

                mDestinationBranch.Text = chosenBranch.Name;
                mDestinationBranchInfo = chosenBranch;
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// The source is checked first, so when both boxes are empty only the source-missing error
        /// is shown.
        /// </summary>
        void CreateButton_Click(object sender, EventArgs e)
        {
            if (!ValidateEmptyField(mSourceBranch.Text, PlasticLocalization.Name.AddRuleDialogSourceBranchMissing))
                return;

            if (!ValidateEmptyField(mDestinationBranch.Text, PlasticLocalization.Name.AddRuleDialogDestinationBranchMissing))
                return;

            Close(DialogResult.OK);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// For non-empty text, clears any error shown earlier and returns true. For null or "",
        /// shows the localized error in the validation area and returns false.
        /// </summary>
        bool ValidateEmptyField(string field, PlasticLocalization.Name error)
        {
            if (!string.IsNullOrEmpty(field))
            {
                mProgressControls.HideProgress();
                return true;
            }

            mProgressControls.ShowError(PlasticLocalization.GetString(error));
            return false;
        }

        /// <summary>
        /// Steps run in this order because the progress controls, created last, need the validation
        /// area and both buttons to exist already.
        /// </summary>
        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.AddRuleDialogTitle));
            SetExplanation(PlasticLocalization.GetString(PlasticLocalization.Name.AddRuleDialogExplanation));

            AddComponents(new Control[]
            {
                CreateSourceBranchArea(),
                CreateDestinationBranchArea()
            });

            ValidationArea validationArea = new();
            AddLeftPanelInButtonsArea(validationArea);

            mCreateButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateButton));
            // IsDefault lets Enter trigger Create from anywhere in the dialog, just as IsCancel
            // below lets Escape trigger Cancel.
            mCreateButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCreateButton, CreateButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Click);

            AddButtons(mCreateButton, mCancelButton);

            // Gets the validation area's progress and label, which ValidateEmptyField uses to show
            // and hide errors, plus the two dialog buttons.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { mCreateButton, mCancelButton });
        }

        Panel CreateSourceBranchArea()
        {
            DockPanel result = new DockPanel();

            TextBlock label = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddRuleDialogSourceBranchLabel));

            mSourceBranch = ControlBuilder.TextBoxes.CreateTextBox();
            // Read-only so the value can only come from the picker, which keeps the text and
            // mSourceBranchInfo in step.
            mSourceBranch.IsReadOnly = true;
            mSourceBranch.Margin = new Thickness(0, 5, 5, 0);

            mChooseSourceBranch = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.ChooseButton));
            mEventExceptionsCatcher.SetClickEvent(
                mChooseSourceBranch, ChooseSourceBranch_Click);
            mChooseSourceBranch.VerticalAlignment = VerticalAlignment.Bottom;

            result.AddChildren(label, null, mSourceBranch, mChooseSourceBranch);
            return result;
        }

        Panel CreateDestinationBranchArea()
        {
            DockPanel result = new DockPanel();

            TextBlock label = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddRuleDialogDestinationBranchLabel));

            mDestinationBranch = ControlBuilder.TextBoxes.CreateTextBox();
            // Read-only for the same reason as the source box, keeping it in step with
            // mDestinationBranchInfo.
            mDestinationBranch.IsReadOnly = true;
            mDestinationBranch.Margin = new Thickness(0, 5, 5, 0);

            mChooseDestinationBranch = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.ChooseButton));
            mEventExceptionsCatcher.SetClickEvent(
                mChooseDestinationBranch, ChooseDestinationBranch_Click);
            mChooseDestinationBranch.VerticalAlignment = VerticalAlignment.Bottom;

            result.AddChildren(label, null, mDestinationBranch, mChooseDestinationBranch);
            return result;
        }

        IProgressControls mProgressControls;

        TextBox mSourceBranch;
        Button mChooseSourceBranch;

        TextBox mDestinationBranch;
        Button mChooseDestinationBranch;

        Button mCreateButton;
        Button mCancelButton;

        /// <summary>
        /// Set only by the Choose handlers and null until a branch is picked; CreateRuleAsync reads
        /// them after the dialog closes.
        /// </summary>
        BranchInfo mSourceBranchInfo;
        BranchInfo mDestinationBranchInfo;

        readonly RepositorySpec mSourceRepository;
        readonly RepositorySpec mDestinationRepository;
        readonly GuiHelpEvents mGuiHelpEvents;

        /// <summary>
        /// The same instance has to attach and detach each handler, so Dispose can unset what
        /// BuildComponents set.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int DIALOG_WIDTH = 550;
    }
}
