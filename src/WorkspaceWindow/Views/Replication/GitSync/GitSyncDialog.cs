/*
 * Runs a modal dialog that collects a Git URL, a user name and a password for synchronizing a
 * repository. The constructor builds the controls and shows the repository read-only. Through a
 * waiter, it then loads the repository info, the repository's hashing algorithm and any stored Git
 * URL into the drop-down. Picking a URL fills in the credentials stored for it, and Sync validates
 * the input, stores the credentials and closes with Ok. SyncAsync shows the dialog, packs the
 * results into a GitSyncData whose Result says whether Ok was chosen, and disposes the dialog,
 * which unhooks its event handlers.
 */
using System;
using System.Collections.Generic;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Replication.GitSync;

namespace PlasticAvalonia.WorkspaceWindow.Views.Replication.GitSync
{
    internal class GitSyncDialog : PlasticDialog, System.IDisposable
    {
        Avalonia.Controls.TextBox mRepositoryEntry;
        DropDownTextBox mGitUrlsDropDown;
        Avalonia.Controls.TextBox mUserNameEntry;
        Avalonia.Controls.TextBox mPasswordEntry;
        Avalonia.Controls.Button mSyncButton;
        Avalonia.Controls.Button mCancelButton;

        /// <summary>
        /// This field and mHashAlgorithmType are set by the background work in FillGitUrls. They
        /// keep their default values if that work fails before reaching them.
        /// </summary>
        Codice.CM.Common.RepositoryInfo mRepositoryInfo;
        Codice.Utils.HashAlgorithmType mHashAlgorithmType;

        /// <summary>
        /// Stores credentials by Git URL. It is read when a URL is picked and written only after a
        /// Sync that passes validation.
        /// </summary>
        readonly BisyncProfileManager mBisyncProfileManager;
        PlasticAvalonia.Ui.ValidationArea mValidationArea;
        PlasticGui.IProgressControls mProgressControls;
        /// <summary>
        /// Every handler registered through this catcher is removed through it again in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new(); 

        const int DIALOG_WIDTH = 650;
        /// <summary>
        /// The same value is passed to each labelled row built by EntriesPacker.
        /// </summary>
        const int HORIZONTAL_ALIGNMENT = 200;

        internal static async System.Threading.Tasks.Task<GitSyncData> SyncAsync(
            Avalonia.Controls.Window window,
            Codice.CM.Common.RepositorySpec repSpec)
        {
            try
            {
                using GitSyncDialog dialog = new(repSpec);
                // The dialog result is awaited before any field is read, so the values are those
                // in the controls when the dialog closed.
                DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                // The data is built for both Ok and Cancel, so callers must check Result before
                // using the URL or the credentials.
                return new GitSyncData(
                        dialog.mRepositoryInfo,
                        dialog.mHashAlgorithmType,
                        dialog.mGitUrlsDropDown.Text,
                        dialog.mUserNameEntry.Text,
                        dialog.mPasswordEntry.Text) { Result = dialogResult == DialogResult.Ok };
            }
            catch (Exception ex)
            {
                // A failure while showing the dialog is reported here, and the caller gets a
                // default value instead of an exception.
                Codice.Client.Common.Threading.ExceptionsHandler.HandleException(ex);
                return default;
            }
        }

        void System.IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectedIndexChangedEvent(mGitUrlsDropDown, GitUrlsDropDown_SelectedIndexChanged);
            mEventExceptionsCatcher.UnsetClickEvent(mSyncButton, SyncButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
        }

        GitSyncDialog(Codice.CM.Common.RepositorySpec repSpec)
        {
            mBisyncProfileManager = new BisyncProfileManager();

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.RegisterInGitWindowTitle);
            Width = DIALOG_WIDTH;

            // BuildComponents must run first, because it creates mRepositoryEntry, the drop-down
            // and the progress controls that FillGitUrls uses.
            BuildComponents(repSpec.Name);

            mRepositoryEntry.IsEnabled = false;
            mRepositoryEntry.Text = repSpec.ToDisplayString();

            FillGitUrls(repSpec);
        }

