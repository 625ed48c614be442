/*
 * Adapts the pending-changes confirmation to IContinueWithPendingChangesQuestioner. The
 * constructor captures the owner window, the dialog title and explanation, and the view switcher.
 * Confirm passes them unchanged to ConfirmContinueWithPendingChangesDialog.ConfirmContinue, so
 * each Confirm call opens a new modal dialog.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using PlasticGui;
using Codice.Client.Commands;
using Codice.Client.Common;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.Update.SwitchController;

using AppUiFramework;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class ContinueWithPendingChangesQuestioner : IContinueWithPendingChangesQuestioner
    {
        internal ContinueWithPendingChangesQuestioner(
            Window window,
            string title,
            string explanation,
            IViewSwitcher switcher)
        {
            mWindow = window;
            mTitle = title;
            mExplanation = explanation;
            mSwitcher = switcher;
        }

        /// <summary>
        /// Returns true only when the user pressed Continue; both cancel buttons give false.
        /// </summary>
        bool IContinueWithPendingChangesQuestioner.Confirm()
        {
            return ConfirmContinueWithPendingChangesDialog.ConfirmContinue(
                mWindow, mTitle, mExplanation, mSwitcher);
        }

        readonly Window mWindow;
        readonly IViewSwitcher mSwitcher;
        readonly string mTitle;
        readonly string mExplanation;
    }
}
