/*
 * Drives the workspace window headlessly, as a user would. Each test builds a workspace with
 * WorkspaceFixture and opens it in a PlasticWindow through the Explorer or PendingChanges wrapper.
 * It then uses the view's context menu, shortcut keys, split-button items and dialogs, answered
 * through Answer, AnswerSync or PickTarget. Because the commands run as background jobs, the
 * outcome is polled with DialogDriver.WaitFor on workspace status, metadata or disk until it
 * lands. Most tests end by asserting that wk.Messages is empty, so any message the job showed
 * fails the test. Tests sharing the xUnit collection never run in parallel with each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

using AppUiFramework.Controls;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.PendingChanges;
using StandInServer;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Items;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;

namespace PlasticAvalonia.Tests.Workspace
{
    /// <summary>
    /// The workspace explorer's menu and the pending changes view's buttons, as the workspace
    /// window's Sidebar builds the views.
    /// </summary>
    [Collection("Home")]
    public class ItemsJobsTests
    {
        [AvaloniaFact]
        public void CutAndPasteMovesTheItemAndRenameRenamesIt()
        {
            // The folder fixture adds a checked-in src/x.txt, so src is a controlled folder that a
            // file can be pasted into.
            using (WorkspaceFixture wk = WithControlledFolder())
            using (Explorer explorer = new Explorer(wk))
            {
                // Cut only marks the item. The move happens on the paste into the selected folder,
                // and it shows up as a pending move in the workspace status.
                explorer.Select("a.txt");
                explorer.Click(PlasticLocalization.Name.Cut);
                explorer.Select("src");
                explorer.Click(PlasticLocalization.Name.PasteMenuItem);
                // The paste runs in the background, so the test polls the status instead of
                // checking it once. Status paths are workspace-rooted with forward slashes, not
                // disk paths.
                DialogDriver.WaitFor(() => IsMoved(wk, "/a.txt", "/src/a.txt"));

                explorer.Select("src/a.txt");
                explorer.Click(PlasticLocalization.Name.RenameMenuItem);
                // The dialog's name box is filled before OK is clicked. Renaming the already moved
                // item keeps /a.txt as the move's source, so the status then reads /a.txt to
                // /src/b.txt.
                explorer.Answer<InputTextDialog>(d => d.NameEntry.Text = "b.txt", d => d.OkButton);

                DialogDriver.WaitFor(() => IsMoved(wk, "/a.txt", "/src/b.txt"));
                // The content written by the fixture travels with both the move and the rename.
                Assert.Equal("first\n", wk.ReadFile("src/b.txt"));
                Assert.Empty(wk.Messages);
            }
        }

        [AvaloniaFact]
        public void CutAndPasteByTheirShortcutsMoveTheItem()
        {
            using (WorkspaceFixture wk = WithControlledFolder())
            using (Explorer explorer = new Explorer(wk))
            {
                explorer.Select("a.txt");
                // Press sends Ctrl plus the key as a KeyDown on the tree, without opening the
                // context menu.
                explorer.Press(Key.X);
                // the menu's items were last set for a file, which can't be pasted into
                explorer.Select("src");
                // Paste has to be judged against the folder now selected, not against the menu
                // state left by the cut on a file.
                explorer.Press(Key.V);

                DialogDriver.WaitFor(() => IsMoved(wk, "/a.txt", "/src/a.txt"));
            }
        }

        [AvaloniaFact]
        public void DeleteLeavesTheControlledFileDeleted()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            using (Explorer explorer = new Explorer(wk))
            {
                explorer.Select("a.txt");
                explorer.Click(PlasticLocalization.Name.DeleteMenuItem);

                // Delete leaves a pending Deleted change for the loaded file and also removes the
                // file from disk, as the next assert checks.
                DialogDriver.WaitFor(() => Workspaces.GetStatus(wk.WkInfo).Any(
                    c => c.Path == "/a.txt" && c.Type == WorkspaceChangeType.Deleted));
                Assert.False(File.Exists(wk.GetPath("a.txt")));
                Assert.Empty(wk.Messages);
            }
        }

        [AvaloniaFact]
        public void NewFileAndNewFolderAreMadeInTheSelectedFolder()
        {
            using (WorkspaceFixture wk = WithControlledFolder())
            using (Explorer explorer = new Explorer(wk))
            {
                explorer.Select("src");
                // With two names, Click opens the New submenu and clicks its item.
                explorer.Click(PlasticLocalization.Name.NewMenuItem, PlasticLocalization.Name.AddNewFileMenuItem);
                explorer.Answer<InputTextDialog>(d => d.NameEntry.Text = "notes.txt", d => d.OkButton);
                // The first command must finish before the second one starts, so the test waits
                // for the file to appear.
                DialogDriver.WaitFor(() => File.Exists(wk.GetPath("src/notes.txt")));

                explorer.Select("src");
                explorer.Click(PlasticLocalization.Name.NewMenuItem, PlasticLocalization.Name.CreateDirectoryMenuItem);
                explorer.Answer<InputTextDialog>(d => d.NameEntry.Text = "docs", d => d.OkButton);

                DialogDriver.WaitFor(() => Directory.Exists(wk.GetPath("src/docs")));
                Assert.Empty(wk.Messages);
            }
        }

        [AvaloniaFact]
        public void CopyPutsThePathTheRelativePathAndTheLinkOnTheClipboard()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            using (Explorer explorer = new Explorer(wk))
            {
                explorer.Select("a.txt");

                explorer.Click(PlasticLocalization.Name.CopyMenuItem, PlasticLocalization.Name.CopyFilePath);
                // The plain path is the full disk path of the item.
                Assert.Equal(wk.GetPath("a.txt"), explorer.Clipboard());

                explorer.Click(PlasticLocalization.Name.CopyMenuItem, PlasticLocalization.Name.CopyRelativeFilePath);
                // The relative path is taken from the workspace root, so a root file gives just
                // its name.
                Assert.Equal("a.txt", explorer.Clipboard());

                explorer.Click(PlasticLocalization.Name.CopyMenuItem, PlasticLocalization.Name.CopyFileLinkOnCurrentBranch);
                // The link is built asynchronously, so the clipboard is polled. The query carries
                // the URL-encoded path (%2F is '/') and the workspace's branch.
                DialogDriver.WaitFor(() => explorer.Clipboard().Contains("path=%2Fa.txt&branch=%2Fmain"));
                Assert.Empty(wk.Messages);
            }
        }

        // The xlink sits in a subfolder: editing it must find it there again. The explorer shows
        // it as a controlled item, and picking its changeset shows no message.
        [AvaloniaFact]
        public void AnXlinkMadeFromTheMenuLoadsItsChangesetAndEditingItLoadsAnother()
        {
            using (WorkspaceFixture wk = WithControlledFolder())
            {
                // Creates a second repository on the same server, to be the xlink's target.
                RepositorySpec lib = wk.Driver.CreateRepository("lib");
                // The lib workspace sits beside the main one in a uniquely named folder, not
                // inside it. The test deletes that folder itself at the end.
                WorkspaceInfo libWk = Workspaces.Create(
                    "libwk", Path.Combine(Path.GetDirectoryName(wk.WkInfo.ClientPath), "lib-" + Guid.NewGuid().ToString("N")), lib);
                File.WriteAllText(Path.Combine(libWk.ClientPath, "readme"), "one\n");
                Workspaces.Add(libWk, new[] { Path.Combine(libWk.ClientPath, "readme") });
                // The check-in makes changeset 1 in lib, which the first PickTarget selects.
                Workspaces.Checkin(libWk, null, "one");
                // Any question the xlink jobs ask is answered positively.
                wk.QuestionAnswer = GuiMessage.GuiMessageResponseButton.Positive;

                using (Explorer explorer = new Explorer(wk))
                {
                    explorer.Select("src");
                    explorer.Click(PlasticLocalization.Name.CreateNewXlink);
                    // Picks repository lib and changeset 1, then confirms. The update loads the
                    // xlinked tree under src/lib.
                    explorer.Answer<CreateXlinkDialog>(d => PickTarget(explorer, d, "lib", 1), d => d.OkButton);

                    DialogDriver.WaitFor(() => File.Exists(wk.GetPath("src/lib/readme")));
                    explorer.Select("src/lib");
                    // The selection summary counts the new folder as one xlink.
                    Assert.Equal(1, explorer.View.GetSelectedPathsGroupInfo().XlinksCount);
                    Assert.Equal(PlasticLocalization.GetString(PlasticLocalization.Name.ItemStatusControlled),
                        ExpandedTreeNode.GetStatus(wk.WkInfo,
                            (ExpandedTreeNode)explorer.View.Tree.RowSelection.SelectedItem, new LockStatusCache()));
                    // Items loaded through the xlink must not show up as pending changes.
                    Assert.DoesNotContain(Workspaces.GetStatus(wk.WkInfo), c => c.Path.StartsWith("/src/lib"));

                    File.WriteAllText(Path.Combine(libWk.ClientPath, "readme"), "two\n");
                    // Makes changeset 2 in lib.
                    Workspaces.Checkin(libWk, null, "two");
                    explorer.Click(PlasticLocalization.Name.EditXlinks);
                    // When editing, the repository stays as it is. PickTarget with a null
                    // repository first waits for the field to read lib, then picks changeset 2.
                    explorer.Answer<CreateXlinkDialog>(d => PickTarget(explorer, d, null, 2), d => d.OkButton);

                    DialogDriver.WaitFor(() => wk.ReadFile("src/lib/readme") == "two\n");
                    // The workspace metadata keeps a single xlink, now pointing at changeset 2.
                    Assert.Equal(2, Workspaces.GetMetadata(wk.WkInfo).Xlinks.Single().ChangesetId);
                    Assert.Empty(wk.Messages);
                }

                Directory.Delete(libWk.ClientPath, true);
            }
        }

        [AvaloniaFact]
        public void PendingChangesListsMovedAndDeletedFiles()
        {
            using (WorkspaceFixture wk = WithControlledFolder())
            {
                // The move and the delete are made on disk, outside the program, so the pending
                // changes view must detect them itself.
                File.Move(wk.GetPath("a.txt"), wk.GetPath("moved.txt"));
                File.Delete(wk.GetPath("src/x.txt"));

                using (PendingChanges pending = new PendingChanges(wk))
                {
                    // Changes returns an empty list while the view is updating. The count of 2 is
                    // therefore only met once the refreshed list is complete.
                    DialogDriver.WaitFor(() => pending.Changes().Count == 2);

                    // ChangeTypes is a set of flags, so a bitwise test finds the move. Its OldPath
                    // and Path are full disk paths, unlike status paths.
                    ChangeInfo moved = pending.Changes().Single(c => (c.ChangeTypes & ChangeTypes.Moved) != 0);
                    Assert.Equal(wk.GetPath("a.txt"), moved.OldPath);
                    Assert.Equal(wk.GetPath("moved.txt"), moved.Path);
                    Assert.Contains(pending.Changes(), c => c.Path == wk.GetPath("src/x.txt")
                        && (c.ChangeTypes & ChangeTypes.Deleted) != 0);
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void CheckinWithAnEmptyCommentAsksFirst()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("a.txt", "second\n");
                using (PendingChanges pending = new PendingChanges(wk))
                {
                    DialogDriver.WaitFor(() => pending.Changes().Count == 1);

                    // Raising the split button's own Click runs its main action, a check-in. The
                    // comment box was never filled, so the program asks first.
                    pending.View.CheckinSplitButton.RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));
                    // No fill is needed. The answer button is found by its Tag, which holds the
                    // localized button text.
                    pending.Answer<MessageBox>(null, d => d.ButtonsPanel.Children.OfType<Button>().Single(
                        b => (string)b.Tag == PlasticLocalization.GetString(
                            PlasticLocalization.Name.CheckinWithoutCommentButton)));

                    // The check-in creates changeset 2, one past the fixture's changeset 1.
                    DialogDriver.WaitFor(() => Workspaces.GetMetadata(wk.WkInfo).ChangesetId == 2);
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void CheckinToADifferentBranchLeavesTheChangesOnTheNewBranch()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("a.txt", "second\n");
                using (PendingChanges pending = new PendingChanges(wk))
                {
                    DialogDriver.WaitFor(() => pending.Changes().Count == 1);
                    // A comment is set here so that no empty-comment question comes up.
                    pending.View.CommentsText.Text = "on a branch";

                    Click(pending.View.CheckinSplitButton, PlasticLocalization.Name.CheckinChangesToADifferentBranchMenuItem);
                    // The branch name box is found as the enabled TextBox holding the suggested
                    // name. The dialog is then confirmed with its default button.
                    pending.Answer<MoveChangesToBranchDialog>(
                        d => d.GetLogicalDescendants().OfType<TextBox>().First(t => t.IsEnabled && t.Text ==
                            PlasticLocalization.GetString(PlasticLocalization.Name.MoveChangesToBranchNameSuggestion)).Text = "task",
                        d => d.GetLogicalDescendants().OfType<Button>().Single(b => b.IsDefault));

                    DialogDriver.WaitFor(() => Workspaces.GetMetadata(wk.WkInfo).ChangesetId == 2);
                    // The new branch is created under /main. Both the workspace and the new
                    // changeset 2 end up on it.
                    Assert.Equal("/main/task", Workspaces.GetMetadata(wk.WkInfo).BranchName);
                    Assert.Equal("/main/task", Repository.GetChangeset(Store.Load(wk.RepSpec), 2).BranchName);
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void UndoUnchangedUndoesOnlyTheUnchangedCheckouts()
        {
            using (WorkspaceFixture wk = WithControlledFolder())
            {
                // Both files are checked out, but only x.txt gets new content, so a.txt's checkout
                // is the unchanged one.
                Workspaces.Checkout(wk.WkInfo, new[] { wk.GetPath("a.txt"), wk.GetPath("src/x.txt") });
                wk.WriteFile("src/x.txt", "changed\n");
                using (PendingChanges pending = new PendingChanges(wk))
                {
                    DialogDriver.WaitFor(() => pending.Changes().Count == 2);

                    Click(pending.View.UndoSplitButton, PlasticLocalization.Name.UndoUnchangedMenuItem);

                    // Only the changed checkout survives, and its content is kept.
                    DialogDriver.WaitFor(() => Workspaces.GetMetadata(wk.WkInfo).CheckedOut.SequenceEqual(new[] { "/src/x.txt" }));
                    Assert.Equal("changed\n", wk.ReadFile("src/x.txt"));
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void UndoCheckoutsKeepingChangesLeavesTheContent()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                Workspaces.Checkout(wk.WkInfo, new[] { wk.GetPath("a.txt") });
                wk.WriteFile("a.txt", "second\n");
                using (PendingChanges pending = new PendingChanges(wk))
                {
                    DialogDriver.WaitFor(() => pending.Changes().Count == 1);

                    Click(pending.View.UndoSplitButton, PlasticLocalization.Name.UndoCheckoutsKeepingChangesMenuItem);

                    // No checkouts remain, but the edit stays on disk.
                    DialogDriver.WaitFor(() => Workspaces.GetMetadata(wk.WkInfo).CheckedOut.Count == 0);
                    Assert.Equal("second\n", wk.ReadFile("a.txt"));
                    // The file now appears as a single plain Changed item rather than a checkout.
                    Assert.Equal(WorkspaceChangeType.Changed, Workspaces.GetStatus(wk.WkInfo).Single().Type);
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void TheSearchFieldFindsAnItemAndEnterGoesToIt()
        {
            using (WorkspaceFixture wk = WithControlledFolder())
            using (Explorer explorer = new Explorer(wk))
            {
                // Typing starts a search. Once the popup lists exactly one row, Enter goes to it,
                // and the tree selection must become that item's full path.
                void SearchAndGoTo(string text, string relativePath)
                {
                    explorer.View.ItemsSearchField.Text = text;
                    DialogDriver.WaitFor(() => explorer.View.ItemSearch.ResultsPopup.IsOpen
                        && explorer.View.ItemSearch.ViewController.Table.Rows.Count == 1);

                    // Enter is sent straight to the search controller's key handler rather than
                    // through the text box.
                    explorer.View.ItemSearch.ViewController.ProcessSearchFieldKeyDown(new KeyEventArgs { Key = Key.Enter });

                    DialogDriver.WaitFor(() => explorer.View.GetSelectedPaths().SequenceEqual(new[] { wk.GetPath(relativePath) }));
                }

                SearchAndGoTo("x.t", "src/x.txt");

                // an item made on disk after its folder was listed is found too
                wk.WriteFile("src/y.txt", "y\n");
                SearchAndGoTo("y.t", "src/y.txt");
                // The file written after its folder was listed is found as a private item.
                Assert.Equal(PlasticLocalization.GetString(PlasticLocalization.Name.ItemStatusPrivate), ExpandedTreeNode.GetStatus(
                    wk.WkInfo, (ExpandedTreeNode)explorer.View.Tree.RowSelection.SelectedItem, new LockStatusCache()));
                Assert.Empty(wk.Messages);
            }
        }

        [AvaloniaFact]
        public void AnIgnoreRuleFromTheMenuLeavesThePrivateFileIgnored()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("b.log", "private\n");
                using (Explorer explorer = new Explorer(wk))
                {
                    explorer.Select("b.log");
                    // The confirmation dialog is shown synchronously, so Click would block until
                    // it closes. The answer is posted to the UI loop before the click.
                    explorer.AnswerSync<FilterRulesConfirmationDialog>(PlasticLocalization.Name.AddButton);
                    explorer.Click(PlasticLocalization.Name.FilterMenuIgnored, PlasticLocalization.Name.FilterMenuByExtension);

                    // The private file now appears with the Ignored status.
                    DialogDriver.WaitFor(() => Workspaces.GetStatus(wk.WkInfo).Any(
                        c => c.Path == "/b.log" && c.Type == WorkspaceChangeType.Ignored));
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void AHiddenChangesRuleFromTheMenuKeepsTheChangeOutOfPendingChanges()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("a.txt", "second\n");
                using (Explorer explorer = new Explorer(wk))
                {
                    explorer.Select("a.txt");
                    explorer.AnswerSync<FilterRulesConfirmationDialog>(PlasticLocalization.Name.AddButton);
                    explorer.Click(PlasticLocalization.Name.FilterMenuHiddenChanges, PlasticLocalization.Name.FilterMenuByFullPath);

                    // The rule is written to hidden_changes.conf at the workspace root. Once that
                    // file exists, a fresh status no longer lists the edited a.txt.
                    DialogDriver.WaitFor(() => File.Exists(wk.GetPath("hidden_changes.conf")));
                    Assert.DoesNotContain(GetStatus.ForWorkspace(wk.WkInfo, GetStatus.DefaultOptions(), null).Changes,
                        c => c.Path == wk.GetPath("a.txt"));
                    Assert.Empty(wk.Messages);
                }
            }
        }

        [AvaloniaFact]
        public void ACloakRuleFromTheMenuKeepsTheUpdateOffTheItem()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                wk.WriteFile("a.txt", "second\n");
                // Checks in the edit and keeps the new changeset as head.
                long head = Workspaces.Checkin(wk.WkInfo, null, "second").ChangesetId;
                // Switching back one changeset returns a.txt to its first content, so an update
                // would normally bring "second" back.
                Workspaces.SwitchToChangeset(wk.WkInfo, head - 1);
                using (Explorer explorer = new Explorer(wk))
                {
                    explorer.Select("a.txt");
                    explorer.AnswerSync<FilterRulesConfirmationDialog>(PlasticLocalization.Name.AddButton);
                    explorer.Click(PlasticLocalization.Name.FilterMenuCloaked, PlasticLocalization.Name.FilterMenuByName);
                    DialogDriver.WaitFor(() => File.Exists(wk.GetPath("cloaked.conf")));

                    // The update moves the workspace to head. The cloaked a.txt is left untouched
                    // and keeps "first".
                    DialogDriver.Click(explorer.View.UpdateButton);

                    DialogDriver.WaitFor(() => Workspaces.GetMetadata(wk.WkInfo).ChangesetId == head);
                    Assert.Equal("first\n", wk.ReadFile("a.txt"));
                    Assert.Empty(wk.Messages);
                }
            }
        }

        // One more loaded file, in a folder.
        static WorkspaceFixture WithControlledFolder()
        {
            WorkspaceFixture wk = new WorkspaceFixture();
            Directory.CreateDirectory(wk.GetPath("src"));
            wk.WriteFile("src/x.txt", "x\n");
            Workspaces.Add(wk.WkInfo, new[] { wk.GetPath("src/x.txt") });
            // The check-in makes src a loaded folder. Tests using this fixture therefore start one
            // changeset later than the plain fixture.
            Workspaces.Checkin(wk.WkInfo, null, "src");
            return wk;
        }

        static bool IsMoved(WorkspaceFixture wk, string from, string to)
        {
            // A move matches only on its exact workspace-rooted old and new paths.
            return Workspaces.GetStatus(wk.WkInfo).Any(c => c.OldPath == from && c.Path == to
                && c.Type == WorkspaceChangeType.Moved);
        }

        // In the xlink dialog, the repository (when given) and the changeset through its pickers.
        static void PickTarget(Explorer explorer, CreateXlinkDialog dialog, string repository, long changesetId)
        {
            // The changeset picker is usable only once the dialog has loaded. When editing, the
            // repository field must already hold lib.
            DialogDriver.WaitFor(() => dialog.ChooseChangesetButton.IsEffectivelyEnabled
                && (repository != null || dialog.RepositoryTextField.Text == "lib"));

            if (repository != null)
            {
                DialogDriver.Click(dialog.ChooseRepositoryButton);
                RepositoryExplorerDialog repositories = GetOwned<RepositoryExplorerDialog>(dialog);
                // Two rows means both repositories on the server are listed: the workspace's own
                // and lib.
                DialogDriver.WaitFor(() => repositories.RepositoriesTable.Rows.Count == 2);
                // The row to select is found by the position of the repository's name among the
                // rows' models.
                repositories.RepositoriesTable.RowSelection.Select(new IndexPath(
                    repositories.RepositoriesTable.Rows.Select(r => ((RepositoryInfo)r.Model).Name).ToList().IndexOf(repository)));
                DialogDriver.Click(repositories.OkButton);
                DialogDriver.WaitFor(() => dialog.RepositoryTextField.Text == repository);
            }

            DialogDriver.Click(dialog.ChooseChangesetButton);
            ChangesetExplorerDialog changesets = GetOwned<ChangesetExplorerDialog>(dialog);
            // A repository's changesets start at 0, so picking id n waits for n + 1 rows. For
            // example, id 1 waits for 2 rows.
            DialogDriver.WaitFor(() => changesets.Table.Rows.Count == (int)changesetId + 1);
            changesets.Table.RowSelection.Select(new IndexPath(
                changesets.Table.Rows.Select(r => ((ChangesetInfo)r.Model).ChangesetId).ToList().IndexOf(changesetId)));
            DialogDriver.Click(changesets.OkButton);
            // Picking a changeset fills the id field and the rules table, which holds one row for
            // the xlink.
            DialogDriver.WaitFor(() => dialog.ChangesetTextField.Text == changesetId.ToString()
                && dialog.RulesTable.Rows.Count == 1);
        }

        /// <summary>
        /// Only windows owned by the given owner are searched. This lets dialogs opened from a
        /// dialog be found, and Single fails if two of the type are open.
        /// </summary>
        static T GetOwned<T>(Window owner) where T : Window
        {
            DialogDriver.WaitFor(() => owner.OwnedWindows.OfType<T>().Any());
            return owner.OwnedWindows.OfType<T>().Single();
        }

        // A split button's drop-down item, as a user picks it.
        static void Click(SplitButton button, PlasticLocalization.Name name)
        {
            ((MenuFlyout)button.Flyout).Items.OfType<MenuItem>()
                .Single(i => (string)i.Header == PlasticLocalization.GetString(name))
                .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            // Lets the job started by the item run before the test checks its effect.
            DialogDriver.RunPendingWork();
        }

        /// <summary>
        /// The workspace window as the program opens it on a view of a workspace, closed at the end.
        /// </summary>
        class WorkspaceWindow : IDisposable
        {
            internal PlasticWindow Window { get { return mWindow; } }

            internal WorkspaceWindow(WorkspaceFixture wk, ViewType viewType)
            {
                // Set before the window is built and cleared only in Dispose, so the whole window
                // lifetime runs in test mode.
                WindowHandler.IsUnitTesting = true;
                mWindow = new PlasticWindow(null, null, null, null, null, null, null, new GuiHelpEvents(), null);
                mWindow.Show();
                // Opens the workspace directly on the requested view. RunPendingWork then lets the
                // first load start.
                mWindow.OpenWorkspace(wk.WkInfo, viewType);
                DialogDriver.RunPendingWork();
            }

            // Fills and closes the next dialog the window (or a dialog of it) opens.
            internal void Answer<T>(Action<T> fill, Func<T, Button> button) where T : Window
            {
                // Only dialogs owned by the main window are searched here.
                T dialog = GetOwned<T>(mWindow);
                if (fill != null)
                    fill(dialog);
                // DialogDriver.Click does nothing for a disabled button, so a dialog not ready to
                // confirm stays open and a later wait times out.
                DialogDriver.Click(button(dialog));
            }

            // A dialog shown synchronously blocks the test: it is answered from inside the UI loop.
            internal void AnswerSync<T>(PlasticLocalization.Name button) where T : Window
            {
                // Background priority runs the check whenever the UI loop is idle, including while
                // the synchronously shown dialog runs its own loop.
                Dispatcher.UIThread.Post(() => AnswerWhenShown<T>(button, 0), DispatcherPriority.Background);
            }

            /// <summary>
            /// Re-posts itself until the dialog appears. After 20000 tries it stops quietly,
            /// leaving the dialog unanswered.
            /// </summary>
            void AnswerWhenShown<T>(PlasticLocalization.Name button, int tries) where T : Window
            {
                T dialog = mWindow.OwnedWindows.OfType<T>().FirstOrDefault();

                if (dialog == null)
                {
                    if (tries < 20000)
                        Dispatcher.UIThread.Post(() => AnswerWhenShown<T>(button, tries + 1), DispatcherPriority.Background);
                    return;
                }

                // The button is matched by its content text, the localized name of the given
                // button.
                DialogDriver.Click(dialog.GetLogicalDescendants().OfType<Button>()
                    .First(b => b.Content as string == PlasticLocalization.GetString(button)));
            }

            public virtual void Dispose()
            {
                // Closing is followed by settling, so the window's close handlers run before test
                // mode is turned off.
                mWindow.Close();
                DialogDriver.RunPendingWork();
                WindowHandler.IsUnitTesting = false;
            }

            readonly PlasticWindow mWindow;
        }

        class Explorer : WorkspaceWindow
        {
            internal ItemsView View { get; private set; }

            internal Explorer(WorkspaceFixture wk) : base(wk, ViewType.ItemsView)
            {
                mWk = wk;
                // The explorer is whichever view the Sidebar is showing after opening on
                // ItemsView.
                View = (ItemsView)Window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
                // Waits for the first listing to finish with more than one row, so the workspace's
                // items are loaded.
                DialogDriver.WaitFor(() => !View.IsUpdating && View.Tree.Rows.Count > 1);
            }

            internal void Select(string relativePath)
            {
                DialogDriver.WaitFor(() => !View.IsUpdating);
                // NavigateTo selects the item by its disk path and reports whether it found it. A
                // false result fails at once.
                Assert.True(((IItemsNavigator)View).NavigateTo(mWk.GetPath(relativePath)));
            }

            // Opens the explorer's context menu on the selection and clicks an item (of a submenu).
            internal void Click(params PlasticLocalization.Name[] path)
            {
                // Raising ContextRequested makes the view fill its menu for the current selection.
                View.Tree.RaiseEvent(new ContextRequestedEventArgs());
                IEnumerable items = View.Menu.Items;
                MenuItem item = null;

                foreach (PlasticLocalization.Name name in path)
                {
                    // Each name must match exactly one item's header at its level. That item's
                    // children become the next level searched.
                    item = items.OfType<MenuItem>().Single(i => (string)i.Header == PlasticLocalization.GetString(name));
                    items = item.Items;
                }

                View.Menu.Close();
                // RaiseEvent does not check IsEnabled, so the assert stops the test from running a
                // command a user could not click.
                Assert.True(item.IsEnabled);
                item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                DialogDriver.RunPendingWork();
            }

            internal void Press(Key key)
            {
                // Control plus the key, as a KeyDown routed through the tree.
                View.Tree.RaiseEvent(new KeyEventArgs
                {
                    RoutedEvent = InputElement.KeyDownEvent,
                    Key = key,
                    KeyModifiers = KeyModifiers.Control
                });
                DialogDriver.RunPendingWork();
            }

            internal string Clipboard()
            {
                // GetTextAsync is completed by pumping the UI loop. Blocking on the task on the UI
                // thread would stall it.
                return DialogDriver.WaitResult(Window.Clipboard.GetTextAsync());
            }

            readonly WorkspaceFixture mWk;
        }

        class PendingChanges : WorkspaceWindow
        {
            internal PendingChangesView View { get; private set; }

            internal PendingChanges(WorkspaceFixture wk) : base(wk, ViewType.PendingChangesView)
            {
                // Nothing is awaited here. Callers wait on Changes for the list they expect.
                View = (PendingChangesView)Window.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
            }

            internal List<ChangeInfo> Changes()
            {
                // Returning nothing while the view updates keeps a count from matching a
                // half-built list.
                if (View.PendingChangesArea.IsUpdating)
                    return new List<ChangeInfo>();

                // Only rows whose model is a PendingChangeInfo are taken. Rows of any other model
                // are skipped.
                return View.Tree.Rows.Select(r => r.Model).OfType<PendingChangeInfo>()
                    .Select(c => c.ChangeInfo).ToList();
            }
        }
    }
}
