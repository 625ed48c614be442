/*
 * Asks the user whether to continue while pending changes exist. The builder keeps the owner
 * window and the view switcher and creates a questioner for each title and explanation. The
 * questioner's Confirm ends in the static ConfirmContinue here, which builds the dialog, shows it
 * modally, and reads its result and checkbox after it closes. Each button closes the dialog with
 * Ok or Cancel, and one of them first opens the pending changes view. Dispose removes the click
 * handlers that were registered during building.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using PlasticGui;
using Codice.Client.Commands;
using Codice.Client.Common;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.Update.SwitchController;

using AppUiFramework;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class ContinueWithPendingChangesQuestionerBuilder :
        IContinueWithPendingChangesQuestionerBuilder
    {
        internal ContinueWithPendingChangesQuestionerBuilder(
            Window window, IViewSwitcher switcher)
        {
            mWindow = window;
            mSwitcher = switcher;
        }

        public IContinueWithPendingChangesQuestioner Get(string title, string explanation)
        {
            return new ContinueWithPendingChangesQuestioner(
                mWindow, title, explanation, mSwitcher);
        }

        readonly Window mWindow;
        readonly IViewSwitcher mSwitcher;
    }

    internal class ConfirmContinueWithPendingChangesDialog : PlasticDialog, IDisposable
    {
        internal static bool ConfirmContinue(
            Window window, string title, string explanation, IViewSwitcher switcher)
        {
            using (ConfirmContinueWithPendingChangesDialog dialog = new
                ConfirmContinueWithPendingChangesDialog(title, explanation, switcher))
            {
                // Blocks until the dialog closes. Any result other than Ok returns false before
                // the checkbox is read, so ticking it and then cancelling saves nothing.
                if (dialog.ShowDialogSync<DialogResult>(window) != DialogResult.Ok)
                    return false;

                // The remember option only takes effect on Continue, and SavePreference below
                // stores it.
                if (dialog.mRememberPendingChangesCheckButton.IsChecked.Value)
                    SavePreference();

                return true;
            }
        }

        /// <summary>
        /// Detaches the three click handlers attached in BuildComponents through the same catcher;
        /// this runs when the using block in ConfirmContinue ends.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mContinueButton, ContinueButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelAndViewPendingChangesButton, CancelAndViewPendingChangesButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Clicked);
        }

        void ContinueButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Opens the pending changes view through the switcher, then closes with Cancel, so
        /// ConfirmContinue still returns false.
        /// </summary>
        void CancelAndViewPendingChangesButton_Clicked(object sender, EventArgs e)
        {
            mSwitcher.ShowPendingChanges();
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Loads the current client configuration, sets the action for pending changes on switch to
        /// Stash, and saves it back with its other settings as they were read.
        /// </summary>
        static void SavePreference()
        {
            ClientConfigData data = ClientConfig.Get().GetClientConfigData();

            data.SetPendingChangesOnSwitchAction(UserAction.Stash);
            ClientConfig.Get().Save(data);
        }

        void BuildComponents(string title, string explanation)
        {
            SetTitle(title);
            SetExplanation(explanation);

            mRememberPendingChangesCheckButton = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.RememberPendingChangesOption));
            mRememberPendingChangesCheckButton.MinWidth = CHECKBOX_MIN_WIDTH;

            mContinueButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ContinueButton));
            // IsDefault lets Enter trigger Continue; the Cancel button below uses IsCancel, so
            // Escape closes the dialog with Cancel.
            mContinueButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mContinueButton, ContinueButton_Clicked);

            mCancelAndViewPendingChangesButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelAndViewPendingchanges));
            mEventExceptionsCatcher.SetClickEvent(mCancelAndViewPendingChangesButton,
                                                  CancelAndViewPendingChangesButton_Clicked);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.BtnCancel));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

            AddButtons(mContinueButton, mCancelButton, mCancelAndViewPendingChangesButton);
            AddLeftPanelInButtonsArea(mRememberPendingChangesCheckButton);
        }

        Button mContinueButton;
        Button mCancelAndViewPendingChangesButton;
        Button mCancelButton;

        CheckBox mRememberPendingChangesCheckButton;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly IViewSwitcher mSwitcher;

        const int CHECKBOX_MIN_WIDTH = 200;
        const int DIALOG_WIDTH = 750;

        ConfirmContinueWithPendingChangesDialog(
            string title,
            string explanation,
            IViewSwitcher switcher)
        {
            // The switcher is stored before BuildComponents wires the handlers, but it is only
            // used when the cancel-and-view button is clicked.
            mSwitcher = switcher;

            Title = title;
            Width = DIALOG_WIDTH;

            BuildComponents(title, explanation);
        }
    }
}
