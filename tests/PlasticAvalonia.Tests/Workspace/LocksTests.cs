/*
 * Walks the locks view through its whole life against a workspace fixture. Two locks are seeded
 * into the server store and the view lists them. The release button turns the selected lock into a
 * retained one. Removing both locks leaves the empty-state panel, and the close button fires the
 * close callback. Status-bar messages are swallowed by the test's empty INotify implementation.
 */
using System;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using AppUiFramework.Help;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Locks;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Locks;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class LocksTests : NotifyStatusBar.INotify
    {
        [AvaloniaFact]
        public void LocksAreListedReleasedAndRemoved()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                Lock(wk, "/a.txt");
                Lock(wk, "/art/logo.png");

                bool bClosed = false;
                // Actions the test doesn't exercise get null or a no-op; the second lambda records
                // that the view asked to close.
                LocksView view = new LocksView(
                    wk.RepSpec,
                    new NotifyStatusBar(ViewType.LocksView, this),
                    null,
                    () => { },
                    () => bClosed = true,
                    null,
                    HelpPanel.BuildForPlastic(ViewType.LocksView),
                    true);
                wk.Window.Content = view;
                DialogDriver.RunPendingWork();

                Assert.Equal(2, view.LocksList.Table.Rows.Count);
                // While locks exist, the content panel holds the list as its only child.
                Assert.Same(view.LocksList, view.ContentPanel.Children.Single());

                view.LocksList.Table.RowSelection.Select(new IndexPath(0));
                string selected = view.LocksList.GetSelectedLocks().Single().Path;
                // The release button is found by its localized tooltip; Single fails if none or
                // more than one button carries that tip.
                Button release = view.GetLogicalDescendants().OfType<Button>().Single(
                    b => ToolTip.GetTip(b) as string == PlasticLocalization.GetString(
                        PlasticLocalization.Name.ReleaseDevelopmentLocksTooltip));
                DialogDriver.Click(release);

                // Releasing keeps the lock in the store with status Retained rather than deleting
                // it.
                Assert.Equal(LockInfo.LockStatus.Retained, LockOperations.GetLocks(wk.RepSpec)
                    .Single(l => l.Path == selected).Status);

                // Both rows are selected so RemoveLocks, called on Operations directly, acts on
                // every lock.
                view.LocksList.Table.RowSelection.Select(new IndexPath(0));
                view.LocksList.Table.RowSelection.Select(new IndexPath(1));
                view.Operations.RemoveLocks();
                DialogDriver.RunPendingWork();

                Assert.Empty(LockOperations.GetLocks(wk.RepSpec));
                // Once the list is empty, the empty-state panel replaces it as the only child.
                Assert.Same(view.EmptyStatePanel, view.ContentPanel.Children.Single());

                DialogDriver.Click(view.CloseButton);
                Assert.True(bClosed);
            }
        }

        /// <summary>
        /// Adds a lock on the given path to the store, owned by alice on /main in the fixture's
        /// workspace and stamped with the current UTC time.
        /// </summary>
        static void Lock(WorkspaceFixture wk, string path)
        {
            StandInServer.Store.Update(wk.RepSpec, data =>
            {
                data.Locks.Add(new StandInServer.LockData
                {
                    Path = path,
                    Owner = "alice",
                    BranchName = "/main",
                    WorkspaceName = wk.WkInfo.Name,
                    Date = DateTime.UtcNow
                });
                return path;
            });
        }

        void NotifyStatusBar.INotify.ShowMessage(ViewType viewType, NotifyStatusBar.Message message) { }
    }
}