        void SyncButton_Click(object sender, EventArgs e)
        {
            GitSyncData data = new(
                    mRepositoryInfo, mHashAlgorithmType,
                    mGitUrlsDropDown.Text,
                    mUserNameEntry.Text, mPasswordEntry.Text);

            // Invalid input is reported through the progress controls and the dialog stays open.
            // Credentials are saved only for input that passes validation.
            if (!GitSyncDataValidation.Validate(data, mProgressControls))
                return;

            SaveCredentials(mBisyncProfileManager, data);

            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void GitUrlsDropDown_SelectedIndexChanged(object sender, EventArgs args)
        {
            string url = mGitUrlsDropDown.Text;

            // The user name and password fields are overwritten with whatever the profile manager
            // holds for the chosen URL.
            BisyncCredentials cred = mBisyncProfileManager.GetFromURL(url);

            mUserNameEntry.Text = cred.Username;
            mPasswordEntry.Text = cred.Password;
        }

        static void SaveCredentials(
            BisyncProfileManager bisyncProfileManager,
            GitSyncData data)
        {
            bisyncProfileManager.Add(data.GitUrl, data.UserName, data.Password);
        }

        void FillGitUrls(Codice.CM.Common.RepositorySpec repSpec)
        {
            mProgressControls.ShowProgress(
                    PlasticLocalization.GetString(PlasticLocalization.Name.GettingWkInfo,
                        repSpec.Name));

            List<string> gitUrls = null;

            Codice.Client.Common.Threading.IThreadWaiter waiter = 
                Codice.Client.Common.Threading.ThreadWaiter.GetModalWaiter(10);

            // The first delegate makes the server calls and reads the stored settings. The second
            // delegate runs afterwards and hides the progress, then either reports the exception
            // and leaves the drop-down empty or fills it.
            waiter.Execute(
                delegate()
                {
                    mRepositoryInfo = PlasticGui.Plastic.API.GetRepositoryInfo(repSpec);
                    mHashAlgorithmType = PlasticGui.Plastic.API.GetRepositoryHashingAlgorithm(
                        mRepositoryInfo.Server, mRepositoryInfo.Id);
                    gitUrls = GetStoredGitUrls(mRepositoryInfo);
                },
                delegate()
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        Codice.Client.Common.Threading.ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (gitUrls != null)
                        mGitUrlsDropDown.FillItems(gitUrls.ToArray());
                    // Focus goes to the URL drop-down once loading succeeds, since the repository
                    // box is read-only.
                    mGitUrlsDropDown.Focus();
                });
        }

        static List<string> GetStoredGitUrls(Codice.CM.Common.RepositoryInfo repInfo)
        {
            List<string> gitUrls = new List<string>();

            Codice.Client.BaseCommands.Sync.SyncSettings syncSettings = 
                Codice.Client.BaseCommands.Sync.Storage.SyncStorage.LoadRepositorySettings(
                    "git", null, repInfo.GUID);
            // If no Git sync settings are stored for the repository's GUID, the list comes back
            // empty. Otherwise it holds the single stored URL.
            if (syncSettings == null)
                return gitUrls;

            gitUrls.Add(syncSettings.Repository.Url);
            return gitUrls;
        }

        void BuildComponents(string repName)
        {
            SetTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.RegisterInGitWindowTitle));
            // Two line breaks follow the explanation, which leaves a blank line before the advice.
            SetExplanation(string.Format("{0}{1}{1}{2}",
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.RegisterInGitWindowExplanation, repName),
                    Environment.NewLine,
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.RegisterInGitWindowAdvice)));

            AddComponents(
                CreateRepositoryArea(),
                CreateGitUrlsArea(),
                CreateUserNameArea(),
                CreatePasswordArea());

            mValidationArea = new PlasticAvalonia.Ui.ValidationArea();
            AddLeftPanelInButtonsArea(mValidationArea);

            mSyncButton = ControlBuilder.Buttons.CreatePrimaryButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.SyncButton));
            // Setting IsDefault and IsCancel lets Enter trigger Sync and Escape trigger Cancel.
            mSyncButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(
                mSyncButton, SyncButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Click);

            AddButtons(
                mSyncButton,
                mCancelButton,
                null);

            // The progress controls are created last because they need the validation area, the
            // Sync button and the URL drop-down, all of which are built above.
            mProgressControls = new PlasticAvalonia.Ui.ProgressControlsForDialogs(
                mValidationArea.Progress,
                mValidationArea.Label,
                mSyncButton,
                mGitUrlsDropDown);
        }

        Avalonia.Controls.Panel CreateRepositoryArea()
        {
            mRepositoryEntry = ControlBuilder.TextBoxes.CreateTextBox();

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.RepositoryLabel)),
                mRepositoryEntry);
        }

        Avalonia.Controls.Panel CreateGitUrlsArea()
        {
            mGitUrlsDropDown = ControlBuilder.TextBoxes.CreateDropDownTextBox(string.Empty, new Avalonia.Controls.ContextMenu());

            mEventExceptionsCatcher.SetSelectedIndexChangedEvent(
                mGitUrlsDropDown, GitUrlsDropDown_SelectedIndexChanged);

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.GitUrlLabel)),
                mGitUrlsDropDown);
        }

        Avalonia.Controls.Panel CreateUserNameArea()
        {
            mUserNameEntry = ControlBuilder.TextBoxes.CreateTextBox();
            
            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.UserNameLabel)),
                mUserNameEntry);
        }

        Avalonia.Controls.Panel CreatePasswordArea()
        {
            mPasswordEntry = ControlBuilder.TextBoxes.CreatePasswordTextBox();

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.PasswordLabel)),
                mPasswordEntry);
        }
    }
}
