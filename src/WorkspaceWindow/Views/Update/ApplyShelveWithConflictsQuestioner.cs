/*
 * Turns a shelve-apply request that has conflicts into a yes/no prompt. The builder keeps the
 * owner window and hands out a new questioner on each Get call. The questioner shows a message box
 * through GUIActionRunner and maps the answer to an ApplyShelveWithConflictsAction: only Ok gives
 * ApplyWithConflicts, and everything else gives None.
 */
using Avalonia.Controls;

using PlasticGui;

using AppUiFramework;

using Codice.Client.Commands;


namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class ApplyShelveWithConflictsQuestionerBuilder : IApplyShelveWithConflictsQuestionerBuilder
    {
        internal ApplyShelveWithConflictsQuestionerBuilder(Window window)
        {
            mWindow = window;
        }

        public IApplyShelveWithConflictsQuestioner Get()
        {
            return new ApplyShelveWithConflictsQuestioner(mWindow);
        }

        readonly Window mWindow;
    }

    internal class ApplyShelveWithConflictsQuestioner : IApplyShelveWithConflictsQuestioner
    {
        internal ApplyShelveWithConflictsQuestioner(Window window)
        {
            mWindow = window;
        }

        ApplyShelveWithConflictsAction IApplyShelveWithConflictsQuestioner.ApplyShelveWithConflicts(
            string dstObject, long shelvesetId)
        {
            // Starts as None, so if the delegate below has not assigned a value by the time
            // RunGuiAction returns, the caller gets None, the same as declining.
            ApplyShelveWithConflictsAction result = ApplyShelveWithConflictsAction.None;

            GUIActionRunner.RunGuiAction(delegate ()
            {
                result = ConfirmContinue(dstObject, mWindow);
            });

            return result;
        }

        static ApplyShelveWithConflictsAction ConfirmContinue(string dstObject, Window window)
        {
            AppUiFramework.DialogResult result = AppUiFramework.Controls.MessageBox.ShowCustomMessage(
                window,
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ApplyConflictedShelvedChangesDialogTitle),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ApplyConflictedShelvedChangesDialogMessage,
                    dstObject),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ApplyConflictedShelvedChangesDialogExplanation),
                null,
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.UpdateWorkspaceMercurialCommit),
                AppUiFramework.Controls.MessageBoxIcon.Question,
                DialogResult.Ok);

            // Ok is the message box's default button, but only an actual Ok result maps to
            // ApplyWithConflicts; any other result maps to None.
            return result == DialogResult.Ok ?
                        ApplyShelveWithConflictsAction.ApplyWithConflicts :
                        ApplyShelveWithConflictsAction.None;
        }

        readonly Window mWindow;
    }
}
