/*
 * Shows a modal dialog that collects a source server, repository and branch and a destination
 * server and repository for pushing or pulling a branch, and returns them as a
 * BranchReplicationData. The static entry points build the dialog, prefill it from a repository
 * spec, a branch or an earlier request, await the user's answer, and then read the text boxes back
 * into repository specs. All entry fields start disabled, and EnableNeededWidgets unlocks only
 * those that the replication type lets the user change. Choose buttons open explorer dialogs that
 * write back into the text boxes, and each one refreshes the profile label. Clicking Replicate
 * checks that no field is empty before handing off to the fetch-no-data validation.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.CM.Common.Replication;

using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Replication;

namespace PlasticAvalonia.WorkspaceWindow.Views.Replication
{
    internal class ReplicationDialog : PlasticDialog, System.IDisposable
    {
        /// <summary>
        /// These read-only accessors return the controls built in BuildComponents, which the
        /// constructor calls, so they hold the same instances that the handlers read and write.
        /// </summary>
        internal Button ChooseSourceServerButton { get { return mChooseSourceServer; } }
        internal Button ChooseSourceRepositoryButton { get { return mChooseSourceRepository; } }
        internal Button ChooseSourceBranchButton { get { return mChooseSourceBranch; } }
        internal Button ChooseDestinationServerButton { get { return mChooseDestinationServer; } }
        internal Button ChooseDestinationRepositoryButton { get { return mChooseDestinationRepository; } }
        internal Button ReplicateButton { get { return mReplicateButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal TextBox SourceServerEntry { get { return mSourceServer; } }
        internal TextBox SourceRepositoryEntry { get { return mSourceRepository; } }
        internal TextBox SourceBranchEntry { get { return mSourceBranch; } }
        internal TextBox DestinationServerEntry { get { return mDestinationServer; } }
        internal TextBox DestinationRepositoryEntry { get { return mDestinationRepository; } }
        internal CheckBox DoNotReplicateDataCheckBox { get { return mFetchNoDataCheckButton; } }
        internal TextBlock ProfileLabel { get { return mProfileLabel; } }
        internal TextBox NotificationLabel { get { return mValidationArea.Label; } }

        /// <summary>
        /// Wraps the click handlers on registration; Dispose passes each button and handler pair
        /// back to it, so every SetClickEvent call needs a matching UnsetClickEvent there.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Pull keeps the given repository as the destination and asks for the remote source; the
        /// branch name is prefilled as the source branch.
        /// </summary>
        internal static async Task<BranchReplicationData> PullBranchAsync(
            Window window,
            IPlasticWebRestApi restApi,
            RepositorySpec repSpec,
            BranchInfo branch,
            GuiHelpEvents guiHelpEvents)
        {
            return await ReplicateBranchAsync(window, restApi, repSpec, branch,
                ReplicationType.Pull, guiHelpEvents);
        }

        /// <summary>
        /// Passes a null branch, so FillFields skips the branch name and the source branch must be
        /// picked with its Choose button, which only PullRemote enables.
        /// </summary>
        internal static async Task<BranchReplicationData> PullRemoteBranchAsync(
            Window window,
            IPlasticWebRestApi restApi,
            RepositorySpec repSpec,
            GuiHelpEvents guiHelpEvents)
        {
            return await ReplicateBranchAsync(
                window, restApi, repSpec, null, ReplicationType.PullRemote, guiHelpEvents);
        }

        /// <summary>
        /// Push puts the given repository and branch on the source side and asks for the
        /// destination.
        /// </summary>
        internal static async Task<BranchReplicationData> PushBranchAsync(
            Window window,
            IPlasticWebRestApi restApi,
            RepositorySpec repSpec,
            BranchInfo branch,
            GuiHelpEvents guiHelpEvents)
        {
            return await ReplicateBranchAsync(window, restApi, repSpec, branch,
                ReplicationType.Push, guiHelpEvents);
        }

        /// <summary>
        /// Reopens the dialog prefilled with an earlier request, so the user can edit it and submit
        /// it again.
        /// </summary>
        internal static async Task<BranchReplicationData> RetryReplicaAsync(
            Window window,
            IPlasticWebRestApi restApi,
            BranchReplicationData data,
            GuiHelpEvents guiHelpEvents)
        {
            try
            {
                // The using block calls the explicit IDisposable.Dispose, which detaches the click
                // handlers once the dialog has returned.
                using (ReplicationDialog dialog = new ReplicationDialog(
                    window,
                    restApi,
                    ReplicationDialogs.GetReplicationDialogTitle(data.Type, data.BranchInfo),
                    guiHelpEvents))
                {
                    dialog.FillFields(data);
                    // Tests the FetchNoData bit with a mask, so the checkbox restores the earlier
                    // choice even when other flags are set as well.
                    dialog.SetupFetchNoDataCheckbutton(
                        data.Type,
                        (data.FetchOptions & FetchOptions.FetchNoData) == FetchOptions.FetchNoData);

                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // Any result other than Ok, including a window closed without a result, yields
                    // Result = false with no other data.
                    if (dialogResult != DialogResult.Ok)
                        return new BranchReplicationData() { Result = false };

                    BranchReplicationData resultData = dialog.ReadDataFromFields();
                    // ReadDataFromFields does not set Type, so it is copied over from the earlier
                    // request.
                    resultData.Type = data.Type;
                    return resultData;
                }
            }
            catch (Exception ex)
            {
                // On failure the exception is reported, and a fresh BranchReplicationData is
                // returned without setting Result.
                ExceptionsHandler.HandleException(ex);
                return new BranchReplicationData();
            }
        }

        /// <summary>
        /// Undoes the seven click registrations made in BuildComponents, CreateSourceArea and the
        /// BuildChoose*Button helpers, one for each button.
        /// </summary>
        void System.IDisposable.Dispose()  
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mChooseSourceServer, ChooseServer_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mChooseDestinationServer, ChooseServer_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mChooseSourceRepository, ChooseRepository_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mChooseDestinationRepository, ChooseRepository_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                 mChooseSourceBranch, ChooseBranch_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mReplicateButton, ReplicateButton_Click);
        }

        /// <summary>
        /// Shared by the pull, remote pull and push entry points. It prefills from repSpec and
        /// branch, then starts a query for the last replication source of the branch to suggest the
        /// other side, before showing the dialog.
        /// </summary>
        static async Task<BranchReplicationData> ReplicateBranchAsync(
            Window window,
            IPlasticWebRestApi restApi,
            RepositorySpec repSpec,
            BranchInfo branch,
            ReplicationType type,
            GuiHelpEvents guiHelpEvents)
        {
            try
            {
                using (ReplicationDialog dialog = new ReplicationDialog(
                    window,
                    restApi,
                    ReplicationDialogs.GetReplicationDialogTitle(type, branch),
                    guiHelpEvents))
                {
                    dialog.FillFields(repSpec, branch, type);
                    // A new request always starts with the checkbox cleared; it is hidden for
                    // Push.
                    dialog.SetupFetchNoDataCheckbutton(type, false);

                    // This starts before ShowDialog is awaited, so the suggestion can fill in the
                    // fields while the dialog is opening or already shown.
                    dialog.FillSuggestedReplicationInfo(repSpec, branch, type);

                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    if (dialogResult != DialogResult.Ok)
                        return new BranchReplicationData() { Result = false };

                    BranchReplicationData data = dialog.ReadDataFromFields();
                    // Type is set here because ReadDataFromFields has no access to it.
                    data.Type = type;
                    return data;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return new BranchReplicationData();
            }
        }

        /// <summary>
        /// Looks up the most recent replication source for the branch through a waiter and fills
        /// the remote side from it. The querier also gets mSuggestedServers by reference, so the
        /// server explorer lists whatever it leaves there.
        /// </summary>
        internal void FillSuggestedReplicationInfo(
            RepositorySpec repSpec,
            BranchInfo branch,
            ReplicationType type)
        {
            ReplicationSourceInfo replicationSource = null;

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            // Replicate stays disabled until the after-operation delegate runs
            // EnableNeededWidgets, so the user cannot submit before the suggestion arrives or
            // fails.
            mReplicateButton.IsEnabled = false;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    replicationSource = ReplicationSourcesQuerier.GetLatestReplicationSource(
                        repSpec, branch, ref mSuggestedServers);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Widgets are enabled before the exception check, so a failed lookup still
                    // leaves the dialog usable with its prefilled values.
                    EnableNeededWidgets(type);

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    FillSuggestedReplicationInfo(replicationSource, type);
                });
        }

        /// <summary>
        /// The window Title is the fixed localized dialog title, while the title argument goes to
        /// BuildComponents for the heading set with SetTitle.
        /// </summary>
        ReplicationDialog(
            Window window,
            IPlasticWebRestApi restApi,
            string title,
            GuiHelpEvents guiHelpEvents)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.ReplicationDialogTitle
                );

            mRestApi = restApi;
            mGuiHelpEvents = guiHelpEvents;
            mWindow = window;
            Width = DIALOG_WIDTH;

            // BuildComponents creates every control and the progress controls that the later Fill
            // and Validate calls use, so it must run here, before any of them.
            BuildComponents(title);
        }

        void CancelButton_Click(object sender, System.EventArgs args)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Checks the five fields in order and stops at the first empty one, so only one error
        /// shows at a time. This handler never closes the dialog itself; it passes the dialog and
        /// the progress controls to the fetch-no-data validation.
        /// </summary>
        void ReplicateButton_Click(object sender, System.EventArgs args)
        {
            if (!ValidateServer(mSourceServer.Text))
                return;

            if (!ValidateRepository(mSourceRepository.Text))
                return;

            if (!ValidateBranch(mSourceBranch.Text))
                return;

            if (!ValidateServer(mDestinationServer.Text))
                return;

            if (!ValidateRepository(mDestinationRepository.Text))
                return;

            // The destination server is resolved from what the user typed before validation, and
            // the checkbox state is read even when the box is hidden for Push.
            FetchNoDataValidation.AsyncValidate(
                PlasticGui.Plastic.API.ResolveServerFromUserInput(mDestinationServer.Text),
                mFetchNoDataCheckButton.IsChecked.Value,
                this,
                mProgressControlsForDialogs);
        }

        /// <summary>
        /// The same handler serves both server Choose buttons, and sender tells it which text box
        /// to fill.
        /// </summary>
        async void ChooseServer_Click(object sender, System.EventArgs args)
        {
            try
            {
                // Passes a new list copied from mSuggestedServers rather than the field itself.
                string chosenServer = await PlasticAvalonia.WorkspaceWindow.ExplorerDialogs.ServerExplorerDialog.AskForServer(
                    new System.Collections.Generic.List<string>(mSuggestedServers),
                    this);

                // Null means the explorer was dismissed, and the field is left unchanged.
                if (chosenServer == null)
                    return;

                if (sender == mChooseSourceServer)
                {
                    ChooseServer(mSourceServer, chosenServer);
                    return;
                }

                ChooseServer(mDestinationServer, chosenServer);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Resolves the matching server text first, so the repository explorer browses the server
        /// that the side currently names; an empty result stops the handler with the empty-server
        /// error.
        /// </summary>
        async void ChooseRepository_Click(object sender, System.EventArgs args)
        {
            try
            {
                string server;

                if (sender == mChooseSourceRepository)
                    server = PlasticGui.Plastic.API.ResolveServerFromUserInput(mSourceServer.Text);
                else
                    server = PlasticGui.Plastic.API.ResolveServerFromUserInput(mDestinationServer.Text);

                if (!ValidateServer(server))
                    return;

                var chosenRepo = await PlasticAvalonia.WorkspaceWindow.ExplorerDialogs.RepositoryExplorerDialog.AskForRepositoryAsync(
                    mRestApi,
                    this,
                    new PlasticAvalonia.Ui.PlasticGuiMessage(mWindow),
                    server);

                if (chosenRepo == null)
                    return;

                if (sender == mChooseSourceRepository)
                {
                    // The chosen repository carries its own server, which replaces the side's
                    // server text and refreshes the profile label along with the repository name.
                    ChooseServer(mSourceServer, chosenRepo.Server);
                    mSourceRepository.Text = chosenRepo.Name;
                    return;
                }

                ChooseServer(mDestinationServer, chosenRepo.Server);
                mDestinationRepository.Text = chosenRepo.Name;
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Only the source side has a branch, so this handler always reads the source server and
        /// repository.
        /// </summary>
        async void ChooseBranch_Click(object sender, System.EventArgs args)
        {
            try
            {
                // Validates the raw text, while the query below uses the resolved server.
                if (!ValidateServer(mSourceServer.Text))
                    return;

                if (!ValidateRepository(mSourceRepository.Text))
                    return;

                // For example, a repository "code" on server "host:8087" gives the query "find
                // branch on repository 'code@host:8087'".
                string query = string.Format(
                    "find branch on repository '{0}@{1}'",
                    mSourceRepository.Text,
                    PlasticGui.Plastic.API.ResolveServerFromUserInput(mSourceServer.Text));

                var chosenBranch = await PlasticAvalonia.WorkspaceWindow.ExplorerDialogs.BranchesExplorerDialog.AskForBranchAsync(
                    this,
                    query,
                    mGuiHelpEvents);

                if (chosenBranch == null)
                    return;

                mSourceBranch.Text = chosenBranch.Name;
                // Keeps the whole BranchInfo, because ReadDataFromFields returns this object
                // rather than the branch text.
                mSourceBranchInfo = chosenBranch;
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void SetupFetchNoDataCheckbutton(ReplicationType type, bool bChecked)
        {
            mFetchNoDataCheckButton.IsChecked = bChecked;

            // Fetching without data is offered only when pulling; for Push the box is hidden but
            // its value is still read.
            mFetchNoDataCheckButton.IsVisible = type != ReplicationType.Push;
        }

        /// <summary>
        /// Restores every field from an earlier request and reloads the server suggestions from the
        /// configured profiles instead of querying them.
        /// </summary>
        void FillFields(BranchReplicationData data)
        {
            mSourceBranchInfo = data.BranchInfo;
            mSourceServer.Text = ResolveServer.ToDisplayString(data.SourceRepSpec.Server);
            mSourceRepository.Text = data.SourceRepSpec.Name;
            mSourceBranch.Text = data.BranchInfo.Name;
            mDestinationServer.Text = ResolveServer.ToDisplayString(data.DestinationRepSpec.Server);
            mDestinationRepository.Text = data.DestinationRepSpec.Name;
            mSuggestedServers = CmConnection.Get().GetProfileManager().GetProfileServers();

            // The profile shown is the remote side's: the destination server for Push, otherwise
            // the source server.
            string serverForProfile = data.Type == ReplicationType.Push ?
                data.DestinationRepSpec.Server : data.SourceRepSpec.Server;

            SetProfileLabel(serverForProfile);

            EnableNeededWidgets(data.Type);
        }

        /// <summary>
        /// Places the known repository on the local side: the source for Push, the destination for
        /// Pull and PullRemote. The other side is left to the suggestion query or to the user.
        /// </summary>
        void FillFields(RepositorySpec repSpec, BranchInfo branch, ReplicationType type)
        {
            mSourceBranchInfo = branch;

            if (type == ReplicationType.Push)
            {
                mSourceServer.Text = ResolveServer.ToDisplayString(repSpec.Server);
                mSourceRepository.Text = repSpec.Name;
                mSourceBranch.Text = branch.Name;
                return;
            }

            mDestinationServer.Text = ResolveServer.ToDisplayString(repSpec.Server);
            mDestinationRepository.Text = repSpec.Name;

            // PullRemote has a null branch, so it must return before branch.Name is read.
            if (type == ReplicationType.PullRemote)
                return;

            mSourceBranch.Text = branch.Name;
        }
        /// <summary>
        /// Fills the remote side from the last replication source, mirroring FillFields: the
        /// destination for Push, the source otherwise.
        /// </summary>
        void FillSuggestedReplicationInfo(
            ReplicationSourceInfo replSource,
            ReplicationType type)
        {
            // The profile label is refreshed even when no source was found, by passing a null
            // server to the profile lookup.
            string serverForProfile = replSource == null ? null : replSource.Server;
            SetProfileLabel(serverForProfile);

            if (replSource == null)
                return;

            if (type == ReplicationType.Push)
            {
                mDestinationServer.Text = ResolveServer.ToDisplayString(replSource.Server);
                mDestinationRepository.Text = replSource.RepositoryName;
                return;
            }

            mSourceServer.Text = ResolveServer.ToDisplayString(replSource.Server);
            mSourceRepository.Text = replSource.RepositoryName;
        }

        /// <summary>
        /// Unlocks controls by type. Push opens the destination server box and its two Choose
        /// buttons; Pull opens the source server box and its server and repository buttons;
        /// PullRemote also opens the branch button. The repository and branch boxes themselves stay
        /// disabled, so those values change only through the explorers.
        /// </summary>
        void EnableNeededWidgets(ReplicationType type)
        {
            mReplicateButton.IsEnabled = true;

            if (type == ReplicationType.Push)
            {
                mDestinationServer.IsEnabled = true;
                mChooseDestinationServer.IsEnabled = true;
                mChooseDestinationRepository.IsEnabled = true;
                return;
            }

            mSourceServer.IsEnabled = true;
            mChooseSourceServer.IsEnabled = true;
            mChooseSourceRepository.IsEnabled = true;

            if (type == ReplicationType.Pull)
                return;

            mChooseSourceBranch.IsEnabled = true;
        }

        void SetProfileLabel(string chosenServer)
        {
            // If no profile matches the server, the label shows the localized "undefined" name
            // instead.
            ServerProfile profile = CmConnection.Get().GetProfileManager().
                GetProfileForServer(chosenServer);

            string profileName = profile != null ? profile.Name :
                PlasticLocalization.GetString(PlasticLocalization.Name.Undefined);

            mProfileLabel.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.UsingProfile, profileName);
        }

        bool ValidateServer(string server)
        {
            return ValidateEmptyField(server, PlasticLocalization.Name.ReplicationEmptyServer);
        }

        bool ValidateRepository(string repository)
        {
            return ValidateEmptyField(
                repository, PlasticLocalization.Name.ReplicationEmptyRepository);
        }

        /// <summary>
        /// Only null or "" fail here; text made only of spaces passes, and ReadDataFromFields trims
        /// it later. A passing field clears any earlier message from the validation label.
        /// </summary>
        bool ValidateEmptyField(string field, PlasticLocalization.Name error)
        {
            if (!string.IsNullOrEmpty(field))
            {
                mValidationArea.Label.Text = string.Empty;
                return true;
            }

            // Errors go through the progress controls, which write to the same validation label
            // that the success branch clears.
            mProgressControlsForDialogs.ShowError(PlasticLocalization.GetString(error));
            return false;
        }

        bool ValidateBranch(string branch)
        {
            return ValidateEmptyField(
                branch, PlasticLocalization.Name.ReplicationEmptyBranch);
        }

        /// <summary>
        /// Builds the result from the trimmed text of each side, with the server resolved before
        /// the repository spec is built. BranchInfo comes from mSourceBranchInfo, not from the
        /// branch text box.
        /// </summary>
        BranchReplicationData ReadDataFromFields()
        {
            return new BranchReplicationData()
            {
                Result = true,
                BranchInfo = mSourceBranchInfo,
                SourceRepSpec = RepositorySpec.
                    BuildFromNameAndResolvedServer(mSourceRepository.Text.Trim(),
                        PlasticGui.Plastic.API.ResolveServerFromUserInput(mSourceServer.Text.Trim())),
                DestinationRepSpec = RepositorySpec.
                    BuildFromNameAndResolvedServer(mDestinationRepository.Text.Trim(),
                        PlasticGui.Plastic.API.ResolveServerFromUserInput(mDestinationServer.Text.Trim())),
                FetchOptions = GetFetchOptions(mFetchNoDataCheckButton.IsChecked.Value),
            };
        }

        /// <summary>
        /// Checked maps to FetchNoData and unchecked maps to FetchAll; no other flags are produced.
        /// </summary>
        FetchOptions GetFetchOptions(bool isFetchNodataButtonActive)
        {
            if (isFetchNodataButtonActive)
                return FetchOptions.FetchNoData;

            return FetchOptions.FetchAll;
        }

        void ChooseServer(TextBox serverField, string server)
        {
            // The profile label follows the server that was last chosen, from either side.
            SetProfileLabel(server);

            serverField.Text = ResolveServer.ToDisplayString(server);
        }

        void BuildComponents(string title)
        {
            SetTitle(title);
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.ReplicationDialogExplanation
                ));

            // Created here, not in the area builders, because it is added below the replication
            // area and outside it.
            mFetchNoDataCheckButton = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReplicationDataForCloudMessage
                    ));

            mProfileLabel = ControlBuilder.TextBlocks.CreateTextBlock();

            AddComponents(CreateReplicationArea(), mFetchNoDataCheckButton, mProfileLabel);

            mValidationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(mValidationArea);

            // IsDefault lets the Enter key trigger Replicate, and IsCancel below lets Escape
            // trigger Cancel.
            mReplicateButton= ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.Replicate));
            mReplicateButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(
                mReplicateButton, ReplicateButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Click);

            AddButtons(mReplicateButton, mCancelButton, null);

            // Must come after mValidationArea exists because it reuses its progress bar and label;
            // every ShowError call in ValidateEmptyField goes through this object.
            mProgressControlsForDialogs = new ProgressControlsForDialogs(
                mValidationArea.Progress,
                mValidationArea.Label,
                null);
        }

        Avalonia.Controls.Panel CreateReplicationArea()
        {
            Avalonia.Controls.Panel sourcePlace = CreateSourceArea();
            Avalonia.Controls.Panel destinationPlace = CreateDestinationArea();

            // Two 285-pixel columns with a 30-pixel gap need 600 pixels, which fits inside the
            // 650-pixel dialog width.
            sourcePlace.Width = destinationPlace.Width = REPLICATION_AREA_WIDTH;

            return EntriesPacker.CreateHPanel(
                30,
                sourcePlace,
                destinationPlace);
        }

        /// <summary>
        /// Every entry row starts disabled; EnableNeededWidgets later turns on only the ones the
        /// replication type allows.
        /// </summary>
        Avalonia.Controls.Panel CreateFieldArea(TextBox textBox, Button button)
        {
            textBox.IsEnabled = false;
            button.IsEnabled = false;

            return EntriesPacker.CreateEntryHPanel(0, textBox, button);
        }

        Avalonia.Controls.Panel CreateSourceArea()
        {
            TextBlock explanationTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReplicationSourceExplanation));

            explanationTextBlock.Margin = new Avalonia.Thickness(0, 0, 0, 5);

            mSourceServer = ControlBuilder.TextBoxes.CreateTextBox();
            // The localized defaults are placeholder text that the Fill methods overwrite; an
            // untouched default is not empty, so it passes the empty-field checks.
            mSourceServer.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.ReplicationDefaultSourceServer);

            mSourceRepository = ControlBuilder.TextBoxes.CreateTextBox();
            mSourceRepository.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.ReplicationDefaultSourceRepository);

            mSourceBranch = ControlBuilder.TextBoxes.CreateTextBox();
            mSourceBranch.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.ReplicationDefaultSourceBranch);

            mChooseSourceServer = BuildChooseServerButton();

            mChooseSourceRepository = BuildChooseRepositoryButton();

            mChooseSourceBranch = BuildChooseButton();
            // The branch button is wired here directly because it has no shared builder like the
            // server and repository buttons.
            mEventExceptionsCatcher.SetClickEvent(
                mChooseSourceBranch, ChooseBranch_Click);

            return EntriesPacker.CreateVPanel(
                explanationTextBlock,
                CreateFieldArea(mSourceServer, mChooseSourceServer),
                CreateFieldArea(mSourceRepository, mChooseSourceRepository),
                CreateFieldArea(mSourceBranch, mChooseSourceBranch)
                );
        }

        Avalonia.Controls.Panel CreateDestinationArea()
        {
            TextBlock explanationTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReplicationDestinationExplanation));

            explanationTextBlock.Margin = new Avalonia.Thickness(0, 0, 0, 5);

            mDestinationServer = ControlBuilder.TextBoxes.CreateTextBox();
            mDestinationServer.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.ReplicationDefaultDestinationServer);

            mDestinationRepository = ControlBuilder.TextBoxes.CreateTextBox();
            mDestinationRepository.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.ReplicationDefaultDestinationRepository);

            // Uses the same server and repository handlers as the source side; each handler tells
            // the sides apart by comparing the sender.
            mChooseDestinationServer = BuildChooseServerButton();

            mChooseDestinationRepository = BuildChooseRepositoryButton();

            return EntriesPacker.CreateVPanel(
                explanationTextBlock,
                EntriesPacker.CreateVPanel(
                    EntriesPacker.CreateVPanel(
                        CreateFieldArea(mDestinationServer,mChooseDestinationServer),
                        CreateFieldArea(mDestinationRepository,mChooseDestinationRepository)
                    )
                )
                );
        }

        /// <summary>
        /// Each builder wires its click handler through mEventExceptionsCatcher so that Dispose can
        /// remove it.
        /// </summary>
        Button BuildChooseRepositoryButton()
        {
            Button result = BuildChooseButton();
            mEventExceptionsCatcher.SetClickEvent(
                result, ChooseRepository_Click);
            return result;
        }

        Button BuildChooseServerButton()
        {
            Button result = BuildChooseButton();
            mEventExceptionsCatcher.SetClickEvent(
                 result, ChooseServer_Click);
            return result;
        }

        Button BuildChooseButton()
        {
            return ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ChooseButton));
        }

        /// <summary>
        /// Set by FillFields or by the branch explorer; it stays null for PullRemote until a branch
        /// is chosen.
        /// </summary>
        Codice.CM.Common.BranchInfo mSourceBranchInfo;

        /// <summary>
        /// Filled by FillFields from the profile servers or by the replication source query through
        /// ref, and copied when the server explorer opens.
        /// </summary>
        System.Collections.Generic.List<string> mSuggestedServers;

        TextBox mSourceServer;
        TextBox mDestinationServer;
        TextBox mSourceRepository;
        TextBox mDestinationRepository;
        TextBox mSourceBranch;

        Button mChooseSourceServer;
        Button mChooseDestinationServer;
        Button mChooseSourceBranch;
        Button mChooseSourceRepository;
        Button mChooseDestinationRepository;
        Button mReplicateButton;
        Button mCancelButton;
        CheckBox mFetchNoDataCheckButton;
        TextBlock mProfileLabel;
        ValidationArea mValidationArea;

        /// <summary>
        /// Shows validation errors and progress in the validation area; FetchNoDataValidation gets
        /// it along with the dialog.
        /// </summary>
        PlasticGui.IProgressControls mProgressControlsForDialogs;

        GuiHelpEvents mGuiHelpEvents;

        readonly IPlasticWebRestApi mRestApi;
        readonly Window mWindow;

        const int DIALOG_WIDTH = 650;
        const int REPLICATION_AREA_WIDTH = 285;
    }
}
