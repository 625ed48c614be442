/*
 * Supplies the shelve-or-bring choice for a switch. The builder keeps the owner window and makes a
 * new questioner on each Get call. The questioner runs ShelvePendingChangesDialog.ConfirmContinue
 * through GUIActionRunner and returns the action that call chose.
 */
using Avalonia.Controls;

using PlasticGui;
using Codice.Client.Commands;

using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class ShelvePendingChangesQuestionerBuilder :
        IShelvePendingChangesQuestionerBuilder
    {
        internal ShelvePendingChangesQuestionerBuilder(Window window)
        {
            mWindow = window;
        }

        public IShelvePendingChangesQuestioner Get()
        {
            return new ShelvePendingChangesQuestioner(mWindow);
        }

        readonly Window mWindow;
    }

    internal class ShelvePendingChangesQuestioner : IShelvePendingChangesQuestioner
    {
        internal ShelvePendingChangesQuestioner(Window window)
        {
            mWindow = window;
        }

        ShelvePendingChangesAction IShelvePendingChangesQuestioner.ShelvePendingChanges(
            string srcObject,
            string dstObject,
            bool canBringPendingChanges,
            bool warnOverwriteExistingShelves)
        {
            // Defaults to Cancelled, so if the delegate has not set a value by the time
            // RunGuiAction returns, the caller receives Cancelled.
            ShelvePendingChangesAction result = ShelvePendingChangesAction.Cancelled;

            GUIActionRunner.RunGuiAction(delegate ()
            {
                result = ShelvePendingChangesDialog.ConfirmContinue(
                    mWindow, srcObject, dstObject, canBringPendingChanges,
                    warnOverwriteExistingShelves);
            });

            return result;
        }

        readonly Window mWindow;
    }
}
