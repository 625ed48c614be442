/*
 * Sets up a fresh temporary home with the three-branch repository and makes itself the receiver of
 * every GUI message. It then opens the program's window on the workspace with the branch explorer
 * as the view and waits until the first layout exists. Tests reach the window, the view, its
 * viewer and the repository through the properties, and check Messages for anything shown. Each
 * instance must be disposed, which every test does with using.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer;

namespace PlasticAvalonia.Tests.BranchExplorer
{
    /// <summary>
    /// The program's workspace window opened on the branch explorer of the three-branch
    /// repository, once the view has loaded and drawn it; the messages it shows are recorded.
    /// </summary>
    internal class BranchExplorerWindow : IDisposable, GuiMessage.IGuiMessage
    {
        internal PlasticWindow Window { get { return mWindow; } }
        internal BranchExplorerView View { get; private set; }
        internal BranchExplorerViewer Viewer { get { return View.BranchExplorerViewer; } }
        internal BranchExplorerRepository Repository { get { return mRepository; } }
        internal List<string> Messages { get { return mMessages; } }

        internal BranchExplorerWindow()
        {
            mHome = new TempHome();
            mRepository = new BranchExplorerRepository(mHome);
            // This is set before the window opens, so messages shown while it opens are recorded
            // too.
            GuiMessage.Initialize(this);

            mWindow = new PlasticWindow(Plastic.WebRestAPI, null, null, null, null, null, null,
                GuiHelpEvents.InitFromFile(Path.Combine(mHome.Path, "guihelp")),
                new OpenedCodeReviewWindows());
            mWindow.Show();
            mWindow.OpenWorkspace(mRepository.WkInfo, ViewType.BranchExplorer);

            // The sidebar's current view is cast to the branch explorer, which OpenWorkspace asked
            // for.
            View = (BranchExplorerView)mWindow.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
            WaitForLoad();
        }

        internal void WaitForLoad()
        {
            // Loaded means not loading and a layout exists; queued work then runs so the drawing
            // is finished.
            DialogDriver.WaitFor(() => !View.IsLoading && Viewer.ExplorerLayout != null);
            DialogDriver.RunPendingWork();
        }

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
            // Every question is answered with the positive button, so confirmations go ahead.
            return GuiMessage.GuiMessageResponseButton.Positive;
        }

        public void Dispose()
        {
            // Closing disposes the workspace's parts (and their timers), then tells the
            // program's window handler, which these tests don't start.
            try
            {
                mWindow.Close();
            }
            catch (NullReferenceException)
            {
            }
            // Clears the receiver so later messages don't land in this disposed object.
            GuiMessage.Initialize(null);
            mHome.Dispose();
        }

        readonly TempHome mHome;
        readonly BranchExplorerRepository mRepository;
        readonly PlasticWindow mWindow;
        readonly List<string> mMessages = new List<string>();
    }
}
