/*
 * Builds a throwaway workspace for the window tests and also serves as the window-level services
 * that views expect. The constructor creates the DialogDriver and registers this object as the
 * GuiMessage handler. It then creates a repository and a workspace in a uniquely named temporary
 * folder, and checks in a.txt with the content "first\n". Most of the interface members do
 * nothing; refresh calls bump one counter, ShowPendingChanges sets a flag, and every message or
 * question is recorded in Messages. AnswerNextDialog answers a dialog by polling the UI loop.
 * Dispose must run last: it closes the registered windows, unregisters the handler, disposes the
 * driver and deletes the workspace folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Threading;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Replication;
using Codice.CM.Common.Replication;

using PlasticAvalonia.Tests.Ui;

namespace PlasticAvalonia.Tests.Workspace
{
    /// <summary>
    /// A workspace on a fresh repository in a temporary HOME, with one checked-in file, plus the
    /// window parts the views get from the workspace window (switcher, refresh notifiers).
    /// </summary>
    internal class WorkspaceFixture : IDisposable,
        IViewSwitcher, IWorkspaceWindow,
        IPendingChangesUpdater, IIncomingChangesUpdater, IShelvedChangesUpdater,
        GuiMessage.IGuiMessage
    {
        internal DialogDriver Driver { get { return mDriver; } }
        internal Window Window { get { return mDriver.Owner; } }
        internal WorkspaceInfo WkInfo { get { return mWkInfo; } }
        internal RepositorySpec RepSpec { get { return mRepSpec; } }
        /// <summary>
        /// Counts RefreshView calls plus all three updater Update calls together, so tests can
        /// compare it before and after an action.
        /// </summary>
        internal int Refreshes { get { return mRefreshes; } }

        internal WorkspaceFixture()
        {
            // Created first because Window and CreateRepository both go through the driver.
            mDriver = new DialogDriver();
            // From here on, ShowMessage and ShowQuestion land in Messages instead of opening
            // boxes; Dispose sets the handler back to null.
            GuiMessage.Initialize(this);
            StandInServer.ClientConfiguration.Configure("local", "alice");
            mRepSpec = mDriver.CreateRepository("project");
            // The "N" format gives 32 hex digits with no dashes, so each fixture gets its own
            // folder even if an earlier folder could not be deleted.
            mWkInfo = StandInServer.Workspaces.Create(
                "wk", Path.Combine(Path.GetTempPath(), "wk-" + Guid.NewGuid().ToString("N")), mRepSpec);

            // The add and checkin leave one committed revision of a.txt holding "first\n", which
            // tests compare against after undo, diff or annotate.
            WriteFile("a.txt", "first\n");
            StandInServer.Workspaces.Add(mWkInfo, new[] { GetPath("a.txt") });
            StandInServer.Workspaces.Checkin(mWkInfo, null, "first");
        }

        internal string GetPath(string relativePath)
        {
            // Tests pass paths such as "docs/b.txt"; Path.Combine keeps the subfolder part
            // unchanged.
            return Path.Combine(mWkInfo.ClientPath, relativePath);
        }

        internal void WriteFile(string relativePath, string content)
        {
            // No folder is created here, so tests create subfolders with Directory.CreateDirectory
            // before writing into them.
            File.WriteAllText(GetPath(relativePath), content);
        }

        internal string ReadFile(string relativePath)
        {
            return File.ReadAllText(GetPath(relativePath));
        }

        /// <summary>
        /// Clicks, from inside the UI loop, the button with the given caption of the next window
        /// the owner opens: modal dialogs shown synchronously block the test until answered.
        /// </summary>
        internal void AnswerNextDialog<T>(string caption, Action<T> check = null) where T : Window
        {
            // mTries is a single field, so only one pending answer has a proper count; a second
            // call before the first finishes resets the count for both.
            mTries = 0;
            // Background priority lets layout and input work already queued run first, which gives
            // the dialog time to open between polls.
            Dispatcher.UIThread.Post(() => AnswerWhenShown(caption, check), DispatcherPriority.Background);
        }

        void AnswerWhenShown<T>(string caption, Action<T> check) where T : Window
        {
            // Takes the first owned window of type T, so which dialog is answered depends on the
            // order of OwnedWindows when several match.
            T dialog = Window.OwnedWindows.OfType<T>().FirstOrDefault();

            if (dialog == null)
            {
                // Gives up after a while, so that a dialog that never opens fails the test
                // instead of keeping the UI loop busy.
                if (mTries++ > MAX_TRIES)
                    return;

                Dispatcher.UIThread.Post(() => AnswerWhenShown(caption, check), DispatcherPriority.Background);
                return;
            }

            // The check runs while the dialog is still open, before the click closes it.
            if (check != null)
                check(dialog);

            // First throws InvalidOperationException when no button carries the caption, which
            // fails the test inside the UI loop.
            DialogDriver.Click(dialog.GetLogicalDescendants().OfType<Button>()
                .First(button => ButtonText(button) == caption));
        }

        static string ButtonText(Button button)
        {
            // Buttons hold either a plain string or a TextBlock; any other content yields null,
            // which matches no caption.
            if (button.Content is string text)
                return text;

            return button.Content is TextBlock textBlock ? textBlock.Text : null;
        }

        void IViewSwitcher.ShowView(ViewType viewType) { }
        /// <summary>
        /// Only this switcher call leaves a trace, and tests read it through PendingChangesShown.
        /// </summary>
        void IViewSwitcher.ShowPendingChanges() { mPendingChangesShown = true; }
        void IViewSwitcher.ShowShelvesView() { }
        void IViewSwitcher.ShowBranchExplorerView() { }
        void IViewSwitcher.ShowSyncView(string syncViewToSelect) { }
        void IViewSwitcher.CloseMergeView() { }
        void IViewSwitcher.DisableMergeView() { }
        bool IViewSwitcher.IsIncomingChangesView() { return false; }

        void IWorkspaceWindow.UpdateTitle() { }
        void IWorkspaceWindow.RefreshView(ViewType viewType) { mRefreshes++; }
        void IWorkspaceWindow.ShowReplicationProgress(IReplicationOperation replicationOperation) { }
        void IWorkspaceWindow.RefreshReplicationProgress(
            BranchReplicationData replicationData, ReplicationStatus replicationStatus, int current, int total) { }
        void IWorkspaceWindow.EndReplicationProgress(ReplicationStatus replicationStatus) { }
        void IWorkspaceWindow.ShowProgress(IProgressOperation progressOperation) { }
        void IWorkspaceWindow.RefreshProgress(ProgressData progressData) { }
        void IWorkspaceWindow.EndProgress() { }
        void IWorkspaceWindow.RegisterView(ViewType viewType, IDisposable disposable,
            IRefreshableView refreshableView, IWorkingObjectRefreshableView workingObjectRefreshableView) { }
        /// <summary>
        /// Callers asking for the merge view get null.
        /// </summary>
        PlasticGui.WorkspaceWindow.Merge.IMergeView IViewSwitcher.GetMergeView() { return null; }

        void IPendingChangesUpdater.Update(DateTime lastUpdateTime) { mRefreshes++; }
        void IIncomingChangesUpdater.Update(DateTime lastUpdateTime) { mRefreshes++; }
        void IShelvedChangesUpdater.Update(DateTime lastUpdateTime) { mRefreshes++; }

        void GuiMessage.IGuiMessage.ShowMessage(
            string title, string message, GuiMessage.GuiMessageType messageType)
        {
            mMessages.Add(message);
        }

        GuiMessage.GuiMessageResponseButton GuiMessage.IGuiMessage.ShowQuestion(
            string title, string message, string positiveButtonText, string neutralButtonText,
            string negativeButtonText, GuiMessage.GuiMessageType messageType)
        {
            mMessages.Add(message);
            // The question is recorded like any message, and the reply is whatever the test put in
            // QuestionAnswer beforehand.
            return QuestionAnswer;
        }

        /// <summary>
        /// The messages the program showed (errors included) instead of opening message boxes.
        /// </summary>
        internal List<string> Messages { get { return mMessages; } }

        internal bool PendingChangesShown { get { return mPendingChangesShown; } }

        /// <summary>
        /// What the user answers to the program's questions (none: the question is dismissed).
        /// </summary>
        internal GuiMessage.GuiMessageResponseButton QuestionAnswer { get; set; }

        // A window the test opened on this workspace, closed before the workspace goes.
        internal void CloseOnDispose(Window window)
        {
            mWindowsToClose.Add(window);
        }

        public void Dispose()
        {
            // Windows are closed while the workspace folder still exists, and RunPendingWork lets
            // their closing work finish before anything is torn down.
            foreach (Window window in mWindowsToClose)
                window.Close();
            DialogDriver.RunPendingWork();

            // The handler is cleared before the driver goes, so later messages do not land in this
            // fixture's list.
            GuiMessage.Initialize(null);
            mDriver.Dispose();

            try
            {
                // The delete is recursive; only an IOException, such as one caused by a file still
                // open, is swallowed, and other exceptions still fail the test.
                Directory.Delete(mWkInfo.ClientPath, true);
            }
            catch (IOException)
            {
            }
        }

        readonly DialogDriver mDriver;
        readonly RepositorySpec mRepSpec;
        readonly WorkspaceInfo mWkInfo;
        readonly List<string> mMessages = new List<string>();
        int mRefreshes;
        /// <summary>
        /// Poll counter shared by AnswerNextDialog and AnswerWhenShown.
        /// </summary>
        int mTries;

        const int MAX_TRIES = 20000;
        bool mPendingChangesShown;

        readonly List<Window> mWindowsToClose = new List<Window>();
    }
}
