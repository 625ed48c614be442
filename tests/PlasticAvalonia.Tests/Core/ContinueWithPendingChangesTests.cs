/*
 * Checks that answering the pending-changes question with its remember box ticked stores the
 * choice in the client configuration. The questioner is built for an owner window.
 * ClickContinueRemembering queues work on the UI thread that waits for the dialog, ticks its box
 * and clicks its default button, while Confirm shows the dialog and returns the answer. The
 * configuration is then read back and must hold the stash action and the configured server.
 */
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

using Codice.Client.Common;
using PlasticGui.WorkspaceWindow.Update.SwitchController;

using PlasticAvalonia.WorkspaceWindow.Views.Update;

namespace PlasticAvalonia.Tests.Core
{
    [Collection("Home")]
    public class ContinueWithPendingChangesTests
    {
        [AvaloniaFact]
        public void ContinueWithRememberKeepsTheAnswerInClientConf()
        {
            using (new TempHome())
            {
                Window owner = new Window();
                owner.Show();

                IContinueWithPendingChangesQuestioner questioner =
                    new ContinueWithPendingChangesQuestionerBuilder(owner, null).Get(
                        "Switch", "The workspace has pending changes");

                ClickContinueRemembering(owner);

                Assert.True(questioner.Confirm());

                // The configuration is reset and read again, so the assertions check the stored
                // values.
                ClientConfig.Reset();
                ClientConfigData data = ClientConfig.Get().GetClientConfigData();
                Assert.Equal("Stash", data.PendingChangesOnSwitchAction);
                Assert.Equal(TempHome.SERVER, data.WorkspaceServer);

                owner.Close();
            }
        }

        static void ClickContinueRemembering(Window owner)
        {
            // Posted at Background priority so it runs when the UI thread is idle, which lets the
            // dialog opened by Confirm appear first.
            Dispatcher.UIThread.Post(() =>
            {
                Window dialog = owner.OwnedWindows.FirstOrDefault();

                if (dialog == null)
                {
                    // If the dialog is not open yet, the work posts itself again and keeps
                    // retrying until it is.
                    ClickContinueRemembering(owner);
                    return;
                }

                // The dialog must hold exactly one check box and one default button; Single throws
                // otherwise.
                dialog.GetLogicalDescendants().OfType<CheckBox>().Single().IsChecked = true;
                dialog.GetLogicalDescendants().OfType<Button>().Single(b => b.IsDefault)
                    .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }, DispatcherPriority.Background);
        }
    }
}
