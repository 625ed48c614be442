/*
 * Shows a modal dialog that gathers what is needed to create a branch and returns it to the
 * caller. Each static entry point picks a base branch, a changeset number and an explanation text,
 * then calls CreateBranchAsync. That method builds the dialog, runs LoadBranchMode before showing
 * it, awaits the modal result, and packs the selected tab's values into a BranchCreationData whose
 * Result flag records acceptance. A manual-entry tab is always present, and LoadBranchMode adds a
 * task tab only when the repository has an issue tracker extension. When shown, the main/current
 * radio buttons rewrite mSelectedBranchBase, which is read when the data is gathered, and Dispose
 * detaches the handlers the build steps attached.
 */
using System;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Common.Threading;
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticAvalonia.Ui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs
{
    /// <summary>
    /// Implements ICreateBranchDialog so the task-mode panel can ask this dialog to start creation,
    /// and IDisposable so the using block in CreateBranchAsync detaches event handlers.
    /// </summary>
    internal class CreateBranchDialog : PlasticDialog, 
        CreateBranchTaskModePanel.ICreateBranchDialog, IDisposable
    {
        internal Panel SelectedTabItemContent
        {
            get
            {
                // Requires a selected tab whose content is a Panel, or the casts throw.
                return (Panel)((TabItem)mBranchModeTabControl.SelectedItem).Content;
            }
        }
        internal CheckBox StbCheckButton { get { return mStbCheckBox; } }
        internal RadioButton MainBranchRadioButton { get { return mMainBranchRadioButton; } }
        internal RadioButton CurrentBranchRadioButton { get { return mCurrentBranchRadioButton; } }
        /// <summary>
        /// Reflects the latest radio-button click, so it can differ from the base branch passed to
        /// the constructor.
        /// </summary>
        internal BranchInfo SelectedBranchBase { get { return mSelectedBranchBase; } }
        /// <summary>
        /// Relies on mProgressControls being the ProgressControlsForDialogs that BuildComponents
        /// creates.
        /// </summary>
        internal TextBox NotificationLabel { get { return (mProgressControls as ProgressControlsForDialogs).NotificationLabel; } }
        internal Button OkButton { get { return mCreateButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal TabControl BranchModeTabControl { get { return mBranchModeTabControl; } }

        /// <summary>
        /// Offers a choice between main and current branch as base. Main starts selected because
        /// mainBranch is passed as the base, and the explanation text is built from currentBranch.
        /// </summary>
        internal static async Task<BranchCreationData> CreateBranchFromMainOrCurrentBranchAsync(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            BranchInfo mainBranch,
            BranchInfo currentBranch,
            Window window,
            bool allowSwitchToBranch,
            string proposedBranchName)
        {
            string changesetStr = PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetBranchExplanation);

            return await CreateBranchAsync(
                globalConfig,
                repSpec,
                mainBranch,
                mainBranch,
                currentBranch,
                -1,
                window,
                BranchCreationUserInfo.GetFromObjectString(repSpec, currentBranch, changesetStr),
                allowSwitchToBranch,
                allowToChangeBaseBranch: true,
                proposedBranchName: proposedBranchName);
        }

        /// <summary>
        /// The base is fixed to baseBranch: no main or current branch is given, and
        /// allowToChangeBaseBranch is false, so no radio buttons appear.
        /// </summary>
        internal static async Task<BranchCreationData> CreateBranchFromLastParentBranchChangesetAsync(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            BranchInfo baseBranch,
            Window window,
            bool allowSwitchToBranch,
            string proposedBranchName = null)
        {
            string changesetStr = PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetBranchExplanation);

            return await CreateBranchAsync(
                globalConfig,
                repSpec,
                baseBranch,
                null,
                null,
                -1,
                window,
                BranchCreationUserInfo.GetFromObjectString(repSpec, baseBranch, changesetStr),
                allowSwitchToBranch,
                allowToChangeBaseBranch: false,
                proposedBranchName: proposedBranchName);
        }

        internal static async Task<BranchCreationData> CreateBranchFromChangesetAsync(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            ChangesetInfo changeset,
            Window window,
            bool allowSwitchToBranch)
        {
            // Resolves the branch that owns the changeset through BranchInfoCache, so that branch
            // becomes the base and appears in the explanation.
            BranchInfo baseBranch = BranchInfoCache.GetBranch(repSpec, changeset.BranchId);

            // For changeset 42 this gives "cs:42", which is passed as the object text of the
            // explanation.
            string changesetStr = LABEL_CS_PREFIX + changeset.ChangesetId;

            return await CreateBranchAsync(
                globalConfig,
                repSpec,
                baseBranch,
                null,
                null,
                changeset.ChangesetId,
                window,
                BranchCreationUserInfo.GetFromObjectString(repSpec, baseBranch, changesetStr),
                allowSwitchToBranch,
                allowToChangeBaseBranch: false,
                proposedBranchName: null);
        }

        internal static async Task<BranchCreationData> CreateBranchFromLabelAsync(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            MarkerExtendedInfo labelInfo,
            Window window,
            bool allowSwitchToBranch)
        {
            // The label's branch becomes the base, and the label's own changeset number is used as
            // the changeset id.
            BranchInfo baseBranch = BranchInfoCache.GetBranch(repSpec, labelInfo.BranchId);

            return await CreateBranchAsync(
                globalConfig,
                repSpec,
                baseBranch,
                null,
                null,
                labelInfo.Changeset,
                window,
                BranchCreationUserInfo.GetFromObjectString(repSpec, labelInfo),
                allowSwitchToBranch,
                allowToChangeBaseBranch: false,
                proposedBranchName: null);
        }

        internal static async Task<BranchCreationData> CreateTopLevelBranchAsync(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            BranchInfo baseBranch,
            Window window,
            bool allowSwitchToBranch)
        {
            string changesetStr = PlasticLocalization.GetString(
                PlasticLocalization.Name.ChangesetBranchExplanation);

            // A newly constructed BranchInfo with default values is passed as the base and used
            // for the explanation; the given branch contributes only its changeset number.
            BranchInfo fakeBranchInfo = new BranchInfo();

            return await CreateBranchAsync(
                globalConfig,
                repSpec,
                fakeBranchInfo,
                null,
                null,
                baseBranch.Changeset,
                window,
                BranchCreationUserInfo.GetFromObjectString(repSpec, fakeBranchInfo, changesetStr),
                allowSwitchToBranch,
                allowToChangeBaseBranch: false,
                proposedBranchName: null);
        }

        /// <summary>
        /// Common path for every entry point; the changeset id is -1 in the main/current and
        /// last-parent paths.
        /// </summary>
        internal static async Task<BranchCreationData> CreateBranchAsync(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            BranchInfo baseBranch,
            BranchInfo mainBranch,
            BranchInfo currentBranch,
            long changesetId,
            Window window,
            string explanation,
            bool allowSwitchToBranch,
            bool allowToChangeBaseBranch,
            string proposedBranchName)
        {
            try
            {
                using (CreateBranchDialog dialog = new CreateBranchDialog(
                           repSpec,
                           baseBranch,
                           mainBranch,
                           currentBranch,
                           changesetId,
                           explanation,
                           allowSwitchToBranch,
                           allowToChangeBaseBranch,
                           proposedBranchName))
                {
                    // Must run before ShowDialog so the issue tracker lookup has started and any
                    // task tab is added by its completion callback.
                    dialog.LoadBranchMode(globalConfig);

                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // Data is gathered even when the dialog was cancelled, so callers must check
                    // Result. It reflects the tab and radio choice in effect when the dialog
                    // closed.
                    BranchCreationData result = dialog.GetBranchCreationData();
                    result.Result = dialogResult == DialogResult.Accepted;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any failure while building, loading or showing is reported through
                // ExceptionsHandler, and the method then returns default(BranchCreationData)
                // instead of throwing.
                ExceptionsHandler.HandleException(ex);
                return default(BranchCreationData);
            }
        }

        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mCreateButton, CreateButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mBranchModeTabControl, BranchModeTabControl_SelectionChanged);

            // The radio buttons exist only when BuildBranchSelectionPanel ran, which is only when
            // the base branch could be changed.
            if (mMainBranchRadioButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mMainBranchRadioButton, MainBranchRadioButton_Click);

            if (mCurrentBranchRadioButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mCurrentBranchRadioButton, CurrentBranchRadioButton_Click);

            if (mCreateBranchManualModePanel != null)
                mCreateBranchManualModePanel.Dispose();

            // The task panel exists only after LoadBranchMode found an issue tracker extension.
            if (mCreateBranchTaskModePanel != null)
                mCreateBranchTaskModePanel.Dispose();
        }

        /// <summary>
        /// Called back by the task-mode panel. It validates the same data as the Create button, so
        /// both paths go through BranchCreationValidation.
        /// </summary>
        void CreateBranchTaskModePanel.ICreateBranchDialog.CreateBranch()
        {
            BranchCreationValidation.AsyncValidation(GetBranchCreationData(), this, mProgressControls);
        }

        CreateBranchDialog(
            RepositorySpec repSpec,
            BranchInfo branchBase,
            BranchInfo mainBranch,
            BranchInfo currentBranch,
            long changesetId,
            string explanation,
            bool allowSwitchToBranch,
            bool allowToChangeBaseBranch,
            string proposedBranchName)
        {
            // Checks the main and current branch arguments against allowToChangeBaseBranch before
            // any of them is used.
            CreateBranchDialogAssertions.AssertValidBaseBranchChangeArguments(
                mainBranch, 
                currentBranch,
                allowToChangeBaseBranch);

            // If the current branch is itself the main branch, the choice is turned off, so
            // BuildTopPanel shows the explanation text instead of radio buttons.
            if (allowToChangeBaseBranch && currentBranch.IsMainBranch())
                allowToChangeBaseBranch = false;

            mRepSpec = repSpec;
            // Initial base; the radio click handlers may later replace it with mMainBranch or
            // mCurrentBranch.
            mSelectedBranchBase = branchBase;

            mMainBranch = mainBranch;
            mCurrentBranch = currentBranch;
            mChangesetId = changesetId;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.CreateBranchTitle);
            Width = DIALOG_WIDTH;

            BuildComponents(
                branchBase,
                mainBranch,
                currentBranch,
                explanation,
                allowSwitchToBranch,
                allowToChangeBaseBranch,
                proposedBranchName);
        }

        BranchCreationData GetBranchCreationData()
        {
            // Reads name, comments and task data from whichever tab is selected, so switching tabs
            // switches the source. The content must implement ICreateBranchView.
            ICreateBranchView selectedView = (ICreateBranchView)((TabItem)mBranchModeTabControl.SelectedItem).Content;

            return new BranchCreationData(
                mRepSpec,
                mSelectedBranchBase,
                mChangesetId,
                selectedView.GetBranchName(),
                selectedView.GetComments(),
                selectedView.GetTaskToMarkAsOpenData(),
                mStbCheckBox.IsChecked.Value);
        }

        void LoadBranchMode(IGlobalConfig globalConfig)
        {
            // Progress is shown in the validation area while the issue tracker lookup runs.
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingBranchModeCreationController));

            IIssueTrackerExtension issueTrackerExtension = null;
            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            // The first delegate performs the lookup. The second runs after it and checks
            // waiter.Exception, because failures are captured there rather than thrown.
            waiter.Execute(
                () =>
                {
                    issueTrackerExtension = PlasticGui.Plastic.API.GetIssueTracker(globalConfig, mRepSpec);
                },
                () =>
                {
                    mProgressControls.HideProgress();

                    // On failure the error is shown and only the manual tab remains.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // No extension is configured, so the single manual tab stays and its first
                    // entry gets focus.
                    if (issueTrackerExtension.Extension == null)
                    {
                        mCreateBranchManualModePanel.FocusFirstEntry();
                        return;
                    }

                    // Receives the Create button and the validation area so it can drive them, and
                    // this dialog as ICreateBranchDialog for CreateBranch callbacks.
                    mCreateBranchTaskModePanel = new CreateBranchTaskModePanel(
                        issueTrackerExtension,
                        mCreateButton, this, mValidationArea);

                    TabItem newBranchModeTabItem = ControlBuilder.TabView.CreateTabItem(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreateBranch_TaskTabMode));
                    newBranchModeTabItem.Content = mCreateBranchTaskModePanel;

                    AppUiFramework.ControlBuilder.TabView.AddTabItems(mBranchModeTabControl, new TabItem[] { newBranchModeTabItem });
                    // Selects the appended tab. With the manual tab already present, ItemCount is
                    // 2, so the index is 1. The selection change then reevaluates the Create
                    // button from the task view's branch name.
                    mBranchModeTabControl.SelectedIndex = mBranchModeTabControl.ItemCount - 1;
                    mCreateBranchTaskModePanel.FocusFirstEntry();
                });
        }

        void CreateButton_Click(object sender, EventArgs e)
        {
            BranchCreationValidation.AsyncValidation(GetBranchCreationData(), this, mProgressControls);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            // CreateBranchAsync still gathers data after this; Result is false because the dialog
            // result is Cancelled.
            Close(DialogResult.Cancelled);
        }

        void BranchModeTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection can be empty while tabs are being changed.
            if (mBranchModeTabControl.SelectedItem == null)
                return;

            ICreateBranchView selectedModeView = ((TabItem)mBranchModeTabControl.SelectedItem).Content as ICreateBranchView;

            if (selectedModeView == null)
                return;

            // Create is enabled only if the newly selected view already has a non-empty name. For
            // example, an empty name leaves it disabled until the panel that received the button
            // enables it.
            mCreateButton.IsEnabled = !string.IsNullOrEmpty(selectedModeView.GetBranchName());
        }

        void CurrentBranchRadioButton_Click(object sender, RoutedEventArgs e)
        {
            mSelectedBranchBase = mCurrentBranch;
        }

        void MainBranchRadioButton_Click(object sender, RoutedEventArgs e)
        {
            mSelectedBranchBase = mMainBranch;
        }

        void BuildComponents(
            BranchInfo baseBranch,
            BranchInfo mainBranch,
            BranchInfo currentBranch,
            string explanation,
            bool allowSwitchToBranch,
            bool allowToChangeBaseBranch,
            string proposedBranchName)
        {
            string titleText = allowToChangeBaseBranch ?
                PlasticLocalization.GetString(PlasticLocalization.Name.ChooseBaseBranchToCreateNewBranch) :
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateBranchTitle);

            // BuildTopPanel calls SetTitle again with the radio panel when the base can be
            // changed, replacing this text.
            SetTitle(titleText);

            BuildTopPanel(
                baseBranch,
                mainBranch,
                currentBranch,
                explanation,
                allowToChangeBaseBranch);

            mStbCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.SwitchToBranchChk));
            // Switch-to-branch starts checked and editable only when allowed. Otherwise it is
            // unchecked and locked, so the gathered data reports false.
            mStbCheckBox.IsChecked = allowSwitchToBranch;
            mStbCheckBox.IsEnabled = allowSwitchToBranch;

            mCreateButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateButton));
            mCreateButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mCreateButton, CreateButton_Click);
            // Starts disabled. The manual panel receives this button, and the tab selection
            // handler also re-enables it once a branch name exists.
            mCreateButton.IsEnabled = false;

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            // The mode tabs and the switch check box form the body; the validation area goes on
            // the left of the button row.
            AddComponents(
                CreateBranchModeTabPanel(mCreateButton, proposedBranchName),
                mStbCheckBox);

            mValidationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(mValidationArea);

            AddButtons(mCreateButton, mCancelButton);

            // Created last because it wraps the validation area's progress bar and label.
            // LoadBranchMode, called after construction, depends on it.
            mProgressControls = new ProgressControlsForDialogs(
                mValidationArea.Progress,
                mValidationArea.Label);
        }

        void BuildTopPanel(
            BranchInfo baseBranch,
            BranchInfo mainBranch,
            BranchInfo currentBranch,
            string explanation,
            bool allowToChangeBaseBranch)
        {
            HeaderPanel.Margin = HeaderPanel.Margin.WithBottom(0);

            // With a choice allowed, the radio panel takes the title area and no explanation is
            // set.
            if (allowToChangeBaseBranch)
            {
                SetTitle(BuildBranchSelectionPanel(baseBranch, mainBranch, currentBranch));
                return;
            }

            // For a changeset-based branch this reads as the localized "will be created from" text
            // followed by, for example, "cs:42".
            SetExplanation(string.Format("{0} {1}",
                PlasticLocalization.GetString(PlasticLocalization.Name.WillBeCreatedFromLabel),
                explanation));
        }

        Panel BuildBranchSelectionPanel(
            BranchInfo baseBranch,
            BranchInfo mainBranch,
            BranchInfo currentBranch)
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Vertical;

            mMainBranchRadioButton = ControlBuilder.Buttons.CreateRadioButton(
                GetBranchName.FromFullBranchName(mainBranch.Name));
            mMainBranchRadioButton.FontWeight = FontWeight.SemiBold;
            mMainBranchRadioButton.MinHeight = 0;
            // The checked state comes from equality with the initial base, so the main/current
            // entry point starts with main checked.
            mMainBranchRadioButton.IsChecked = baseBranch.Equals(mainBranch);
            mEventExceptionsCatcher.SetClickEvent(mMainBranchRadioButton, MainBranchRadioButton_Click);

            TextBlock mainBranchLbl = ControlBuilder.TextBlocks.CreateMultilineTextDescriptorBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.MainBranchDescriptionInfo));
            ControlBuilder.TextBlocks.AddDescriptionClass(mainBranchLbl);
            // Each description line is indented 25 units below its radio button.
            mainBranchLbl.Margin = new Thickness(25, 0, 0, 0);

            stackPanel.Children.Add(mMainBranchRadioButton);
            stackPanel.Children.Add(mainBranchLbl);

            mCurrentBranchRadioButton = ControlBuilder.Buttons.CreateRadioButton(
                GetBranchName.FromFullBranchName(currentBranch.BranchName));
            // At most one of the two buttons starts checked, and only if the base equals that
            // branch.
            mCurrentBranchRadioButton.IsChecked = baseBranch.Equals(currentBranch);
            mCurrentBranchRadioButton.Margin = ControlBuilder.Margin.DefaultTop;
            mCurrentBranchRadioButton.FontWeight = FontWeight.SemiBold;
            mCurrentBranchRadioButton.MinHeight = 0;
            mEventExceptionsCatcher.SetClickEvent(mCurrentBranchRadioButton, CurrentBranchRadioButton_Click);

            TextBlock currentBranchLbl = ControlBuilder.TextBlocks.CreateMultilineTextDescriptorBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CurrentBranchDescriptionInfo));
            ControlBuilder.TextBlocks.AddDescriptionClass(currentBranchLbl);
            currentBranchLbl.Margin = new Thickness(25, 0, 0, 0);

            stackPanel.Children.Add(mCurrentBranchRadioButton);
            stackPanel.Children.Add(currentBranchLbl);

            return stackPanel;
        }

        Panel CreateBranchModeTabPanel(Control controlToEnableSelectionDidChange, string proposedBranchName)
        {
            // The Create button is handed to the manual panel as the control it enables, and the
            // proposed name pre-fills it.
            mCreateBranchManualModePanel = new CreateBranchManualModePanel(controlToEnableSelectionDidChange, proposedBranchName);

            TabItem manualBranchModeTabItem = ControlBuilder.TabView.CreateTabItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateBranch_ManualTabMode));
            manualBranchModeTabItem.Content = mCreateBranchManualModePanel;

            // The tab control starts with only the manual tab; LoadBranchMode may append the task
            // tab.
            mBranchModeTabControl = ControlBuilder.TabView.CreateTabControl(manualBranchModeTabItem);
            mBranchModeTabControl.Padding = new Avalonia.Thickness(0, ThemePaddings.GetPadding(ThemePaddings.Name.NarrowDuo).Top, 0, 0);
            mEventExceptionsCatcher.SetSelectionChangedEvent(mBranchModeTabControl, BranchModeTabControl_SelectionChanged);

            return EntriesPacker.CreateVPanel(mBranchModeTabControl);
        }

        /// <summary>
        /// Attaches handlers through a wrapper; Dispose detaches each one with the same method it
        /// was attached with.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int DIALOG_WIDTH = 680;
        const string LABEL_CS_PREFIX = "cs:";

        /// <summary>
        /// Mutable base branch: set from the constructor argument, then changed by radio clicks.
        /// </summary>
        BranchInfo mSelectedBranchBase;

        ValidationArea mValidationArea;
        IProgressControls mProgressControls;

        TabControl mBranchModeTabControl;
        CreateBranchManualModePanel mCreateBranchManualModePanel;
        CreateBranchTaskModePanel mCreateBranchTaskModePanel;

        CheckBox mStbCheckBox;
        Button mCreateButton;
        Button mCancelButton;
        RadioButton mMainBranchRadioButton;
        RadioButton mCurrentBranchRadioButton;

        readonly BranchInfo mMainBranch;
        readonly RepositorySpec mRepSpec;
        readonly BranchInfo mCurrentBranch;
        /// <summary>
        /// -1 for the main/current and last-parent paths; otherwise the changeset or label
        /// changeset number.
        /// </summary>
        readonly long mChangesetId;
    }
}
