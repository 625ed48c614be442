/*
 * Collects a workspace name, a folder and a repository, and returns them as WorkspaceCreationData
 * once the modal dialog closes. Both entry points, one preselecting a repository and one
 * prefilling a folder, go through ShowAsync, which reads the controls after the dialog closes and
 * sets Result from how it closed. The repository list is loaded from the default server through a
 * thread waiter, and the explore button can add a repository the list lacks. The folder follows
 * the typed name while it still equals the last suggestion, and Create validates before closing
 * with Ok.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs
{
    /// <summary>
    /// Asks for a new workspace: its name, its folder and the repository of the default server it
    /// works on. The name and the folder are checked before the dialog closes.
    /// </summary>
    internal class CreateWorkspaceDialog : PlasticDialog
    {
        internal TextBox WorkspaceNameEntry { get { return mWorkspaceNameEntry; } }
        internal TextBox WorkspacePathEntry { get { return mWorkspacePathEntry; } }
        internal ComboBox RepositoriesComboBox { get { return mRepositoriesComboBox; } }
        internal Button ExploreRepositoriesButton { get { return mExploreRepositoriesButton; } }
        internal Button CreateButton { get { return mCreateButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal TextBox NotificationLabel { get { return mProgressControls.NotificationLabel; } }

        internal static async Task<WorkspaceCreationData> CreateWorkspaceForHomePanelAsync(
            IPlasticWebRestApi restApi,
            Window parentWindow,
            RepositorySpec repSpec,
            bool isGluonMode)
        {
            // No folder is prefilled, so the folder follows the name. The given repository is
            // selected once the list loads, if it is in the list.
            return await ShowAsync(new CreateWorkspaceDialog(restApi, repSpec, null), parentWindow);
        }

        /// <summary>
        /// For a folder of the user's: the workspace goes there and takes the folder's name.
        /// </summary>
        internal static async Task<WorkspaceCreationData> CreateWorkspaceInPathAsync(
            Window parentWindow,
            string wkPath)
        {
            return await ShowAsync(new CreateWorkspaceDialog(null, null, wkPath), parentWindow);
        }

        /// <summary>
        /// The fields are filled whether the dialog was accepted or cancelled; only Result tells
        /// the two apart.
        /// </summary>
        static async Task<WorkspaceCreationData> ShowAsync(
            CreateWorkspaceDialog dialog, Window parentWindow)
        {
            DialogResult result = await dialog.ShowDialog<DialogResult>(parentWindow);

            WorkspaceCreationData data = dialog.BuildCreationData();
            data.Result = result == DialogResult.Ok;
            return data;
        }

        CreateWorkspaceDialog(IPlasticWebRestApi restApi, RepositorySpec repSpec, string wkPath)
        {
            mRestApi = restApi;
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.NewWorkspaceTitle);
            Width = 600;

            BuildComponents();
            FillRepositories(repSpec);

            if (string.IsNullOrEmpty(wkPath))
                return;

            mWorkspacePathEntry.Text = wkPath;
            // A folder given with a trailing separator still yields its last segment as the name,
            // where GetFileName alone would return an empty string. The path was set first and no
            // longer equals the initial suggestion, so the name's text-changed handler leaves it
            // alone.
            mWorkspaceNameEntry.Text = Path.GetFileName(wkPath.TrimEnd(Path.DirectorySeparatorChar));
        }

        void CreateButton_Click(object sender, EventArgs e)
        {
            WorkspaceCreationData data = BuildCreationData();

            // Errors appear in the dialog's validation area and keep the dialog open.
            string error = Validate(data, PlasticGui.Plastic.API.GetAllWorkspaces());

            if (error != null)
            {
                mProgressControls.ShowError(error);
                return;
            }

            Close(DialogResult.Ok);
        }

        /// <summary>
        /// Picks the repository in the repository explorer, which also lists other servers'.
        /// </summary>
        async void ExploreRepositoriesButton_Click(object sender, EventArgs e)
        {
            // The explorer starts at the default server but may return a repository from another
            // server. A null result leaves the current selection as it is.
            RepositoryInfo chosen = await RepositoryExplorerDialog.AskForRepositoryAsync(
                mRestApi, this, new PlasticGuiMessage(this), ClientConfig.Get().GetDefaultServer());

            if (chosen == null)
                return;

            // Repositories are matched by spec, not by object reference, because the chosen info
            // and the listed one can be separate objects. A repository not already listed is
            // appended to a copy, which then replaces the item source.
            List<RepositoryInfo> repositories = mRepositoriesComboBox.Items.OfType<RepositoryInfo>().ToList();
            RepositoryInfo shown = repositories.FirstOrDefault(r => r.GetRepSpec().Equals(chosen.GetRepSpec()));

            if (shown == null)
            {
                repositories.Add(chosen);
                mRepositoriesComboBox.ItemsSource = repositories;
                shown = chosen;
            }

            mRepositoriesComboBox.SelectedItem = shown;
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void WorkspaceNameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The folder follows the name until the user writes a folder of his own.
            if (mWorkspacePathEntry.Text != mLastSuggestedPath)
                return;

            // Example: with root R and the name demo, the folder becomes R/demo. The suggestion is
            // remembered so the next keystroke can still tell it apart from a folder the user
            // typed. A null name counts as empty and gives R itself.
            mLastSuggestedPath = Path.Combine(GetWorkspacesRoot(), mWorkspaceNameEntry.Text ?? string.Empty);
            mWorkspacePathEntry.Text = mLastSuggestedPath;
        }

        WorkspaceCreationData BuildCreationData()
        {
            // The as cast turns a missing selection into a null RepSpec, which Validate rejects.
            RepositoryInfo repInfo = mRepositoriesComboBox.SelectedItem as RepositoryInfo;

            return new WorkspaceCreationData
            {
                WorkspaceName = mWorkspaceNameEntry.Text?.Trim(),
                WorkspacePath = mWorkspacePathEntry.Text?.Trim(),
                RepSpec = repInfo?.GetRepSpec()
            };
        }

        static string Validate(WorkspaceCreationData data, List<WorkspaceInfo> workspaces)
        {
            // The checks run in order: empty name or folder, then missing repository, then a
            // duplicate name. Only the first failing check's message is returned, and null means
            // the data is valid.
            if (string.IsNullOrEmpty(data.WorkspaceName) || string.IsNullOrEmpty(data.WorkspacePath))
                return PlasticLocalization.GetString(PlasticLocalization.Name.EmptyNameError);

            if (data.RepSpec == null)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ChooseRepositoryError);

            // The name comparison is exact and case-sensitive, and the folder is not compared
            // against existing workspaces.
            if (workspaces.Any(w => w.Name == data.WorkspaceName))
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.WorkspaceAlreadyExistsError, data.WorkspaceName);

            return null;
        }

        void FillRepositories(RepositorySpec repSpec)
        {
            // The repository query is the waiter's work step and filling the combo box is its
            // completion step. The completion checks waiter.Exception first, so a failed query
            // shows its message and leaves the list empty.
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            List<RepositoryInfo> repositories = null;

            waiter.Execute(
                () => repositories = PlasticGui.Plastic.API.GetAllRepositories(
                    ClientConfig.Get().GetDefaultServer()),
                () =>
                {
                    if (waiter.Exception != null)
                    {
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    mRepositoriesComboBox.ItemsSource = repositories;
                    // Selects the repository matching the given spec if one was given, otherwise
                    // the first one. An empty list leaves nothing selected.
                    mRepositoriesComboBox.SelectedItem = repositories.FirstOrDefault(
                        r => repSpec != null && r.GetRepSpec().Equals(repSpec)) ?? repositories.FirstOrDefault();
                });
        }

        static string GetWorkspacesRoot()
        {
            // Suggested folders go under a wkspaces directory in the user's profile folder.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "wkspaces");
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.NewWorkspaceTitle));
            SetExplanation(PlasticLocalization.GetString(PlasticLocalization.Name.NewWorkspaceExplanation));

            mWorkspaceNameEntry = ControlBuilder.TextBoxes.CreateTextBox(string.Empty);
            // The first suggestion is the root plus a trailing separator, the same as the folder
            // box's starting text, so the first typed name replaces it with a full suggestion.
            mLastSuggestedPath = GetWorkspacesRoot() + Path.DirectorySeparatorChar;
            mWorkspacePathEntry = ControlBuilder.TextBoxes.CreateTextBox(mLastSuggestedPath);
            mEventExceptionsCatcher.SetTextChangedEvent(mWorkspaceNameEntry, WorkspaceNameEntry_TextChanged);

            mRepositoriesComboBox = new ComboBox();
            mRepositoriesComboBox.DisplayMemberBinding = new Avalonia.Data.Binding(nameof(RepositoryInfo.Name));

            mExploreRepositoriesButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChooseButton));
            mEventExceptionsCatcher.SetClickEvent(mExploreRepositoriesButton, ExploreRepositoriesButton_Click);

            AddComponents(
                EntriesPacker.CreateEntriesHPanel(LABEL_WIDTH,
                    ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.WorkspaceNameLabel)),
                    mWorkspaceNameEntry),
                EntriesPacker.CreateEntriesHPanel(LABEL_WIDTH,
                    ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.WorkspacePathLabel)),
                    mWorkspacePathEntry),
                EntriesPacker.CreateEntriesHPanel(LABEL_WIDTH,
                    ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryLabel)),
                    mRepositoriesComboBox,
                    mExploreRepositoriesButton));

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mCreateButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateButton));
            // IsDefault lets Enter press Create, which still validates first, and IsCancel below
            // lets Escape close the dialog as Cancel.
            mCreateButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mCreateButton, CreateButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mCreateButton, mCancelButton);

            // Built last because it needs the validation area and the Create button. The
            // constructor calls FillRepositories only after BuildComponents, because that method
            // reports errors through this object.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label, mCreateButton);
        }

        TextBox mWorkspaceNameEntry;
        TextBox mWorkspacePathEntry;
        ComboBox mRepositoriesComboBox;
        Button mExploreRepositoriesButton;
        Button mCreateButton;
        Button mCancelButton;
        ProgressControlsForDialogs mProgressControls;
        /// <summary>
        /// The last folder the dialog filled in by itself. The folder box follows the name only
        /// while its text still equals this value.
        /// </summary>
        string mLastSuggestedPath;

        readonly IPlasticWebRestApi mRestApi;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Shared width of the label column, so the three entry rows line up.
        /// </summary>
        const int LABEL_WIDTH = 130;
    }
}
