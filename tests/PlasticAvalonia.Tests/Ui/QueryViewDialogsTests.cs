/*
 * Opens the branch, label and attribute dialogs over a DialogDriver's owner window, with a
 * repository named code under the driver's fresh HOME. The test then plays the user by typing into
 * fields, clicking OK or Delete, and reading the notification label. Each dialog's async method
 * returns a Task that stays incomplete while input is refused and completes with the entered data
 * once a value is accepted; WaitResult then reads it. The Home collection keeps these tests from
 * running in parallel, since each one changes the process-wide HOME variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Xunit;

using AppUiFramework.Controls;
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.Attributes;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.QueryViews.Labels;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels.Dialogs;

namespace PlasticAvalonia.Tests.Ui
{
    [Collection("Home")]
    public class QueryViewDialogsTests
    {
        [AvaloniaFact]
        public void RenameBranchKeepsAnEmptyOrTakenNameAndReturnsAFreeOne()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                RepositorySpec repSpec = driver.CreateRepository("code");
                BranchInfo main = Plastic.API.GetMainBranch(repSpec);
                StandInServer.Repository.CreateBranch(repSpec, "/main/task", main.Changeset, null);
                BranchInfo task = Plastic.API.GetBranchInfo(repSpec, "/main/task");

                Task<BranchRenameData> rename = RenameBranchDialog.RenameBranchAsync(
                    driver.Owner, repSpec, task);
                InputTextDialog dialog = driver.GetDialog<InputTextDialog>();

                // The entry starts with the branch's last name segment, not the full /main/task
                // path.
                Assert.Equal("task", dialog.NameEntry.Text);

                // A single space is refused with the empty-name error, so blank input counts as
                // empty.
                dialog.NameEntry.Text = " ";
                DialogDriver.Click(dialog.OkButton);
                Assert.False(rename.IsCompleted);
                Assert.Equal(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EmptyNameError),
                    dialog.NotificationLabel.Text);

                // The taken branch is created after the dialog has opened, so the name is checked
                // against the repository when OK is clicked.
                StandInServer.Repository.CreateBranch(repSpec, "/main/taken", main.Changeset, null);
                dialog.NameEntry.Text = "taken";
                DialogDriver.Click(dialog.OkButton);
                Assert.False(rename.IsCompleted);
                Assert.Contains("/main/taken", dialog.NotificationLabel.Text);

                dialog.NameEntry.Text = "feature";
                DialogDriver.Click(dialog.OkButton);
                BranchRenameData result = DialogDriver.WaitResult(rename);

                Assert.True(result.Result);
                Assert.Equal("feature", result.NewName);
                // Same, not just Equal: the result carries the very BranchInfo passed in.
                Assert.Same(task, result.BranchInfo);
            }
        }

        [AvaloniaFact]
        public void RenameLabelKeepsAnotherLabelsNameAndReturnsAFreeOne()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                RepositorySpec repSpec = driver.CreateRepository("code");
                BranchInfo main = Plastic.API.GetMainBranch(repSpec);
                MarkerInfo first = StandInServer.Repository.CreateLabel(repSpec, "BL001", main.Changeset, null);
                StandInServer.Repository.CreateLabel(repSpec, "BL002", main.Changeset, null);

                Task<LabelRenameData> rename = RenameLabelDialog.RenameLabelAsync(
                    repSpec, first, driver.Owner);
                InputTextDialog dialog = driver.GetDialog<InputTextDialog>();

                // BL002 already exists, so renaming BL001 to it is refused with that name in the
                // message.
                dialog.NameEntry.Text = "BL002";
                DialogDriver.Click(dialog.OkButton);
                Assert.False(rename.IsCompleted);
                Assert.Equal(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LabelAlreadyExistsError, "BL002"),
                    dialog.NotificationLabel.Text);

                dialog.NameEntry.Text = "RELEASE_1";
                DialogDriver.Click(dialog.OkButton);
                LabelRenameData result = DialogDriver.WaitResult(rename);

                Assert.True(result.Result);
                Assert.Equal("RELEASE_1", result.NewName);
            }
        }
    
        [AvaloniaFact]
        public void DeleteBranchConfirmsOnlyOnceTheBoxIsTicked()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                RepositorySpec repSpec = driver.CreateRepository("code");
                BranchInfo main = Plastic.API.GetMainBranch(repSpec);
                BranchInfo task = StandInServer.Repository.CreateBranch(repSpec, "/main/task", main.Changeset, null);

                // UserConfirmsDelete takes only the owner window and the branches to delete.
                Task<bool> confirm = DeleteBranchDialog.UserConfirmsDelete(
                    driver.Owner, new List<BranchInfo> { task });
                DeleteBranchDialog dialog = driver.GetDialog<DeleteBranchDialog>();

                // With the box unticked the click changes nothing, either because the button is
                // disabled or because it ignores the click, and the task stays pending.
                DialogDriver.Click(dialog.DeleteButton);
                Assert.False(confirm.IsCompleted);

                dialog.ConfirmationCheckBox.IsChecked = true;
                DialogDriver.Click(dialog.DeleteButton);

                Assert.True(DialogDriver.WaitResult(confirm));
            }
        }
    
        [AvaloniaFact]
        public void CreateAttributeKeepsATakenNameAndReturnsANewOneWithItsComment()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                RepositorySpec repSpec = driver.CreateRepository("code");
                // status exists as an attribute type before the dialog opens, so entering it is
                // refused.
                StandInServer.Repository.CreateAttributeType(repSpec, "status", null);

                Task<AttributeData> create = AttributeDataDialog.CreateAttributeInRepoAsync(
                    repSpec, driver.Owner);
                AttributeDataDialog dialog = driver.GetDialog<AttributeDataDialog>();

                dialog.NameTextField.Text = "status";
                DialogDriver.Click(dialog.OkButton);
                Assert.False(create.IsCompleted);
                Assert.Equal(
                    PlasticLocalization.GetString(PlasticLocalization.Name.AttributeAlreadyExistsError, "status"),
                    dialog.NotificationLabel.Text);

                dialog.NameTextField.Text = "priority";
                dialog.CommentTextView.Text = "high, medium or low";
                DialogDriver.Click(dialog.OkButton);
                AttributeData result = DialogDriver.WaitResult(create);

                Assert.True(result.Result);
                Assert.Equal("priority", result.Name);
                Assert.Equal("high, medium or low", result.Comment);
                // Creating an attribute returns only the name and comment; no AttributeInfo comes
                // back.
                Assert.Null(result.AttributeInfo);
            }
        }
    
        [AvaloniaFact]
        public void RenameBranchThatFailsToOpenShowsTheErrorAndRenamesNothing()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                // The owner window is given to PlasticGuiMessage so the error box is opened among
                // the owner's OwnedWindows, where the timer looks for it.
                GuiMessage.Initialize(new PlasticGuiMessage(driver.Owner));
                string shownMessage = null;

                // The timer plays the user, checking every 20 ms. Returning true keeps it ticking;
                // once a box appears it records the text, clicks the box's first button and
                // returns false to stop.
                IDisposable user = DispatcherTimer.Run(() =>
                {
                    MessageBox messageBox = driver.Owner.OwnedWindows.OfType<MessageBox>().FirstOrDefault();
                    if (messageBox == null)
                        return true;

                    shownMessage = messageBox.Text;
                    messageBox.ButtonsPanel.Children.OfType<Button>().First()
                        .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    return false;
                }, TimeSpan.FromMilliseconds(20));

                try
                {
                    // With a null repository and branch the dialog cannot open. The task still
                    // completes, with Result false and no new name.
                    BranchRenameData result = DialogDriver.WaitResult(
                        RenameBranchDialog.RenameBranchAsync(driver.Owner, null, null));

                    Assert.False(result.Result);
                    Assert.Null(result.NewName);
                    Assert.False(string.IsNullOrEmpty(shownMessage));
                }
                finally
                {
                    // The timer and GuiMessage are reset in finally, so a failed assertion doesn't
                    // leave them active for later tests.
                    user.Dispose();
                    GuiMessage.Initialize(null);
                }
            }
        }
    }
}
