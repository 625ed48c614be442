/*
 * Runs a modal dialog that collects the target of an xlink (server, repository, changeset, name,
 * options and branch expansion rules) and turns the choices into an XlinkParams for the caller.
 * The static CreateXlinkAsync and EditXlinkAsync build the dialog, switch it into creation or edit
 * mode, show it and, on OK, read the controls through GetXlinkParams before the using block
 * disposes it. Each target field depends on the one before it: picking a new server clears the
 * repository, changeset and rules, and picking a new repository clears the changeset and rebuilds
 * the rules table for that repository. Picking a changeset computes a default rule on a modal
 * waiter. Rules live in mExpansionRulesDataConfigurator, and the table is refilled from it through
 * UpdateRulesData after each change.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Items;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.BaseCommands.XLinkCmdImpl;
using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.WebApi;

using Codice.Client.Common.Threading;
using PlasticAvalonia.Ui;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs
{
    /// <summary>
    /// Serves both creating and editing an xlink; edit mode fills and locks the identity fields but
    /// leaves the changeset and rules editable.
    /// </summary>
    internal class CreateXlinkDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// Wires every button and check box click, so Dispose must unset through this same catcher
        /// each handler that BuildComponents and the area builders set.
        /// </summary>
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// These accessors expose the built controls to other code in the assembly; they are only
        /// valid after the constructor has run BuildComponents.
        /// </summary>
        internal TextBox ServerTextField { get { return mTargetServer; } }
        internal TextBox RepositoryTextField { get { return mTargetRepository; } }
        internal TextBox XLinkNameTextField { get { return mXlinkName; } }
        internal TextBlock NotificationLabel { get { return mNotificationLabel; } }
        internal TextBox ChangesetTextField { get { return mTargetChangeset; } }
        internal TreeDataGrid RulesTable { get { return mRulesTable.Table; } }
        internal CheckBox WritableCheckButton { get { return mWritableXlinkCheckButton; } }
        internal CheckBox RelativeCheckButton { get { return mRelativeServerCheckButton; } }
        internal Button ChooseServerButton { get { return mChooseTargetServer; } }
        internal Button ChooseRepositoryButton { get { return mChooseTargetRepository; } }
        internal Button ChooseChangesetButton { get { return mChooseTargetChangeset; } }
        internal Button AddRuleButton { get { return mAddRuleButton; } }
        internal Button RemoveRuleButton { get { return mRemoveRuleButton; } }
        internal Button OkButton { get { return mCreateButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        /// <summary>
        /// Returns null both when the user cancels and when anything throws, because the exception
        /// is handed to ExceptionsHandler instead of rethrown.
        /// </summary>
        internal static async System.Threading.Tasks.Task<XlinkParams> CreateXlinkAsync(
            IPlasticWebRestApi restApi,
            WorkspaceInfo wkInfo,
            RepositorySpec sourceRepSpec,
            string xlinkParentPath,
            Window window,
            GuiHelpEvents guiHelpEvents)
        {
            try
            {
                using (CreateXlinkDialog dialog = new CreateXlinkDialog(
                    restApi, wkInfo, sourceRepSpec, xlinkParentPath, guiHelpEvents))
                {
                    // Sets the root path to "/" and creates the name assistant, which only this
                    // mode has.
                    dialog.SetCreationMode(xlinkParentPath);

                    DialogResult dlgResult = await dialog.ShowDialog<DialogResult>(window);

                    if (dlgResult != DialogResult.OK)
                        return null;

                    // The fields are read inside the using block, before Dispose unhooks the
                    // handlers and disposes the rules table.
                    return GetXlinkParams(dialog);
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Same flow as CreateXlinkAsync, but the dialog is filled from the existing xlink and its
        /// server, repository, name and option controls are locked.
        /// </summary>
        internal static async System.Threading.Tasks.Task<XlinkParams> EditXlinkAsync(
            IPlasticWebRestApi restApi,
            WorkspaceInfo wkInfo,
            RepositorySpec sourceRepSpec,
            string xlinkParentPath,
            Xlink xlink,
            Window window,
            GuiHelpEvents guiHelpEvents)
        {
            try
            {
                using (CreateXlinkDialog dialog = new CreateXlinkDialog(
                    restApi, wkInfo, sourceRepSpec, xlinkParentPath, guiHelpEvents))
                {
                    dialog.SetEditionMode(xlink);

                    DialogResult dlgResult = await dialog.ShowDialog<DialogResult>(window);

                    if (dlgResult != DialogResult.OK)
                        return null;

                    return GetXlinkParams(dialog);
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the result from the dialog's controls and fields after OK. The changeset text is
        /// the numeric id written by SetChangeset; for example "42" is combined with mTargetRepInfo
        /// to produce the changeset spec.
        /// </summary>
        static XlinkParams GetXlinkParams(CreateXlinkDialog dialog)
        {
            XlinkParams xlinkParams = new XlinkParams();

            ChangesetSpec csSpec = new SpecGenerator(dialog.mTargetRepInfo).
                GenChangesetSpec(false,
                dialog.mTargetChangeset.Text,
                CmConnection.Get().UnityOrgResolver);

            xlinkParams.wkInfo = dialog.mWkInfo;
            // Path.Combine joins parent and name with the platform separator; if the typed name is
            // rooted, Path.Combine returns the name alone.
            xlinkParams.path = Path.Combine(dialog.mXlinkParentPath, dialog.mXlinkName.Text);
            // "/" in creation mode and the existing xlink's root in edit mode.
            xlinkParams.rootPath = dialog.mXlinkRoot;
            xlinkParams.parentRepInfo = dialog.mTargetRepInfo;
            xlinkParams.csetSpec = csSpec;
            xlinkParams.bWritable = dialog.mWritableXlinkCheckButton.IsChecked.Value;
            xlinkParams.bRelativeServer = dialog.mRelativeServerCheckButton.IsChecked.Value;
            // The dialog has no control for a relative repository, so this flag is not taken from
            // user input.
            xlinkParams.bRelativeRepository = false;
            xlinkParams.expansionRules = dialog.mExpansionRulesDataConfigurator.GetExpansionRules();

            return xlinkParams;
        }

        /// <summary>
        /// Only the static entry points create the dialog; one of the two mode setters must be
        /// called before it is shown.
        /// </summary>
        CreateXlinkDialog(
            IPlasticWebRestApi restApi,
            WorkspaceInfo wkInfo,
            RepositorySpec sourceRepSpec,
            string xlinkParentPath,
            GuiHelpEvents guiHelpEvents)
        {
            mRestApi = restApi;
            mWkInfo = wkInfo;
            mSourceRepSpec = sourceRepSpec;
            mXlinkParentPath = xlinkParentPath;
            mGuiHelpEvents = guiHelpEvents;

            Width = DIALOG_WIDTH;
            // Must be created before BuildComponents, because building the table area calls
            // UpdateRulesData, which reads this configurator's rules.
            mExpansionRulesDataConfigurator = new ExpansionRulesDataConfigurator();

            BuildComponents();

            mTargetServer.FocusAsync();
            // The writable box starts unchecked, so the rules table and the Add and Remove buttons
            // start disabled.
            SetExpansionRuleViewsEnablement(mWritableXlinkCheckButton.IsChecked.Value);
        }

        /// <summary>
        /// Sets mXlinkRoot to "/" and creates the assistant; because the assistant exists only
        /// here, SetProposedXlinkName does nothing in edit mode.
        /// </summary>
        void SetCreationMode(string xlinkParentPath)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.CreateXlinkDialogTitle);
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.CreateXlinkDialogTitle));
            SetExplanation(PlasticLocalization.GetString(PlasticLocalization.Name.SetXlinkTargetExplanation));

            mXlinkRoot = "/";

            mCreateXlinkDialogUserAssistant =
                new CreateXlinkDialogUserAssistant(xlinkParentPath);
        }

        void SetEditionMode(Xlink xlink)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.EditXlinkDialogTitle);
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.EditXlinkDialogTitle));
            SetExplanation(
                PlasticLocalization.GetString(PlasticLocalization.Name.SetXlinkTargetExplanation));

            // The server is shown in display form and cannot be changed, because changing it would
            // clear the loaded repository, changeset and rules.
            mTargetServer.Text = ResolveServer.ToDisplayString(xlink.RepSpec.Server);
            mTargetServer.IsEnabled = false;
            mChooseTargetServer.IsEnabled = false;

            mXlinkRoot = xlink.Root;
            // Fills repository, changeset and rules from the server; mProgressControls already
            // exists because the constructor ran BuildComponents.
            LoadXlinkData(xlink);

            mTargetRepository.IsEnabled = false;
            mChooseTargetRepository.IsEnabled = false;

            mXlinkName.Text = xlink.Name;
            mXlinkName.IsEnabled = false;

            // The writable box is locked, so its click handler cannot run; the rule views are set
            // here from the stored value instead.
            mWritableXlinkCheckButton.IsChecked = xlink.Writable;
            mWritableXlinkCheckButton.IsEnabled = false;
            SetExpansionRuleViewsEnablement(xlink.Writable);

            mRelativeServerCheckButton.IsChecked = xlink.RelativeServer;
            mRelativeServerCheckButton.IsEnabled = false;

            mCreateButton.Content = PlasticLocalization.GetString(
                PlasticLocalization.Name.UpdateXlink);
        }

        /// <summary>
        /// Unhooks each click handler registered while building; the relative server box never got
        /// one. Only the table held in mRulesTable at this point is disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mChooseTargetServer, ChooseTargetServer_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mChooseTargetRepository, ChooseTargetRepository_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mChooseTargetChangeset, ChooseTargetChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mAddRuleButton, AddButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRemoveRuleButton, RemoveButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateButton, CreateButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mWritableXlinkCheckButton, WritableXlinkCheckButton_Click);
            mRulesTable.Dispose();
        }

        /// <summary>
        /// An async void handler, so exceptions are caught here; otherwise they would escape the
        /// awaiting method with no caller to receive them.
        /// </summary>
        async void ChooseTargetServer_Click(object sender, EventArgs args)
        {
            try
            {
                List<string> suggestedServers =
                    CmConnection.Get().GetProfileManager().GetProfileServers();

                string chosenServer = await ServerExplorerDialog.AskForServer(
                    new List<string>(suggestedServers), this);

                chosenServer = ResolveServer.ToDisplayString(chosenServer);
                if (chosenServer == null)
                    return;

                // Choosing the server already shown keeps the current repository, changeset and
                // rules.
                if (mTargetServer.Text.Equals(chosenServer))
                    return;

                // A different server invalidates everything chosen for the old one.
                // SetRepository(null) also clears mTargetRepInfo, so Add Rule then reports an
                // invalid target until a repository is chosen.
                mTargetServer.Text = chosenServer;
                SetRepository(null);
                SetChangeset(null);
                CleanRules();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Needs a server first; an empty server box shows the validation message and moves focus
        /// there.
        /// </summary>
        async void ChooseTargetRepository_Click(object sender, EventArgs args)
        {
            try
            {
                if (!ValidateEmptyField(mTargetServer.Text,
                        PlasticLocalization.Name.CreateXlinkValidationEmptyTargetServer))
                {
                    mTargetServer.Focus();
                    return;
                }

                // The server box text goes through ResolveServerFromUserInput before the
                // repository explorer is opened.
                var chosenRepo = await RepositoryExplorerDialog.AskForRepositoryAsync(
                    mRestApi,
                    this,
                    new PlasticAvalonia.Ui.PlasticGuiMessage(this),
                    PlasticGui.Plastic.API.ResolveServerFromUserInput(mTargetServer.Text));

                if (chosenRepo == null)
                    return;

                // Reselecting the current repository keeps its changeset and rules.
                if (IsSameRepository(chosenRepo))
                    return;

                // A new repository clears the changeset and may replace the xlink name through the
                // assistant.
                SetRepository(chosenRepo);
                SetChangeset(null);
                SetProposedXlinkName(chosenRepo.Name);

                // Rules are cleared before the table is rebuilt, so the new table, whose render,
                // search and filter functions are bound to the new repository spec, starts empty.
                CleanRules();
                CreateBranchExpansionRulesTable(
                    mTargetRepInfo.GetRepSpec());
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Needs a repository; unlike the repository handler, it only shows the message and does
        /// not move focus.
        /// </summary>
        async void ChooseTargetChangeset_Click(object sender, EventArgs args)
        {
            try
            {
                if (!ValidateEmptyField(mTargetRepository.Text,
                        PlasticLocalization.Name.CreateXlinkValidationEmptyTargetRepository))
                    return;

                ChangesetInfo chosenChangeset = await ChangesetExplorerDialog.AskForChangesetAsync(
                    this,
                    mWkInfo,
                    mTargetRepInfo.GetRepSpec(),
                    mGuiHelpEvents);

                if (chosenChangeset == null)
                    return;

                // Picking a changeset keeps the rules already present; AddDefaultRule then adds
                // one more or replaces the rule for the same source branch.
                SetChangeset(chosenChangeset);
                AddDefaultRule(chosenChangeset);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void WritableXlinkCheckButton_Click(object sender, EventArgs args)
        {
            SetExpansionRuleViewsEnablement(mWritableXlinkCheckButton.IsChecked.Value);
        }

        /// <summary>
        /// Rules need a target repository, because the rule dialog is opened with the target
        /// repository spec.
        /// </summary>
        async void AddButton_Click(object sender, EventArgs args)
        {
            try
            {
                if (mTargetRepInfo == null)
                {
                    mNotificationLabel.Text = PlasticLocalization.GetString(
                        PlasticLocalization.Name.CreateXlinkRuleTargetNotValid);
                    return;
                }

                ExpansionRuleData rule = await AddRuleDialog.CreateRuleAsync(
                    mSourceRepSpec,
                    mTargetRepInfo.GetRepSpec(),
                    this,
                    mGuiHelpEvents);

                if (rule == null)
                    return;

                // Rules are looked up by source branch GUID, so this path never adds a second rule
                // for a source branch that already has one.
                ExpansionRuleData existingRule =
                    mExpansionRulesDataConfigurator.GetSourceBranchRule(rule.SourceBranch.GUID);

                if (existingRule == null)
                {
                    AddRule(rule);
                    return;
                }

                // An identical source and destination pair is ignored silently.
                if (existingRule.DestinationBranch.GUID == rule.DestinationBranch.GUID)
                    return;

                // Same source branch but a different destination: the new rule is not added, and
                // only a message is shown. AddDefaultRule instead replaces the old rule.
                mNotificationLabel.Text = PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkExistingRule);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void RemoveButton_Click(object sender, EventArgs args)
        {
            // Without a selection model there is nothing to delete.
            if (mRulesTable.Table.RowSelection == null)
                return;

            // The selected row's own rule is deleted, so the order the table shows, which can be
            // sorted, does not matter; with no row selected nothing is deleted.
            mExpansionRulesDataConfigurator.DeleteRule(
                (ExpansionRuleData)mRulesTable.Table.RowSelection.SelectedItem);

            // After a removal the first remaining row is selected, if any.
            UpdateRulesData(-1);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, whose message stays in the
        /// notification label.
        /// </summary>
        void CreateButton_Click(object sender, EventArgs e)
        {
            // In the shown paths, the changeset text is set only once a repository exists, and
            // every repository change clears it, so a filled changeset also implies a chosen
            // repository.
            if (!ValidateEmptyField(mTargetChangeset.Text,
                    PlasticLocalization.Name.CreateXlinkValidationEmptyTargetChangeset))
                return;

            if (!ValidateEmptyField(mXlinkName.Text,
                    PlasticLocalization.Name.CreateXlinkValidationEmptyXlinkName))
                return;

            // An empty rules table is allowed, but only after the user confirms the question.
            if (mRulesTable.Table.Rows.Count == 0)
            {
                if (!GuiMessage.ShowQuestion(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreateXlink),
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CreateXlinkValidationEmptyRules),
                        PlasticLocalization.GetString(PlasticLocalization.Name.ButtonContinue)))
                {
                    return;
                }
            }

            // OK is the result that makes the static entry points read the fields through
            // GetXlinkParams.
            Close(DialogResult.OK);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// The first delegate does the server lookups and stores the results in captured locals;
        /// the second checks waiter.Exception and applies those locals to the controls. Each
        /// missing piece stops the chain: with no repository nothing is shown; with a repository
        /// but no changeset, only the repository is filled and the table is not rebuilt; with no
        /// stored rules, the table is rebuilt empty.
        /// </summary>
        void LoadXlinkData(Xlink xlink)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.RetrievingXLinkDataProgress));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            RepositoryInfo repInfo = null;
            ChangesetInfo csInfo = null;
            List<ExpansionRuleData> expansionRules = null;

            waiter.Execute(
                delegate
                {
                    repInfo = Plastic.API.GetRepositoryInfo(xlink.RepSpec);

                    if (repInfo == null)
                        return;

                    // The changeset is looked up by the xlink's changeset GUID, using the item
                    // handler for the repository's server.
                    csInfo = CmConnection.Get().GetItemHandler(
                        repInfo.Server).GetChangesetInfo(repInfo.Id, xlink.ChangesetGuid);

                    if (xlink.ExpansionRules == null)
                        return;

                    expansionRules = ExpansionRulesDataLoader.GetExpansionRules(
                        mSourceRepSpec, repInfo, xlink.ExpansionRules);
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (repInfo == null)
                        return;

                    // Sets mTargetRepInfo as well, which SetChangeset does not need but
                    // GetXlinkParams and the rule dialog use later.
                    SetRepository(repInfo);

                    if (csInfo == null)
                        return;

                    SetChangeset(csInfo);

                    // The table is rebuilt for the loaded repository before rules are set, so the
                    // rules render against the right target.
                    CreateBranchExpansionRulesTable(repInfo.GetRepSpec());

                    if (expansionRules == null)
                        return;

                    mExpansionRulesDataConfigurator.SetRules(expansionRules);
                    UpdateRulesData(-1);
                });
        }

        /// <summary>
        /// Keeps the text box and mTargetRepInfo in step; null clears both.
        /// </summary>
        void SetRepository(RepositoryInfo repInfo)
        {
            mTargetRepository.Text = repInfo == null ? string.Empty : repInfo.Name;
            mTargetRepInfo = repInfo;
        }

        /// <summary>
        /// Shows only the numeric changeset id, for example 42 as "42", which GetXlinkParams later
        /// turns back into a spec.
        /// </summary>
        void SetChangeset(ChangesetInfo csInfo)
        {
            mTargetChangeset.Text = csInfo == null ? string.Empty : csInfo.ChangesetId.ToString();
        }

        /// <summary>
        /// The assistant gets both the new repository name and the name currently typed, and the
        /// box is then overwritten with its proposal.
        /// </summary>
        void SetProposedXlinkName(string repName)
        {
            if (mCreateXlinkDialogUserAssistant == null)
                return;

            mCreateXlinkDialogUserAssistant.RepositoryChanged(repName, mXlinkName.Text);

            mXlinkName.Text = mCreateXlinkDialogUserAssistant.GetProposedXlinkName();
        }

        /// <summary>
        /// Computes the default rule for the chosen changeset on a modal waiter, then merges it
        /// into the rules on completion.
        /// </summary>
        void AddDefaultRule(ChangesetInfo changeset)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.SettingXlinkBranchExpansionRule));

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            ExpansionRuleData defaultRule = null;

            waiter.Execute(
                delegate
                {
                    defaultRule = ExpansionRuleCreator.CreateDefaultRule(
                    mWkInfo, mTargetRepInfo, changeset, mXlinkParentPath);
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (defaultRule == null)
                        return;

                    // When the created rule reports IsMainMainRuleCreated, the user is informed
                    // before the rule is added.
                    if (defaultRule.IsMainMainRuleCreated)
                    {
                        GuiMessage.ShowInformation(
                            PlasticLocalization.GetString(
                                PlasticLocalization.Name.CreateXlinkMainMainBranchExpansionRule));
                    }

                    ExpansionRuleData existingRule =
                        mExpansionRulesDataConfigurator.
                          GetSourceBranchRule(defaultRule.SourceBranch.GUID);

                    // Unlike AddButton_Click, a conflicting rule is replaced. For example, an
                    // existing rule S→D1 and a default rule S→D2 leave only S→D2; an existing S→D2
                    // leaves the rules unchanged.
                    if (existingRule != null)
                    {
                        if (existingRule.DestinationBranch.GUID ==
                            defaultRule.DestinationBranch.GUID)
                            return;

                        DeleteRule(existingRule);
                    }

                    AddRule(defaultRule);
                });
        }

        /// <summary>
        /// The row count is read before the refill. With 2 rows, index 2 is requested, and after
        /// the refill to 3 rows, row 2 is selected.
        /// </summary>
        void AddRule(ExpansionRuleData rule)
        {
            mExpansionRulesDataConfigurator.AddRule(rule);
            UpdateRulesData(mRulesTable.Table.Rows.Count);
        }

        void DeleteRule(ExpansionRuleData rule)
        {
            mExpansionRulesDataConfigurator.DeleteRule(rule);

            UpdateRulesData(-1);
        }

        /// <summary>
        /// Refills the table from a copy of the configurator's list, then selects a row. A valid
        /// index is kept; -1 or an index out of range falls back to row 0. For example, with 3
        /// rows, 5 selects row 0. An empty table gets no selection.
        /// </summary>
        void UpdateRulesData(int rowToSelect)
        {
            ((IPlasticTable<ExpansionRuleData>)mRulesTable).FillEntriesAndSelectRows(
                new List<ExpansionRuleData>(mExpansionRulesDataConfigurator.ExpansionRules), null, null);

            if (mRulesTable.Table.Rows.Count == 0)
                return;

            if (rowToSelect >= 0 && rowToSelect < mRulesTable.Table.Rows.Count)
            {
                mRulesTable.Table.RowSelection.SelectedIndex = rowToSelect;
                return;
            }

            mRulesTable.Table.RowSelection.SelectedIndex = 0;
        }

        /// <summary>
        /// Clears the rules and refreshes the table; the table is not rebuilt, so it keeps its
        /// current target repository spec.
        /// </summary>
        void CleanRules()
        {
            mExpansionRulesDataConfigurator.CleanRules();
            UpdateRulesData(-1);
        }

        /// <summary>
        /// Two nulls count as the same; otherwise equality is decided by RepositoryInfo.Equals.
        /// </summary>
        bool IsSameRepository(RepositoryInfo repInfo)
        {
            if (mTargetRepInfo == null)
                return repInfo == null;

            if (repInfo == null)
                return false;

            return mTargetRepInfo.Equals(repInfo);
        }

        /// <summary>
        /// A successful check also clears the label, so an older message disappears.
        /// Whitespace-only text counts as filled.
        /// </summary>
        bool ValidateEmptyField(string field, PlasticLocalization.Name error)
        {
            if (!string.IsNullOrEmpty(field))
            {
                mNotificationLabel.Text = string.Empty;
                return true;
            }

            mNotificationLabel.Text = PlasticLocalization.GetString(error);
            return false;
        }

        /// <summary>
        /// The rules table and both rule buttons are switched together; rules only apply when the
        /// xlink is writable.
        /// </summary>
        void SetExpansionRuleViewsEnablement(bool enabled)
        {
            mRulesTable.Table.IsEnabled = enabled;
            mAddRuleButton.IsEnabled = enabled;
            mRemoveRuleButton.IsEnabled = enabled;
        }

        /// <summary>
        /// The controls area must be built first, because the progress controls and mode setters
        /// rely on fields it creates.
        /// </summary>
        void BuildComponents()
        {
            AddComponents(CreateControlsArea());

            mCreateButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonCreate));
            // IsDefault lets Enter trigger Create; IsCancel lets Escape trigger Cancel.
            mCreateButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mCreateButton, CreateButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonCancel));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(
                mCreateButton,
                mCancelButton,
                null);

            ValidationArea notificationArea = new ValidationArea();

            AddLeftPanelInButtonsArea(notificationArea);

            // The progress controls reuse the validation area's progress and label, and are given
            // the Create and Cancel buttons.
            mProgressControls = new ProgressControlsForDialogs(
                notificationArea.Progress,
                notificationArea.Label,
                new Control[] { mCreateButton, mCancelButton });
        }

        Panel CreateControlsArea()
        {
            TextBlock labelMain = ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CreateXlinkMainDescription));
            labelMain.Padding = new Thickness(10);
            labelMain.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.InfoAreaBackground);

            mNotificationLabel = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            mNotificationLabel.Foreground = Brushes.Red;

            TextBlock labelProperties = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkBranchExpansionsRulesDescription));

            // Built before the table area, because creating the table calls
            // SetExpansionRuleViewsEnablement, which needs the Add and Remove buttons to exist.
            Panel bottomArea = CreateBottomArea();

            // Arguments are evaluated left to right, so the options area creates the writable box
            // before the table area reads its IsChecked value.
            return EntriesPacker.CreateVPanel(10,
                labelMain,
                CreateTargetArea(),
                mNotificationLabel,
                CreateXlinkOptionsArea(),
                labelProperties,
                CreateBranchExpansionsRulesTableArea(),
                bottomArea);
        }

        Panel CreateTargetArea()
        {
            return EntriesPacker.CreateHPanel(10,
                CreateTargetServerArea(),
                CreateTargetRepositoryArea(),
                CreateTargetChangesetArea(),
                CreateXlinkNameArea());
        }

        Panel CreateTargetServerArea()
        {
            DockPanel result = new DockPanel();
            result.Width = XLINK_NAME_WIDTH;

            TextBlock label = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkTargetServer));

            label.Margin = new Thickness(0, 5);

            // Starts with the default server from the client configuration, so Browse for
            // repository works without picking a server first.
            mTargetServer = ControlBuilder.TextBoxes.CreateTextBox(
                ClientConfig.Get().GetDefaultServer());

            mTargetServer.Margin = new Thickness(0, 0, 5, 5);

            mChooseTargetServer = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.BrowseButton));

            mEventExceptionsCatcher.SetClickEvent(mChooseTargetServer, ChooseTargetServer_Click);

            mChooseTargetServer.VerticalAlignment = VerticalAlignment.Top;

            TextBlock labelDescription = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkTargetServerDescription));

            result.AddChildren(
                label,
                null,
                EntriesPacker.CreateVPanel(
                    EntriesPacker.CreateEntryHPanel(
                        0,
                        mTargetServer,
                        mChooseTargetServer),
                    labelDescription)
                    );

            return result;
        }

        Panel CreateTargetRepositoryArea()
        {
            DockPanel result = new DockPanel();
            result.Width = XLINK_NAME_WIDTH;

            TextBlock label = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkTargetReposity));

            label.Margin = new Thickness(0, 5);

            // Read-only: the repository can only be set through Browse or by loading an existing
            // xlink, which keeps mTargetRepInfo consistent with the text.
            mTargetRepository = ControlBuilder.TextBoxes.CreateTextBox();
            mTargetRepository.IsReadOnly = true;

            mTargetRepository.Margin = new Thickness(0, 0, 5, 0);
            mTargetRepository.VerticalAlignment = VerticalAlignment.Top;

            mChooseTargetRepository = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.BrowseButton));

            mEventExceptionsCatcher.SetClickEvent(mChooseTargetRepository, ChooseTargetRepository_Click);

            mChooseTargetRepository.VerticalAlignment = VerticalAlignment.Top;

            result.AddChildren(
                label,
                null,
                mTargetRepository,
                mChooseTargetRepository
                );

            return result;
        }

        Panel CreateTargetChangesetArea()
        {
            DockPanel result = new DockPanel();
            result.Width = XLINK_NAME_WIDTH;

            TextBlock label = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkTargetChangeset));

            label.Margin = new Thickness(0, 5);

            mTargetChangeset = ControlBuilder.TextBoxes.CreateTextBox();
            // Read-only for the same reason: its text must be an id that SetChangeset wrote.
            mTargetChangeset.IsReadOnly = true;

            mTargetChangeset.Margin = new Thickness(0, 0, 5, 0);
            mTargetChangeset.VerticalAlignment = VerticalAlignment.Top;

            mChooseTargetChangeset = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.BrowseButton));

            mEventExceptionsCatcher.SetClickEvent(mChooseTargetChangeset, ChooseTargetChangeset_Click);

            mChooseTargetChangeset.VerticalAlignment = VerticalAlignment.Top;

            result.AddChildren(
                label,
                null,
                mTargetChangeset,
                mChooseTargetChangeset
                );

            return result;
        }

        Panel CreateXlinkNameArea()
        {
            DockPanel result = new DockPanel();

            TextBlock label = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkName));

            label.Margin = new Thickness(0, 5);

            // The only target field the user types directly; in creation mode the assistant may
            // overwrite it when the repository changes.
            mXlinkName = ControlBuilder.TextBoxes.CreateTextBox();
            mXlinkName.VerticalAlignment = VerticalAlignment.Top;

            result.AddChildren(
                label,
                null,
                mXlinkName
                );

            return result;
        }

        Panel CreateXlinkOptionsArea()
        {
            TextBlock labelMain = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkOptions));

            mWritableXlinkCheckButton = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkWritable));
            mEventExceptionsCatcher.SetClickEvent(mWritableXlinkCheckButton, WritableXlinkCheckButton_Click);

            // New xlinks default to read-only with a relative server.
            mWritableXlinkCheckButton.IsChecked = false;

            mRelativeServerCheckButton = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkRelativeServer));

            mRelativeServerCheckButton.IsChecked = true;

            return EntriesPacker.CreateVPanel(
                5,
                labelMain,
                mWritableXlinkCheckButton,
                mRelativeServerCheckButton);
        }

        Panel CreateBottomArea()
        {
            DockPanel result = new DockPanel();

            TextBlock descriptionLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkBranchExpansionsRulesParagraph));

            descriptionLabel.TextWrapping = TextWrapping.Wrap;

            mAddRuleButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkAddConfigurationRuleBtn));
            mEventExceptionsCatcher.SetClickEvent(mAddRuleButton, AddButton_Click);
            mAddRuleButton.Margin = new Thickness(5, 0, 0, 0);

            mRemoveRuleButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateXlinkRemoveConfigurationRuleBtn));
            mEventExceptionsCatcher.SetClickEvent(mRemoveRuleButton, RemoveButton_Click);
            mRemoveRuleButton.Margin = new Thickness(5, 0, 0, 0);

            // Both rule buttons get the same width.
            UniformControlWidth.MakeUniformWidths(
                mAddRuleButton,
                mRemoveRuleButton);

            result.AddChildren<Control>(
                null,
                null,
                descriptionLabel,
                new Control[] { mAddRuleButton, mRemoveRuleButton }
                );

            return result;
        }
        /// <summary>
        /// The panel is a stable container, so CreateBranchExpansionRulesTable can swap a new table
        /// in without rebuilding the layout.
        /// </summary>
        Panel CreateBranchExpansionsRulesTableArea()
        {
            mTableArea = new Panel();
            CreateBranchExpansionRulesTable(null);

            return mTableArea;
        }
        /// <summary>
        /// Creates a fresh table whose render, search and filter functions are bound to the source
        /// and target repository specs; the first call passes a null target. It then reapplies the
        /// writable enablement, fills rows from the configurator and replaces the panel's content.
        /// </summary>
        void CreateBranchExpansionRulesTable(RepositorySpec targetRepSpec)
        {
            mRulesTable = new PlasticTable<ExpansionRuleData>(
                BranchExpansionRulesTableDefinition.BuildColumns(),
                BranchExpansionRulesTableDefinition.BuildCellRenderFunction(mSourceRepSpec, targetRepSpec),
                BranchExpansionRulesTableDefinition.BuildSearchValueFunction(mSourceRepSpec, targetRepSpec),
                EqualityComparer<ExpansionRuleData>.Default,
                BranchExpansionRulesTableDefinition.BuildColumnComparers(),
                BranchExpansionRulesTableDefinition.BuildFilterFunction(mSourceRepSpec, targetRepSpec),
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchExpansionRulesOwnerEffectiveRule),
                true,
                "BranchExpansionRulesTable",
                new Thickness(1),
                null);

            mRulesTable.Table.Height = EXPANSION_RULES_TABLE_HEIGHT;

            SetExpansionRuleViewsEnablement(mWritableXlinkCheckButton.IsChecked.Value);

            UpdateRulesData(-1);

            mTableArea.Children.Clear();
            mTableArea.Children.Add(mRulesTable.Table);
        }


        TextBox mTargetServer;
        TextBlock mNotificationLabel;
        Button mChooseTargetServer;
        TextBox mTargetRepository;
        Button mChooseTargetRepository;
        TextBox mTargetChangeset;
        Button mChooseTargetChangeset;
        TextBox mXlinkName;
        CheckBox mWritableXlinkCheckButton;
        CheckBox mRelativeServerCheckButton;

        /// <summary>
        /// Replaced whenever the target repository changes.
        /// </summary>
        PlasticTable<ExpansionRuleData> mRulesTable;
        Button mAddRuleButton;
        Button mRemoveRuleButton;

        Button mCreateButton;
        Button mCancelButton;

        /// <summary>
        /// Holds only the current rules table.
        /// </summary>
        Panel mTableArea;
        IProgressControls mProgressControls;

        /// <summary>
        /// Null in edit mode, which disables name proposals.
        /// </summary>
        CreateXlinkDialogUserAssistant mCreateXlinkDialogUserAssistant;

        /// <summary>
        /// Null until a repository is chosen or loaded; Add Rule and GetXlinkParams depend on it.
        /// </summary>
        RepositoryInfo mTargetRepInfo;

        /// <summary>
        /// The root path passed through to XlinkParams.rootPath.
        /// </summary>
        string mXlinkRoot;

        readonly IPlasticWebRestApi mRestApi;
        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mSourceRepSpec;

        readonly GuiHelpEvents mGuiHelpEvents;

        readonly string mXlinkParentPath;
        /// <summary>
        /// Holds the rules themselves; the table is only a view that UpdateRulesData refills from
        /// it.
        /// </summary>
        readonly ExpansionRulesDataConfigurator mExpansionRulesDataConfigurator;

        /// <summary>
        /// Sizes in device-independent pixels for the dialog width, the rules table height and the
        /// target columns.
        /// </summary>
        const int DIALOG_WIDTH = 1000;
        const int EXPANSION_RULES_TABLE_HEIGHT = 110;
        const int XLINK_NAME_WIDTH = 230;
    }
}
