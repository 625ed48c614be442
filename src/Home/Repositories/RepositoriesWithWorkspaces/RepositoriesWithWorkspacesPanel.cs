/*
 * Lays out two columns, the default server's repositories on the left and local workspaces on the
 * right, each with its buttons above its list, and drives every create, rename, delete and open
 * action from them. Clicks and double taps read the current list selection, ask through a dialog,
 * then run the server call through a thread waiter. The waiter's completion callback either shows
 * the error or notifies a listener and calls RefreshCurrentView. RefreshCurrentView reloads both
 * lists, keeps the selected workspace, and runs at construction, on window activation and after
 * each successful change. Rename and create errors stay in their dialog, while delete and load
 * errors go to the panel's progress controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Repositories.RepositoryOperations;
using PlasticGui.WorkspaceWindow.Home.Workspaces;
using PlasticGui.WorkspaceWindow.Home.Workspaces.WorkspaceOperations;

using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces
{
    /// <summary>
    /// The side of home that lists the default server's repositories and the workspaces of this
    /// computer, and creates, renames, deletes and opens them.
    /// </summary>
    internal class RepositoriesWithWorkspacesPanel : DockPanel
    {
        /// <summary>
        /// Read-only views of the controls BuildComponents creates; the constructor calls it, so
        /// they are set once construction ends.
        /// </summary>
        internal ListBox RepositoriesList { get { return mRepositoriesList; } }
        internal ListBox WorkspacesList { get { return mWorkspacesList; } }
        internal Button NewRepositoryButton { get { return mNewRepositoryButton; } }
        internal Button RenameRepositoryButton { get { return mRenameRepositoryButton; } }
        internal Button DeleteRepositoryButton { get { return mDeleteRepositoryButton; } }
        internal Button NewWorkspaceButton { get { return mNewWorkspaceButton; } }
        internal Button OpenWorkspaceButton { get { return mOpenWorkspaceButton; } }
        internal Button RenameWorkspaceButton { get { return mRenameWorkspaceButton; } }
        internal Button DeleteWorkspaceButton { get { return mDeleteWorkspaceButton; } }

        internal RepositoriesWithWorkspacesPanel(
            Window parentWindow,
            IOpenWorkspace openWorkspace,
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            IDeleteWorkspacesListener deleteWorkspacesListener,
            IDeleteRepositoriesListener deleteRepositoriesListener)
        {
            mParentWindow = parentWindow;
            mOpenWorkspace = openWorkspace;
            mRestApi = restApi;
            mProgressControls = progressControls;
            mDeleteWorkspacesListener = deleteWorkspacesListener;
            mDeleteRepositoriesListener = deleteRepositoriesListener;

            // Must run before RefreshCurrentView, which writes into mServerTextBlock and both
            // lists.
            BuildComponents();
            RefreshCurrentView();
        }

        internal void Dispose()
        {
            // Removes only the double-tap handlers registered in BuildComponents; the button click
            // handlers stay registered.
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(mRepositoriesList, RepositoriesList_DoubleTapped);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(mWorkspacesList, WorkspacesList_DoubleTapped);
        }

        /// <summary>
        /// Both lists load in one background step. If GetAllWorkspaces throws, repositories is
        /// never fetched and both lists end up empty. If only GetAllRepositories throws, the
        /// workspaces still show, the repository list is cleared and the message goes to the
        /// progress controls.
        /// </summary>
        internal void RefreshCurrentView()
        {
            List<RepositoryInfo> repositories = null;
            List<WorkspaceInfo> workspaces = null;
            // Read once so the label and the repository query name the same server.
            string server = ClientConfig.Get().GetDefaultServer();

            mServerTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.HomeRepositoriesOnServer, server);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    workspaces = PlasticGui.Plastic.API.GetAllWorkspaces();
                    repositories = PlasticGui.Plastic.API.GetAllRepositories(server);
                },
                () =>
                {
                    // Taken before ItemsSource is replaced so the same workspace can be selected
                    // again in the new list; matching is by Equals.
                    WorkspaceInfo selectedWk = mWorkspacesList.SelectedItem as WorkspaceInfo;
                    mWorkspacesList.ItemsSource = workspaces;
                    // A workspace no longer listed, an empty previous selection or a null list
                    // after a failed load all leave the selection null.
                    mWorkspacesList.SelectedItem = workspaces?.FirstOrDefault(w => w.Equals(selectedWk));

                    if (waiter.Exception != null)
                    {
                        mRepositoriesList.ItemsSource = null;
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    mRepositoriesList.ItemsSource = repositories;
                });
        }

        internal void SetSelection(WorkspaceInfo wkInfo)
        {
            // Null input, or a list not loaded yet, leaves the selection unchanged; a workspace
            // not found in the list clears it.
            if (wkInfo == null || mWorkspacesList.ItemsSource == null)
                return;

            mWorkspacesList.SelectedItem = mWorkspacesList.ItemsSource
                .OfType<WorkspaceInfo>().FirstOrDefault(w => w.Equals(wkInfo));
        }

        internal void OnPlasticWindowActivated()
        {
            // Every activation starts a new background load of both lists.
            RefreshCurrentView();
        }

        internal void FocusRepositories()
        {
            mRepositoriesList.Focus();
        }

        internal void FocusWorkspaces()
        {
            mWorkspacesList.Focus();
        }

        internal void OpenCreateWorkspaceDialog()
        {
            // With no repository selected, repInfo is null and the dialog receives a null spec.
            RepositoryInfo repInfo = mRepositoriesList.SelectedItem as RepositoryInfo;
            CreateAndOpenWorkspace(repInfo?.GetRepSpec());
        }

        /// <summary>
        /// Asks for the new workspace on the given repository (or any, when null), creates it and
        /// opens it.
        /// </summary>
        internal async void CreateAndOpenWorkspace(RepositorySpec repSpec)
        {
            // async void, so nothing can await this method; this catch handles any exception from
            // the dialog or from starting the creation.
            try
            {
                WorkspaceCreationData data = await CreateWorkspaceDialog.CreateWorkspaceForHomePanelAsync(
                    mRestApi, mParentWindow, repSpec, false);

                // The callback receives the created workspace; the lists are reloaded before it is
                // opened.
                CreateWorkspace.ForHomeView(data, mProgressControls, wkInfo =>
                {
                    RefreshCurrentView();
                    mOpenWorkspace.OpenWorkspace(wkInfo);
                });
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        async void NewRepositoryButton_Click(object sender, EventArgs e)
        {
            // Read at click time so the repository is created on the server named in the dialog's
            // explanation.
            string server = ClientConfig.Get().GetDefaultServer();

            // The dialog calls the lambda with the typed name, its closer and its progress
            // controls. The name is trimmed only after RunNameOperation has rejected blank input,
            // so " tools " creates tools, while "   " shows the empty-name error.
            InputTextDialog dialog = new InputTextDialog(
                500, 130,
                PlasticLocalization.GetString(PlasticLocalization.Name.NewRepositoryTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.NewRepositoryExplanation, server),
                PlasticLocalization.GetString(PlasticLocalization.Name.Name),
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateButton),
                string.Empty,
                (name, closer, progress) => RunNameOperation(
                    name, closer, progress,
                    () => PlasticGui.Plastic.API.CreateRepository(server, name.Trim())));

            // The result is not used: success is handled inside RunNameOperation, which closes the
            // dialog and refreshes.
            await dialog.ShowDialog<DialogResult>(mParentWindow);
        }

        async void RenameRepositoryButton_Click(object sender, EventArgs e)
        {
            RepositoryInfo repInfo = mRepositoriesList.SelectedItem as RepositoryInfo;

            // Rename and delete act on the list selection; with nothing selected the click does
            // nothing.
            if (repInfo == null)
                return;

            // Prefilled with the current name. The rename uses the repInfo captured here, not
            // whatever is selected when the dialog confirms.
            InputTextDialog dialog = new InputTextDialog(
                500, 130,
                PlasticLocalization.GetString(PlasticLocalization.Name.RenameRepositoryTitle),
                null,
                PlasticLocalization.GetString(PlasticLocalization.Name.RenameDialogMessage),
                PlasticLocalization.GetString(PlasticLocalization.Name.RenameButton),
                repInfo.Name,
                (name, closer, progress) => RunNameOperation(
                    name, closer, progress,
                    () => PlasticGui.Plastic.API.RenameRepository(repInfo.GetRepSpec(), name.Trim())));

            await dialog.ShowDialog<DialogResult>(mParentWindow);
        }

        async void DeleteRepositoryButton_Click(object sender, EventArgs e)
        {
            RepositoryInfo repInfo = mRepositoriesList.SelectedItem as RepositoryInfo;

            if (repInfo == null)
                return;

            // The user must type the repository's exact name; any other outcome stops here.
            if (!await DeleteRepositoryDialog.ConfirmDeleteAsync(mParentWindow, repInfo))
                return;

            // Only after a successful delete does the listener, if there is one, receive a
            // one-element list; the view then reloads.
            RunOperation(
                () => PlasticGui.Plastic.API.DeleteRepository(repInfo.GetRepSpec()),
                () => mDeleteRepositoriesListener?.OnDeleteRepositories(new List<RepositoryInfo> { repInfo }));
        }

        void NewWorkspaceButton_Click(object sender, EventArgs e)
        {
            OpenCreateWorkspaceDialog();
        }

        void OpenWorkspaceButton_Click(object sender, EventArgs e)
        {
            OpenSelectedWorkspace();
        }

        async void RenameWorkspaceButton_Click(object sender, EventArgs e)
        {
            WorkspaceInfo wkInfo = mWorkspacesList.SelectedItem as WorkspaceInfo;

            if (wkInfo == null)
                return;

            // Same flow as the repository rename, prefilled with the workspace name and acting on
            // the captured WorkspaceInfo.
            InputTextDialog dialog = new InputTextDialog(
                500, 130,
                PlasticLocalization.GetString(PlasticLocalization.Name.RenameWorkspaceTitle),
                null,
                PlasticLocalization.GetString(PlasticLocalization.Name.RenameDialogMessage),
                PlasticLocalization.GetString(PlasticLocalization.Name.RenameButton),
                wkInfo.Name,
                (name, closer, progress) => RunNameOperation(
                    name, closer, progress,
                    () => PlasticGui.Plastic.API.RenameWorkspace(wkInfo, name.Trim())));

            await dialog.ShowDialog<DialogResult>(mParentWindow);
        }

        void DeleteWorkspaceButton_Click(object sender, EventArgs e)
        {
            WorkspaceInfo wkInfo = mWorkspacesList.SelectedItem as WorkspaceInfo;

            if (wkInfo == null)
                return;

            // A plain yes/no question rather than the typed-name dialog used for repositories;
            // only a positive answer continues.
            if (!GuiMessage.ShowQuestion(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteWorkspaceTitle),
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteWorkspaceConfirmation, wkInfo.Name),
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton)))
                return;

            RunOperation(
                () => PlasticGui.Plastic.API.DeleteWorkspace(wkInfo),
                () => mDeleteWorkspacesListener?.OnDeleteWorkspaces(new List<WorkspaceInfo> { wkInfo }));
        }

        void RepositoriesList_DoubleTapped(object sender, TappedEventArgs e)
        {
            // Acts on the list's SelectedItem, not on the element under the tap.
            RepositoryInfo repInfo = mRepositoriesList.SelectedItem as RepositoryInfo;

            if (repInfo == null)
                return;

            // Double-tapping a repository offers a new workspace on it rather than opening an
            // existing one.
            CreateAndOpenWorkspace(repInfo.GetRepSpec());
        }

        void WorkspacesList_DoubleTapped(object sender, TappedEventArgs e)
        {
            OpenSelectedWorkspace();
        }

        /// <summary>
        /// Shared by the Open button and the workspace double tap; with no selection nothing is
        /// opened.
        /// </summary>
        void OpenSelectedWorkspace()
        {
            WorkspaceInfo wkInfo = mWorkspacesList.SelectedItem as WorkspaceInfo;

            if (wkInfo == null)
                return;

            mOpenWorkspace.OpenWorkspace(wkInfo);
        }

        /// <summary>
        /// Checks the typed name, runs the change in the background and closes the dialog when it
        /// worked; otherwise the dialog shows why it didn't.
        /// </summary>
        void RunNameOperation(
            string name,
            IPlasticDialogCloser closer,
            ProgressControlsForDialogs progressControls,
            Action operation)
        {
            // Whitespace-only names fail here, before any trimming, and the dialog stays open
            // showing the error.
            if (string.IsNullOrWhiteSpace(name))
            {
                progressControls.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EmptyNameError));
                return;
            }

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => operation(),
                () =>
                {
                    // On failure the dialog stays open with the message, so the user can change
                    // the name and try again.
                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    // Only on success: close the dialog, then reload so the new or renamed item
                    // appears.
                    closer.CloseDialog();
                    RefreshCurrentView();
                });
        }

        /// <summary>
        /// Runs a confirmed delete like RunNameOperation runs a name change, but reports errors in
        /// the panel's progress controls. afterOperation runs only when operation did not throw,
        /// and before the refresh.
        /// </summary>
        void RunOperation(Action operation, Action afterOperation)
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => operation(),
                () =>
                {
                    if (waiter.Exception != null)
                    {
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    afterOperation();
                    RefreshCurrentView();
                });
        }

        void BuildComponents()
        {
            mServerTextBlock = ControlBuilder.TextBlocks.CreateSubTitle(string.Empty);

            mRepositoriesList = new ListBox();
            // Each repository row shows only its name; a null item gives null text.
            mRepositoriesList.ItemTemplate = new FuncDataTemplate<RepositoryInfo>(
                (repInfo, scope) => ControlBuilder.TextBlocks.CreateTextBlock(repInfo?.Name));
            mEventExceptionsCatcher.SetDoubleTappedEvent(mRepositoriesList, RepositoriesList_DoubleTapped);

            mWorkspacesList = new ListBox();
            // Workspace rows show the name, three spaces, then the client path; a null item gives
            // null text.
            mWorkspacesList.ItemTemplate = new FuncDataTemplate<WorkspaceInfo>(
                (wkInfo, scope) => ControlBuilder.TextBlocks.CreateTextBlock(
                    wkInfo == null ? null : wkInfo.Name + "   " + wkInfo.ClientPath));
            mEventExceptionsCatcher.SetDoubleTappedEvent(mWorkspacesList, WorkspacesList_DoubleTapped);

            mNewRepositoryButton = CreateButton(PlasticLocalization.Name.NewRepositoryButton, NewRepositoryButton_Click);
            mRenameRepositoryButton = CreateButton(PlasticLocalization.Name.RenameButton, RenameRepositoryButton_Click);
            mDeleteRepositoryButton = CreateButton(PlasticLocalization.Name.DeleteButton, DeleteRepositoryButton_Click);
            mNewWorkspaceButton = CreateButton(PlasticLocalization.Name.NewWorkspaceButton, NewWorkspaceButton_Click);
            mOpenWorkspaceButton = CreateButton(PlasticLocalization.Name.Open, OpenWorkspaceButton_Click);
            mRenameWorkspaceButton = CreateButton(PlasticLocalization.Name.RenameButton, RenameWorkspaceButton_Click);
            mDeleteWorkspaceButton = CreateButton(PlasticLocalization.Name.DeleteButton, DeleteWorkspaceButton_Click);

            Grid grid = new Grid();
            // Two equal star columns: repositories stay in column 0 by default, and workspaces are
            // moved to column 1 below.
            grid.ColumnDefinitions = new ColumnDefinitions("*,*");

            Control repositoriesArea = CreateListArea(
                mServerTextBlock, mRepositoriesList,
                mNewRepositoryButton, mRenameRepositoryButton, mDeleteRepositoryButton);

            Control workspacesArea = CreateListArea(
                ControlBuilder.TextBlocks.CreateSubTitle(
                    PlasticLocalization.GetString(PlasticLocalization.Name.HomeWorkspaces)),
                mWorkspacesList,
                mNewWorkspaceButton, mOpenWorkspaceButton, mRenameWorkspaceButton, mDeleteWorkspaceButton);
            Grid.SetColumn(workspacesArea, 1);

            grid.Children.Add(repositoriesArea);
            grid.Children.Add(workspacesArea);

            Children.Add(grid);
        }

        /// <summary>
        /// DockPanel docks children in the order they are added. The title goes on top and the
        /// buttons just below it. The list, added last and not docked, fills the remaining space.
        /// </summary>
        static Control CreateListArea(Control title, ListBox list, params Button[] buttons)
        {
            DockPanel result = new DockPanel();
            result.Margin = new Avalonia.Thickness(10);

            DockPanel.SetDock(title, Dock.Top);
            result.Children.Add(title);

            StackPanel buttonsPanel = new StackPanel();
            buttonsPanel.Orientation = Orientation.Horizontal;
            buttonsPanel.Spacing = 5;
            buttonsPanel.Margin = new Avalonia.Thickness(0, 5);
            foreach (Button button in buttons)
                buttonsPanel.Children.Add(button);
            DockPanel.SetDock(buttonsPanel, Dock.Top);
            result.Children.Add(buttonsPanel);

            result.Children.Add(list);
            return result;
        }

        /// <summary>
        /// Every panel button is made here so its click handler is registered through
        /// mEventExceptionsCatcher, like the list double-tap handlers.
        /// </summary>
        Button CreateButton(PlasticLocalization.Name text, EventHandler<Avalonia.Interactivity.RoutedEventArgs> handler)
        {
            Button result = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(text));
            mEventExceptionsCatcher.SetClickEvent(result, handler);
            return result;
        }

        TextBlock mServerTextBlock;
        ListBox mRepositoriesList;
        ListBox mWorkspacesList;
        Button mNewRepositoryButton;
        Button mRenameRepositoryButton;
        Button mDeleteRepositoryButton;
        Button mNewWorkspaceButton;
        Button mOpenWorkspaceButton;
        Button mRenameWorkspaceButton;
        Button mDeleteWorkspaceButton;

        readonly Window mParentWindow;
        readonly IOpenWorkspace mOpenWorkspace;
        readonly IPlasticWebRestApi mRestApi;
        readonly IProgressControls mProgressControls;
        readonly IDeleteWorkspacesListener mDeleteWorkspacesListener;
        readonly IDeleteRepositoriesListener mDeleteRepositoriesListener;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
