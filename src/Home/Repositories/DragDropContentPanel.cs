/*
 * Turns a folder dragged onto the window into either opening an existing workspace or creating one
 * there. OnDragEnter and OnDrop each ask the Plastic API whether the path belongs to a workspace,
 * so the message shown while dragging and the action taken on drop rest on the same lookup. For a
 * folder outside every workspace, the drop awaits the create-workspace dialog and passes its data
 * to the home view's creation routine, together with this panel's progress controls and the
 * open-workspace callback.
 */
using System;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs;

namespace PlasticAvalonia.Home.Repositories
{
    /// <summary>
    /// What a folder dropped on the window does: a workspace's folder opens that workspace (in a
    /// new window with Shift held); any other folder becomes a new workspace. While the folder is
    /// dragged over the window, this panel says which of the two will happen.
    /// </summary>
    internal class DragDropContentPanel : Border
    {
        internal string MessageText { get { return mMessageTextBlock.Text; } }

        internal DragDropContentPanel(
            Window parentWindow,
            IOpenWorkspace openWorkspace,
            IProgressControls progressControls,
            bool isGluonMode)
        {
            mParentWindow = parentWindow;
            mOpenWorkspace = openWorkspace;
            mProgressControls = progressControls;

            BuildComponents();
        }

        internal void OnDragEnter(string path)
        {
            // A null result means the folder belongs to no workspace.
            WorkspaceInfo wkInfo = PlasticGui.Plastic.API.GetWorkspaceFromPath(path);

            mMessageTextBlock.Text = wkInfo != null ?
                PlasticLocalization.GetString(PlasticLocalization.Name.DragDropOpenWorkspace, wkInfo.Name) :
                PlasticLocalization.GetString(PlasticLocalization.Name.DragDropCreateWorkspace, path);
        }

        /// <summary>
        /// Because this is async void, the caller does not wait for it. Every failure, including
        /// one from the awaited dialog, is caught below and passed to the exception handler.
        /// </summary>
        internal async void OnDrop(string path, bool isShiftPressed, IPlasticWebRestApi restApi)
        {
            try
            {
                WorkspaceInfo wkInfo = PlasticGui.Plastic.API.GetWorkspaceFromPath(path);

                if (wkInfo != null)
                {
                    // Shift launches a separate window on the workspace's client path; otherwise
                    // the workspace opens in place.
                    if (isShiftPressed)
                    {
                        mOpenWorkspace.LaunchWorkspaceWindow(wkInfo.ClientPath, false);
                        return;
                    }

                    mOpenWorkspace.OpenWorkspace(wkInfo);
                    return;
                }

                // data.Result is false when the dialog was cancelled, and the data is passed on
                // either way.
                WorkspaceCreationData data = await CreateWorkspaceDialog.CreateWorkspaceInPathAsync(
                    mParentWindow, path);

                CreateWorkspace.ForHomeView(data, mProgressControls, mOpenWorkspace.OpenWorkspace);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void BuildComponents()
        {
            // Black at 60% opacity dims the window behind the white message.
            Background = new SolidColorBrush(Colors.Black, 0.6);

            mMessageTextBlock = ControlBuilder.TextBlocks.CreateSubTitle(string.Empty);
            mMessageTextBlock.Foreground = Brushes.White;
            mMessageTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            mMessageTextBlock.VerticalAlignment = VerticalAlignment.Center;

            Child = mMessageTextBlock;
        }

        TextBlock mMessageTextBlock;

        readonly Window mParentWindow;
        readonly IOpenWorkspace mOpenWorkspace;
        readonly IProgressControls mProgressControls;
    }
}
