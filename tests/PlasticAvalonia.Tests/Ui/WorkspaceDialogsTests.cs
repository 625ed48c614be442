/*
 * Drives three workspace dialogs through DialogDriver: the error report, the checkin comments
 * dialog with its recent-comments menu, and the create-changelist dialog. Each test opens a dialog
 * through its entry point, finds it among the windows owned by the driver's owner, works its
 * controls as a user would, and checks both what it shows and what it returns. Tests in the xUnit
 * "Home" collection are not run in parallel with one another, and two of these tests create
 * workspaces under the HOME folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;

namespace PlasticAvalonia.Tests.Ui
{
    [Collection("Home")]
    public class WorkspaceDialogsTests
    {
        [AvaloniaFact]
        public void ErrorReportShowsTheErrorOfTheSelectedItem()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                // Nothing is created at this path; it only gives the dialog a workspace root to
                // build the item paths from.
                string wkPath = Path.Combine(Path.GetTempPath(), "wk");
                WorkspaceInfo wkInfo = new WorkspaceInfo("wk", wkPath);
                List<ItemError> errors = new List<ItemError>
                {
                    new ItemError(Path.Combine(wkPath, "src", "main.c"), new Exception("locked by another user")),
                    new ItemError(Path.Combine(wkPath, "readme.txt"), new Exception("access denied"))
                };

                // ShowAsync returns a task that finishes when the dialog closes, so the test can
                // keep working the dialog while it is open.
                Task<bool> report = ErrorReportDialog.ShowAsync(
                    driver.Owner, wkInfo, errors, "Update", "Some items could not be updated");
                ErrorReportDialog dialog = driver.GetDialog<ErrorReportDialog>();
                // The problem box is told apart from other text boxes as the only one that accepts
                // returns.
                TextBox problem = dialog.GetLogicalDescendants().OfType<TextBox>()
                    .Single(textBox => textBox.AcceptsReturn);

                Assert.Equal(2, dialog.Table.Rows.Count);
                string firstShown = problem.Text;

                // Selecting row 1 should swap the shown error; RunPendingWork lets the selection
                // handler run first.
                dialog.Table.RowSelection.SelectedIndex = new Avalonia.Controls.IndexPath(1);
                DialogDriver.RunPendingWork();

                Assert.NotEqual(firstShown, problem.Text);
                // The row order is not fixed here, so the check takes the other message: if the
                // first text mentions "locked", row 1 must show "access denied", and the reverse.
                Assert.Contains(firstShown.Contains("locked") ? "access denied" : "locked", problem.Text);

                DialogDriver.Click(dialog.CloseButton);
                // Closing with the Close button gives false.
                Assert.False(DialogDriver.WaitResult(report));
            }
        }
    
        [AvaloniaFact]
        public void CheckinCommentCanBeTakenFromTheRecentOnes()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                // One checkin with the comment "Fix the parser" gives the recent comments list
                // exactly the entry the test later picks.
                RepositorySpec repSpec = driver.CreateRepository("code");
                string wkPath = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "wk");
                WorkspaceInfo wkInfo = StandInServer.Workspaces.Create("wk", wkPath, repSpec);
                File.WriteAllText(Path.Combine(wkPath, "parser.c"), "int main;");
                StandInServer.Workspaces.Add(wkInfo, new[] { Path.Combine(wkPath, "parser.c") });
                StandInServer.Workspaces.Checkin(wkInfo, null, "Fix the parser");

                int step = 0;
                // GetComments does not return until the dialog closes, so the user's clicks are
                // scripted ahead on a timer that ticks every 20 ms. A tick that returns true keeps
                // the timer running; returning false stops it.
                IDisposable user = DispatcherTimer.Run(() =>
                {
                    CommentsDialog dialog = driver.Owner.OwnedWindows.OfType<CommentsDialog>().FirstOrDefault();
                    // The dialog is not shown yet; try again on the next tick.
                    if (dialog == null)
                        return true;

                    Button recentButton = dialog.GetLogicalDescendants().OfType<RecentCommentsPanel>()
                        .Single().RecentCommentsButton;
                    MenuFlyout menu = FlyoutBase.GetAttachedFlyout(recentButton) as MenuFlyout;

                    // The first tick only clicks the recent comments button, and the menu is
                    // looked for on later ticks.
                    if (step == 0)
                    {
                        recentButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        step++;
                        return true;
                    }

                    // If the button has no MenuFlyout attached yet, wait for a later tick.
                    if (menu == null)
                        return true;

                    ((MenuItem)menu.Items[0]).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                    // After the first recent comment is chosen, the menu is hidden and the default
                    // button is pressed, which closes the dialog and lets GetComments return.
                    menu.Hide();
                    dialog.GetLogicalDescendants().OfType<Button>().Single(button => button.IsDefault)
                        .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    return false;
                }, TimeSpan.FromMilliseconds(20));

                bool cancel;
                string comment = CommentsDialog.GetComments(wkInfo.Id, driver.Owner, out cancel);
                // Stops the timer if it is still running.
                user.Dispose();

                Assert.False(cancel);
                Assert.Equal("Fix the parser", comment);
            }
        }
    
        [AvaloniaFact]
        public void CreateChangelistKeepsAnEmptyOrTakenNameAndReturnsANewOne()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                RepositorySpec repSpec = driver.CreateRepository("code");
                WorkspaceInfo wkInfo = StandInServer.Workspaces.Create(
                    "wk", Path.Combine(Environment.GetEnvironmentVariable("HOME"), "wk"), repSpec);
                // A changelist named "review" already exists, so that name counts as taken.
                StandInServer.Workspaces.SaveChangelist(wkInfo, null, "review", null, false);

                Task<ChangelistCreationData> create = CreateChangelistDialog.CreateChangelistAsync(
                    wkInfo, driver.Owner);
                CreateChangelistDialog dialog = driver.GetDialog<CreateChangelistDialog>();
                // Validation messages show in the dialog's only read-only text box.
                TextBox message = dialog.GetLogicalDescendants().OfType<TextBox>()
                    .Single(textBox => textBox.IsReadOnly);

                // An empty name keeps the dialog open, so the task is still running, and shows the
                // empty-name error.
                DialogDriver.Click(dialog.OkButton);
                Assert.False(create.IsCompleted);
                Assert.Equal(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EmptyNameError), message.Text);

                dialog.ChangelistNameEntry.Text = "review";
                // The taken name is refused the same way, and the message names it.
                DialogDriver.Click(dialog.OkButton);
                Assert.False(create.IsCompleted);
                Assert.Contains("review", message.Text);

                dialog.ChangelistNameEntry.Text = "docs";
                dialog.DescriptionTextView.Text = "Manual updates";
                DialogDriver.Click(dialog.OkButton);
                // A free name closes the dialog and completes the task with the entered name and
                // description.
                ChangelistCreationData result = DialogDriver.WaitResult(create);

                Assert.True(result.Result);
                Assert.Equal("docs", result.ChangelistInfo.Name);
                Assert.Equal("Manual updates", result.ChangelistInfo.Description);
            }
        }
    }
}
