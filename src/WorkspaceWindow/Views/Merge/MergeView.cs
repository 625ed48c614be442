using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;
using Codice.CM.WorkspaceServer.DataStore.Merge;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;
using AppUiFramework.Theme;

using ImagesAvalonia.ImageDiff;

using static PlasticGui.Help.ShowHelp;

using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Merge.DirectoryConflicts;
using PlasticAvalonia.WorkspaceWindow.Views.Merge.Dialogs.Options;
using PlasticAvalonia.WorkspaceWindow.Views.Merge.MergeExplanation;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.CheckShelvedChanges;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Merge;
using static PlasticGui.WorkspaceWindow.Merge.MergeViewLogic;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.Topbar;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    //Note: The class is too complex because it composes the header, the footer, the main grid and so on.
    //But it has no need for abstracting some encapsulated areas into panel per se, so, keeping it
    //simpler is fine in this case.
    internal class MergeView :
        OverlappedView,
        IRefreshableView,
        IMergeView,
        IMergeViewMenuOperations,
        AppTheme.IChangeListener,
        IDisposable
    {
        /// <summary>
        /// The menu operations are implemented explicitly, so they cannot be called on a MergeView
        /// reference; this property hands out the same instance typed as the interface so callers
        /// can reach them.
        /// </summary>
        internal IMergeViewMenuOperations Operations { get { return this; } }

        internal FilterEntry FilterEntry { get { return mFilterEntry; } }
        internal Button ProcessMergesButton { get { return mProcessMergesButton; } }
        internal CheckBox CheckAllCheckbox { get { return mCheckAllCheckbox; } }
        internal MergeDialogParameters MergeDialogParameters { get { return mMergeDialogParameters; } }
        internal Button MergeOptionsButton { get { return mMergeOptionsButton; } }
        internal Button CancelMergesButton { get { return mCancelMergesButton; } }
        internal Button CloseViewButton { get { return mCloseViewButton; } }
        internal Button MergeDiagramButton { get { return mMergeExplanationToggleButton; } }
        /// <summary>
        /// Exposes the TreeDataGrid inside mMergeViewTree, the control whose realized rows are
        /// restyled when conflicts get solved.
        /// </summary>
        internal TreeDataGrid Table { get { return mMergeViewTree.Tree; } }
        /// <summary>
        /// Null whenever no unresolved directory conflict is selected, because
        /// HideDirectoryConflictsPanel disposes the panel and clears this reference.
        /// </summary>
        internal DirectoryConflictResolutionPanel DirectoryConflictResolutionPanel { get { return mCurrentDirectoryConflictResolutionPanel; } }

        /// <summary>
        /// Delegates to the logic object, so it is only usable once the constructor has created
        /// mMergeViewLogic.
        /// </summary>
        internal GuiHelp GuiHelp { get { return mMergeViewLogic.GuiHelp; } }

        internal SummaryPanel SummaryPanel { get { return mSummaryPanel; } }

        /// <summary>
        /// Null until the explanation toggle or the ExplainMerge help action opens the panel for
        /// the first time; after that the same panel is only shown or hidden.
        /// </summary>
        internal MergeExplanationPanel MergeExplanationPanel { get { return mMergeExplanationPanel; } }

        internal ContextMenu MergeViewFileConflictMenu
        {
            get { return mMergeViewMenu.MergeViewFileConflictMenu.Menu; }
        }

        /// <summary>
        /// Read from the logic object rather than stored here; the constructor passes the merge
        /// type straight into MergeViewLogic.
        /// </summary>
        internal EnumMergeType MergeType { get { return mMergeViewLogic.MergeType; } }

        /// <summary>
        /// Reflects the logic object's own state, so it changes while a ProcessMerges call started
        /// from this view is running.
        /// </summary>
        internal bool IsProcessingMerge { get { return mMergeViewLogic.IsProcessingMerge; } }

        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }

        /// <summary>
        /// Factory for a view that computes its merge on its own: it constructs the view and then
        /// triggers the first refresh, which asks MergeViewLogic to calculate the merge and report
        /// back through IMergeView.UpdateData.
        /// </summary>
        internal static MergeView Build(
            IPlasticWebRestApi restApi,
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IToolLauncher toolLauncher,
            ObjectInfo objectInfo,
            ObjectInfo ancestorChangesetInfo,
            EnumMergeType mergeType,
            ShowIncomingChangesFrom from,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            NotifyStatusBar notifyStatusBar,
            PlasticNotifier plasticNotifier,
            IMergeController mergeController,
            IGetWorkingBranch getWorkingBranch,
            bool isIncomingMerge,
            PendingChangesViewCheckedStateManager pendingChangesViewCheckedStateManager,
            bool showDiscardChangesButton)
        {
            // The private constructor only builds controls and the logic object; no merge data
            // exists until a refresh or a precalculated result is fed in.
            MergeView result = new MergeView(
                restApi,
                wkInfo,
                repSpec,
                window,
                switcher,
                mergeViewLauncher,
                toolLauncher,
                objectInfo,
                ancestorChangesetInfo,
                mergeType,
                from,
                guiHelpEvents,
                openedCodeReviewWindows,
                mergeRequestWindowLauncher,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                notifyStatusBar,
                plasticNotifier,
                mergeController,
                getWorkingBranch,
                isIncomingMerge,
                pendingChangesViewCheckedStateManager,
                showDiscardChangesButton);

            ((IRefreshableView)result).Refresh();

            // Refresh is an explicit IRefreshableView member, which is why the call above goes
            // through an interface cast instead of calling it on the instance.
            return result;
        }

        /// <summary>
        /// Factory for a merge whose result was already calculated elsewhere: it skips the refresh
        /// that Build performs, loads the given result into the logic object and immediately
        /// applies every merge.
        /// </summary>
        internal static MergeView BuildFromCalculatedMerge(
            IPlasticWebRestApi restApi,
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IToolLauncher toolLauncher,
            ObjectInfo objectInfo,
            ObjectInfo ancestorChangesetInfo,
            EnumMergeType mergeType,
            ShowIncomingChangesFrom from,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            NotifyStatusBar notifyStatusBar,
            PlasticNotifier plasticNotifier,
            IMergeController mergeController,
            IGetWorkingBranch getWorkingBranch,
            bool isIncomingMerge,
            PendingChangesViewCheckedStateManager pendingChangesViewCheckedStateManager,
            CalculatedMergeResult calculatedMergeResult,
            bool showDiscardChangesButton)
        {
            MergeView result = new MergeView(
                restApi,
                wkInfo,
                repSpec,
                window,
                switcher,
                mergeViewLauncher,
                toolLauncher,
                objectInfo,
                ancestorChangesetInfo,
                mergeType,
                from,
                guiHelpEvents,
                openedCodeReviewWindows,
                mergeRequestWindowLauncher,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                notifyStatusBar,
                plasticNotifier,
                mergeController,
                getWorkingBranch,
                isIncomingMerge,
                pendingChangesViewCheckedStateManager,
                showDiscardChangesButton);

            // Loads the precalculated result into the logic object in place of calculating it, so
            // the ProcessAllMerges call that follows has data to work on.
            result.mMergeViewLogic.CalculateMergeFromMergeResult(
                calculatedMergeResult);

            // Applies all merges straight away with the contributor chosen in the dialog
            // parameters and a null checked-path list, so check boxes never narrow this first run.
            result.ProcessAllMerges();

            // The view is returned while that merge is still being processed; progress and results
            // reach it later through the IMergeView callbacks.
            return result;
        }

        /// <summary>
        /// Order matters here: BuildComponents must run before MergeViewLogic is created, because
        /// it creates mProgressControls and mHelpPanel, which the logic object receives, and it
        /// also creates the controls that IMergeView callbacks write to.
        /// </summary>
        private MergeView(
            IPlasticWebRestApi restApi,
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            IToolLauncher toolLauncher,
            ObjectInfo objectInfo,
            ObjectInfo ancestorChangesetInfo,
            EnumMergeType mergeType,
            ShowIncomingChangesFrom from,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            NotifyStatusBar notifyStatusBar,
            PlasticNotifier plasticNotifier,
            IMergeController mergeController,
            IGetWorkingBranch getWorkingBranch,
            bool isIncomingMerge,
            PendingChangesViewCheckedStateManager pendingChangesViewCheckedStateManager,
            bool showDiscardChangesButton)
        {
            // Only the collaborators used later by event handlers, the explanation panel and the
            // diff and history helpers are kept; ancestorChangesetInfo is used only for the title
            // and is not stored.
            mRestApi = restApi;
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mWindow = window;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            mToolLauncher = toolLauncher;
            mObjectInfo = objectInfo;
            mGuiHelpEvents = guiHelpEvents;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;
            mMergeRequestWindowLauncher = mergeRequestWindowLauncher;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
            mNotifyStatusBar = notifyStatusBar;
            mMergeController = mergeController;
            mIsIncomingMerge = isIncomingMerge;
            mPendingChangesViewCheckedStateManager = pendingChangesViewCheckedStateManager;

            // Initial value only; IMergeView.UpdateData overwrites it with the value the logic
            // object reports, which is why the field is not readonly.
            mIsMergeTo = MergeTypeClassifier.IsMergeTo(mergeType);

            // The title is derived from the source object, the ancestor changeset and the merge
            // type; the logic object can replace it later through IMergeView.UpdateTitle.
            string viewTitle = MergeViewTitle.Get(
                objectInfo, ancestorChangesetInfo, mergeType);

            // This single flag decides whether the tree gets check boxes, a "check all" header, a
            // SelectionActivator, spacebar toggling and a checked-state manager inside
            // MergeViewLogic; with it false every merge is applied without a checked-path
            // restriction.
            mEnableFiltering = mergeController.IsShelvesetMerge();

            BuildComponents(
                wkInfo.ClientPath,
                viewTitle,
                mMergeController,
                mIsIncomingMerge,
                mIsMergeTo,
                mEnableFiltering,
                showDiscardChangesButton);
            // Called right after the layout is built so the container grid assigned to MainView is
            // the one shown.
            ShowMainView();

            // Created after the controls and before the logic object; the same instance is handed
            // to the controller, edited in place by the options dialog and read by
            // ProcessMergesButton_Click, so it must never be replaced.
            mMergeDialogParameters =
                MergeSourceBuilder.BuildMergeDialogParameters(mergeType, mRepSpec);

            // Registers the parameters with the controller before MergeViewLogic is built on top
            // of that controller.
            mMergeController.SetMergeDialogParameters(mMergeDialogParameters);

            // The view passes itself as the IMergeView the logic object reports to; the
            // checked-state manager is only created when filtering is enabled, so with filtering
            // off the logic object receives null there.
            mMergeViewLogic = new MergeViewLogic(
                wkInfo,
                mRepSpec,
                mergeType,
                mIsIncomingMerge,
                mMergeController,
                getWorkingBranch,
                plasticNotifier,
                from,
                mEnableFiltering
                    ? new MergeViewCheckedStateManager()
                    : null,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                mergeViewLauncher,
                this,
                NewChangesInWk.Build(
                    wkInfo,
                    new BuildWorkspacekIsRelevantNewChange()),
                mProgressControls,
                mHelpPanel,
                new ApplyShelveReport(mWindow));

            // Registered last, once the tree exists, because OnAppThemeChanged reads
            // mMergeViewTree; Dispose removes this listener first.
            AppTheme.AddChangeListener(this);
        }

        /// <summary>
        /// Forwards to the logic object, which decides whether and how to recalculate; nothing in
        /// this view reacts except through the later IMergeView callbacks.
        /// </summary>
        internal void AutoRefresh()
        {
            mMergeViewLogic.AutoRefresh();
        }

        /// <summary>
        /// Collects one resolution for the given conflict and, when applyActionsForSeletedConflicts
        /// is true, one more with the same action and rename value for every other selected node
        /// that has a directory conflict, then sends them all in a single call.
        /// </summary>
        internal void ResolveDirectoryConflict(
            MergeChangeInfo conflict,
            DirectoryConflictResolveActions resolveAction,
            string renameValue,
            bool applyActionsForSeletedConflicts)
        {
            // The given conflict is always added first, so it leads the list even if it is not
            // part of the current selection.
            List<DirectoryConflictResolutionData> conflictResolutions =
                new List<DirectoryConflictResolutionData>();

            AddConflictResolution(conflict, resolveAction, renameValue, conflictResolutions);

            if (applyActionsForSeletedConflicts)
            {
                // Example: with conflicts A, B and C selected, a file row D also selected, and the
                // action started from A, the list ends as A, B, C; A is skipped here to avoid a
                // duplicate and D is skipped because it has no directory conflict.
                foreach (MergeChangeInfo selectedItem in mMergeViewTree.GetSelectedNodes())
                {
                    if (selectedItem == conflict || selectedItem.DirectoryConflict == null)
                        continue;

                    AddConflictResolution(selectedItem, resolveAction, renameValue, conflictResolutions);
                }
            }

            // The logic object applies the resolutions; the panel and category styles refresh
            // later through IMergeView.UpdateSolvedDirectoryConflicts.
            mMergeViewLogic.ResolveDirectoryConflicts(conflictResolutions);
        }

        /// <summary>
        /// Undoes everything the build methods registered, in roughly the same grouping they were
        /// created in, then disposes child panels and the logic object.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Removed first so a theme change arriving during teardown no longer reaches
            // OnAppThemeChanged, which works on the tree disposed below.
            AppTheme.RemoveChangeListener(this);

            mEventExceptionsCatcher.UnsetClickEvent(
                mProcessMergesButton, ProcessMergesButton_Click);

            // The discard button only exists when the view was built with
            // showDiscardChangesButton, so its handler is only unset when the button is there.
            if (mDiscardChangesButton != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    mDiscardChangesButton, DiscardChangesButton_Click);
            }

            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelMergesButton, CancelMergesButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mMergeExplanationToggleButton, MergeExplanationToggleButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mMergeOptionsButton, MergeOptionsButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mHelpButton, HelpButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCloseViewButton, CloseViewButton_Click);

            // These three unregistrations mirror the context-menu, key-down and selection handlers
            // attached to the tree in BuildComponents.
            mEventExceptionsCatcher.RemoveHandler(
                mMergeViewTree.Tree,
                ContextRequestedEvent,
                MergeViewTree_ContextRequested);

            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mMergeViewTree.Tree,
                MergeViewTree_KeyDown);

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                 mMergeViewTree.Tree.RowSelection,
                 TreeSelection_SelectionChanged);

            // The "check all" check box only exists when filtering is enabled, since
            // BuildItemColumnHeaderPanel is only called in that case.
            if (mCheckAllCheckbox != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    mCheckAllCheckbox, CheckClearAll_Click);
            }

            mFilterEntry.Dispose();
            mMergeViewTree.Dispose();
            mMergeViewMenu.Dispose();

            // Both panels are created on demand and may never have existed, hence the null checks.
            if (mCurrentDirectoryConflictResolutionPanel != null)
                mCurrentDirectoryConflictResolutionPanel.Dispose();

            if (mMergeAlreadyProcessedMessagePanel != null)
                mMergeAlreadyProcessedMessagePanel.Dispose();

            mResolveChangeset.Clear();

            // Disposed after the tree and panels it reports to have been released.
            mMergeViewLogic.Dispose();

            // Stays null unless the explanation panel was opened at least once.
            if (mMergeExplanationPanel != null)
                mMergeExplanationPanel.Dispose();

            mHelpPanel.Dispose();
        }

        /// <summary>
        /// Explicit implementation; Build reaches it through an interface cast, and the options
        /// dialog handler calls the logic object's Refresh directly instead.
        /// </summary>
        void IRefreshableView.Refresh()
        {
            mMergeViewLogic.Refresh();
        }

        /// <summary>
        /// Only rows that are currently realized are touched; the path inlines of those rows are
        /// rebuilt so their colors follow the new theme.
        /// </summary>
        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            MergeTreeDefinition.UpdatePathInlinesInRealizedRows(mMergeViewTree.Tree);
        }

        /// <summary>
        /// Replaces the text the constructor computed from MergeViewTitle.
        /// </summary>
        void IMergeView.UpdateTitle(string title)
        {
            mTitleLabel.Text = title;
        }

        /// <summary>
        /// Called by the logic object whenever merge data changes: it keeps the new tree and
        /// solved-conflict set for later handlers, hides stale notices and messages, then refills
        /// the tree and refreshes the summary and the main button text.
        /// </summary>
        void IMergeView.UpdateData(
            MergeChangesTree mergeChangesTree,
            ExplainMergeData explainMergeData,
            MergeSolvedFileConflicts solvedFileConflicts,
            bool isIncomingMerge,
            bool isMergeTo,
            bool mergeHasFinished)
        {
            // Storing these is what makes the check-box, "check all" and solved-conflict handlers
            // work; before the first call mMergeChangesTree is null and those handlers return
            // early or pass null along.
            mMergeChangesTree = mergeChangesTree;
            mSolvedFileConflicts = solvedFileConflicts;
            mIsMergeTo = isMergeTo;

            mNotifyStatusBar.ClearNotification();

            // A message from a previous ShowMessage call is hidden because new data replaces
            // whatever it described.
            if(mMessageLabel != null)
                mMessageLabel.IsVisible = false;

            // Example: an incoming merge never shows the toggle; a non-incoming merge shows it
            // only when the controller's explain-merge data is not empty.
            mMergeExplanationToggleButton.IsVisible =
                !isIncomingMerge && !mMergeController.ExplainMergeData.IsEmpty();

            // The current filter text is reapplied so refilling the tree keeps the user's filter.
            UpdateMergeChangesTree(
                mergeChangesTree,
                mFilterEntry.GetFilter(),
                mMergeViewTree,
                mEnableFiltering);

            UpdateSummaryPanelAndProcessMergesButton(
                mSummaryPanel,
                mProcessMergesButton,
                mergeChangesTree,
                solvedFileConflicts,
                isIncomingMerge,
                isMergeTo);
        }

        /// <summary>
        /// Errors go to a modal dialog; the "merge already processed" message gets its own panel;
        /// any other text is shown in the inline label created by ShowMessage.
        /// </summary>
        void IMergeView.ShowMessage(string title, string message, bool isErrorMessage)
        {
            if(isErrorMessage)
            {
                GuiMessage.ShowError(message);
                return;
            }

            // The label is hidden first so the inline text and the already-processed panel, which
            // both live in row 2 of the container grid, are not both visible.
            if (MergeViewTexts.IsMergeAlreadyProcessedMessage(message))
            {
                if (mMessageLabel != null)
                    mMessageLabel.IsVisible = false;
                ShowMergeAlreadyProcessedMessage();
                return;
            }

            ShowMessage(message);
        }

        /// <summary>
        /// Asks the user for a comment through a dialog owned by the main window; bCancel tells the
        /// logic object whether the user dismissed it.
        /// </summary>
        string IMergeView.GetComments(out bool bCancel)
        {
            return CommentsDialog.GetComments(
                mWkInfo.Id,
                mWindow,
                out bCancel);
        }

        ObjectInfo IMergeView.GetObjectInfo()
        {
            return mObjectInfo;
        }

        /// <summary>
        /// Updates the summary's directory-conflict progress and recolors only the
        /// directory-conflicts category rows that are realized; rows not realized are not touched
        /// here.
        /// </summary>
        void IMergeView.UpdateSolvedDirectoryConflicts()
        {
            // RowsPresenter is null while the tree has not been laid out, in which case only the
            // early return is taken and even the summary is left as it was.
            if (mMergeViewTree.Tree.RowsPresenter == null)
                return;

            mSummaryPanel.UpdateDirectoryConflictsProgress(mMergeChangesTree);

            foreach (Control rowControl in mMergeViewTree.Tree.RowsPresenter.GetRealizedElements())
            {
                // Each realized element is cast directly to a row, so the presenter is expected to
                // hold only TreeDataGridRow controls.
                TreeDataGridRow row = (TreeDataGridRow)rowControl;

                if (row == null)
                    continue;

                // The row index maps back to the tree node; only category nodes matter for this
                // update.
                IPlasticTreeNode rowObject = DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                    mMergeViewTree.Tree, row.RowIndex);

                if (!(rowObject is MergeChangesCategory))
                    continue;

                UpdateDirectoryConflictsCategoryStyle(
                    (MergeChangesCategory)rowObject,
                    row.RowIndex,
                    mMergeViewTree);
            }
        }

        /// <summary>
        /// Stores the new solved-file-conflict set, refreshes the summary and button text, then
        /// restyles realized rows: category rows get a new color and file conflict rows a new font
        /// weight.
        /// </summary>
        void IMergeView.UpdateSolvedFileConflicts(MergeSolvedFileConflicts solvedFileConflicts)
        {
            mSolvedFileConflicts = solvedFileConflicts;

            UpdateSummaryPanelAndProcessMergesButton(
                mSummaryPanel,
                mProcessMergesButton,
                mMergeChangesTree,
                mSolvedFileConflicts,
                mIsIncomingMerge,
                mIsMergeTo);

            // Unlike the directory variant, the summary is updated before this check, so it stays
            // current even when no rows are realized.
            if (mMergeViewTree.Tree.RowsPresenter == null)
                return;

            foreach (Control rowControl in mMergeViewTree.Tree.RowsPresenter.GetRealizedElements())
            {
                if (rowControl == null)
                    continue;

                int rowIndex = ((TreeDataGridRow)rowControl).RowIndex;

                IPlasticTreeNode rowObject = DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                    mMergeViewTree.Tree, rowIndex);

                // Every node that is not a category is cast to MergeChangeInfo, so the tree must
                // only hold those two node kinds here or the cast throws.
                if (rowObject is MergeChangesCategory)
                {
                    UpdateFileConflictsCategoryStyle(
                        solvedFileConflicts,
                        (MergeChangesCategory)rowObject,
                        rowIndex,
                        mMergeViewTree);
                }
                else
                {
                    UpdateFileConflictInfoStyle(
                        solvedFileConflicts,
                        (MergeChangeInfo)rowObject,
                        rowIndex,
                        mMergeViewTree);
                }
            }
        }

        /// <summary>
        /// Called by the logic object; the button's enabled state is not restored in this class, so
        /// turning it back on is left to the progress controls or the logic object.
        /// </summary>
        void IMergeView.DisableProcessMergesButton()
        {
            mProcessMergesButton.IsEnabled = false;
        }

        /// <summary>
        /// Shown and enabled together; CancelMergesButton_Click disables it again after one click
        /// so a cancel is only sent once.
        /// </summary>
        void IMergeView.ShowCancelButton()
        {
            mCancelMergesButton.IsEnabled = true;
            mCancelMergesButton.IsVisible = true;
        }

        /// <summary>
        /// No-op when no directory conflict panel is open.
        /// </summary>
        void IMergeView.EnableResolveDirectoryConflictsControls()
        {
            if (mCurrentDirectoryConflictResolutionPanel != null)
                mCurrentDirectoryConflictResolutionPanel.UpdateControlsEnablement(true);
        }

        void IMergeView.DisableResolveDirectoryConflictsControls()
        {
            if (mCurrentDirectoryConflictResolutionPanel != null)
                mCurrentDirectoryConflictResolutionPanel.UpdateControlsEnablement(false);
        }

        void IMergeView.HideCancelButton()
        {
            mCancelMergesButton.IsEnabled = false;
            mCancelMergesButton.IsVisible = false;
        }

        /// <summary>
        /// Summarises the current selection for the context menu, using the incoming flag to decide
        /// which entries apply.
        /// </summary>
        SelectedMergeChangesGroupInfo IMergeViewMenuOperations.GetSelectedMergeChangesGroupInfo()
        {
            return GetSelectedMergeChangesGroupInfo.For(
                mMergeViewTree.GetSelectedNodes(),
                mIsIncomingMerge);
        }

        /// <summary>
        /// Applies only the selected rows with a real merge, so this is the only menu variant that
        /// passes the tool launcher; GetCheckedPaths returns null when filtering is off.
        /// </summary>
        void IMergeViewMenuOperations.MergeContributors()
        {
            ProcessMerges(
                MergeViewTreeSelection.GetSelectedMergeChangeInfoPaths(mMergeViewTree),
                GetCheckedPaths(mCheckAllCheckbox, mMergeChangesTree),
                mToolLauncher,
                MergeContributorType.Merge);
        }

        /// <summary>
        /// Same selection and checked paths as MergeContributors but keeps the source side and
        /// passes no tool launcher.
        /// </summary>
        void IMergeViewMenuOperations.MergeKeepingSourceChanges()
        {
            ProcessMerges(
                MergeViewTreeSelection.GetSelectedMergeChangeInfoPaths(mMergeViewTree),
                GetCheckedPaths(mCheckAllCheckbox, mMergeChangesTree),
                null,
                MergeContributorType.Src);
        }

        /// <summary>
        /// Keeps the workspace (destination) side for the selected rows and passes no tool
        /// launcher.
        /// </summary>
        void IMergeViewMenuOperations.MergeKeepingWorkspaceChanges()
        {
            ProcessMerges(
                MergeViewTreeSelection.GetSelectedMergeChangeInfoPaths(mMergeViewTree),
                GetCheckedPaths(mCheckAllCheckbox, mMergeChangesTree),
                null,
                MergeContributorType.Dst);
        }

        /// <summary>
        /// Acts only when exactly one row is selected; directory conflicts diff both sides at their
        /// own paths, file conflicts go through the incoming or revision diff in
        /// DiffSourceWithDestinationForFileConflict.
        /// </summary>
        void IMergeViewMenuOperations.DiffSourceWithDestination()
        {
            List<MergeChangeInfo> selectedNodes = mMergeViewTree.GetSelectedNodes();

            if (selectedNodes.Count != 1)
                return;

            MergeChangeInfo firstInfo = selectedNodes[0];

            if (firstInfo.DirectoryConflict != null)
            {
                DiffSourceWithDestinationForDirectoryConflict(firstInfo);
                return;
            }

            DiffSourceWithDestinationForFileConflict(firstInfo);
        }

        /// <summary>
        /// With a single file conflict selected, diffs the common base revision against the
        /// destination revision, using the same full path of the mount on both sides.
        /// </summary>
        void IMergeViewMenuOperations.DiffDestinationWithAncestor()
        {
            List<MergeChangeInfo> selectedNodes = mMergeViewTree.GetSelectedNodes();

            if (selectedNodes.Count != 1)
                return;

            MergeChangeInfo info = selectedNodes[0];

            if (info.DirectoryConflict != null)
            {
                DiffDestinationWithAncestorForDirectoryConflict(info);
                return;
            }

            FileConflict conflict = info.FileConflict;
            MountPointWithPath mount = info.GetMount();
            // The item path is turned into a full path within its mount so diffs of items under
            // other mounts resolve correctly.
            string cmPath = mount.GetFullCmPath(info.GetPath());

            DiffOperation.DiffRevisions(
                mWkInfo,
                mount.RepSpec,
                conflict.Base,
                conflict.DstDiff.RevInfo,
                cmPath,
                cmPath,
                false,
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        /// <summary>
        /// Mirror of DiffDestinationWithAncestor for the source side; here the incoming flag is
        /// forwarded to the diff call.
        /// </summary>
        void IMergeViewMenuOperations.DiffSourceWithAncestor()
        {
            List<MergeChangeInfo> selectedNodes = mMergeViewTree.GetSelectedNodes();

            if (selectedNodes.Count != 1)
                return;

            MergeChangeInfo info = selectedNodes[0];

            if (info.DirectoryConflict != null)
            {
                DiffSourceWithAncestorForDirectoryConflict(info);
                return;
            }

            FileConflict conflict = info.FileConflict;
            MountPointWithPath mount = info.GetMount();
            string cmPath = mount.GetFullCmPath(info.GetPath());

            DiffOperation.DiffRevisions(
                mWkInfo,
                mount.RepSpec,
                conflict.Base,
                conflict.SrcDiff.RevInfo,
                cmPath,
                cmPath,
                mIsIncomingMerge,
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        /// <summary>
        /// Requires exactly one selected row, and that row must carry a directory conflict because
        /// its DstDiff is read without a check.
        /// </summary>
        void IMergeViewMenuOperations.OpenDstRevision()
        {
            List<MergeChangeInfo> selectedNodes = mMergeViewTree.GetSelectedNodes();

            if (selectedNodes.Count != 1)
                return;

            OpenRevision.ForDifference(
                mRepSpec,
                selectedNodes[0].DirectoryConflict.DstDiff);
        }

        /// <summary>
        /// Same requirement as OpenDstRevision, for the source side of the directory conflict.
        /// </summary>
        void IMergeViewMenuOperations.OpenSrcRevision()
        {
            List<MergeChangeInfo> selectedNodes = mMergeViewTree.GetSelectedNodes();

            if (selectedNodes.Count != 1)
                return;

            OpenRevision.ForDifference(
                mRepSpec,
                selectedNodes[0].DirectoryConflict.SrcDiff);
        }

        /// <summary>
        /// Copies the selected rows' paths, relative to the workspace root or full depending on
        /// relativePath; if the top level has no clipboard the call is skipped, and the returned
        /// task is not awaited.
        /// </summary>
        void IMergeViewMenuOperations.CopyFilePath(bool relativePath)
        {
            TopLevel.GetTopLevel(mWindow).
                Clipboard?.SetTextAsync(GetFilePathList.FromMergeChangeInfos(
                    mMergeViewTree.GetSelectedNodes(),
                    relativePath,
                    mWkInfo.ClientPath));
        }

        /// <summary>
        /// Opens a history view for the single selected item, in the repository of that item's
        /// mount rather than the view's own repository.
        /// </summary>
        void IMergeViewMenuOperations.ShowHistory()
        {
            List<MergeChangeInfo> selectedNodes = mMergeViewTree.GetSelectedNodes();

            if (selectedNodes.Count != 1)
                return;

            MergeChangeInfo firstInfo = selectedNodes[0];
            string repPath = firstInfo.GetPath();

            DynamicViewHandler.ShowHistoryDynamicView(
                mWkInfo,
                firstInfo.GetMount().RepSpec,
                mWindow,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                this,
                firstInfo.GetRevision(),
                Path.GetFileName(repPath),
                repPath,
                mNotifyStatusBar);
        }

        /// <summary>
        /// Checks first whether the item can be annotated given its name, extension and revision,
        /// and shows an alert instead of opening the view when it cannot.
        /// </summary>
        void IMergeViewMenuOperations.ShowAnnotate()
        {
            List<MergeChangeInfo> selectedNodes = mMergeViewTree.GetSelectedNodes();

            if (selectedNodes.Count != 1)
                return;

            MergeChangeInfo firstInfo = selectedNodes[0];
            string path = firstInfo.GetPath();
            RevisionInfo revision = firstInfo.GetRevision();

            bool bCanAnnotate = AnnotateItemCheck.CanBeAnnotated(
                GlobalConfig.Instance,
                mWkInfo,
                string.Empty,
                Path.GetFileName(path),
                Path.GetExtension(path),
                revision);

            if (!bCanAnnotate)
            {
                AnnotateItemCheck.ShowCantAnnotateAlert();
                return;
            }

            DynamicViewHandler.ShowAnnotateDynamicView(
                mWkInfo,
                firstInfo.GetMount().RepSpec,
                mWindow,
                this,
                string.Empty,
                revision,
                path,
                mNotifyStatusBar,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView,
                mWindow.WorkspacePanel.WorkspaceView);
        }

        /// <summary>
        /// Asks the logic object to cancel, then disables the button so repeated clicks do nothing;
        /// HideCancelButton hides it once the logic object is done.
        /// </summary>
        void CancelMergesButton_Click(object sender, EventArgs e)
        {
            mMergeViewLogic.Cancel();
            mCancelMergesButton.IsEnabled = false;
        }

        /// <summary>
        /// Toggles between the tree and the explanation panel; the filter box is disabled while the
        /// explanation is visible because the tree it filters is hidden.
        /// </summary>
        void MergeExplanationToggleButton_Click(object sender, EventArgs e)
        {
            // A null panel counts as hidden, so the first click creates and shows it.
            if (mMergeExplanationPanel == null || !mMergeExplanationPanel.IsVisible)
            {
                OpenMergeExplanationPanel();
                mFilterEntry.IsEnabled = false;
                return;
            }

            HideMergeExplanationPanel();
            mFilterEntry.IsEnabled = true;
        }

        void CloseViewButton_Click(object sender, EventArgs e)
        {
            CloseView();
        }

        /// <summary>
        /// Shows the merge view menu for the clicked row through the shared data grid helper.
        /// </summary>
        void MergeViewTree_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                mMergeViewTree.Tree, mMergeViewMenu, (Control)sender, e);
        }

        /// <summary>
        /// Spacebar toggles check boxes only when filtering is enabled; every other key, or
        /// spacebar without filtering, goes to the menu, which decides whether the event counts as
        /// handled.
        /// </summary>
        void MergeViewTree_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (KeyboardEvents.IsSpacebarPressed(keyEvent) && mEnableFiltering)
            {
                keyEvent.Handled = true;
                ToggleSelectedMergeChanges();
                return;
            }

            keyEvent.Handled = mMergeViewMenu.ProcessKeyEvent(keyEvent);
        }

        /// <summary>
        /// Each selection change re-evaluates whether the directory conflict resolution panel
        /// should be shown for the new selection.
        /// </summary>
        void TreeSelection_SelectionChanged(
            object sender,
            TreeSelectionModelSelectionChangedEventArgs e)
        {
            UpdateDirectoryConflictsPanelVisibility(mMergeViewTree.GetSelectedNodes());
        }

        /// <summary>
        /// Applies every merge when ShouldProcessAllMerges allows it; otherwise applies only the
        /// checked paths, with no selected-path restriction and the contributor chosen in the
        /// options dialog.
        /// </summary>
        void ProcessMergesButton_Click(object sender, EventArgs e)
        {
            if (ShouldProcessAllMerges())
            {
                ProcessAllMerges();
                return;
            }

            ProcessMerges(
                new List<string>(),
                GetCheckedPaths(mCheckAllCheckbox, mMergeChangesTree),
                mToolLauncher,
                mMergeDialogParameters.Options.Contributor);
        }

        /// <summary>
        /// Casts the object info to ChangesetInfo, so this button only works when the view was
        /// opened for a changeset; the shelved-changes panel and updater of the workspace are
        /// passed to perform the discard.
        /// </summary>
        void DiscardChangesButton_Click(object sender, EventArgs e)
        {
            ShelvedChangesNotificationPanelOperations.DiscardShelvedChanges(
                mWkInfo,
                (ChangesetInfo)mObjectInfo,
                mWindow.WorkspacePanel.WorkspaceTopbar.ShelvedChangesNotificationPanel,
                mWindow.WorkspacePanel.WorkspaceView.ShelvedChangesUpdater,
                mSwitcher,
                mWindow.WorkspacePanel.WorkspaceView);
        }

        /// <summary>
        /// Being async void, exceptions here would not reach any caller, so they are caught and
        /// passed to ExceptionsHandler.
        /// </summary>
        async void MergeOptionsButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The old values are captured before the dialog because the dialog edits
                // mMergeDialogParameters in place; the comparison below needs the previous state.
                bool previousMergeTrackingValue =
                    mMergeDialogParameters.Options.IgnoreMergeTracking;
                ChangesetSpec previousAncestor =
                    mMergeDialogParameters.AncestorSpec;
                bool bIsPrevManualStrategy =
                    mMergeDialogParameters.Strategy == MergeStrategy.Merge;

                // Returns without refreshing when the user cancels the dialog.
                if (!await MergeOptionsDialog.MergeOptionsAsync(
                    mWindow, mMergeDialogParameters))
                    return;

                // Example: if the user only reopens the dialog and accepts it unchanged, no
                // refresh runs; changing the ancestor, the merge-tracking flag or switching to or
                // from the manual strategy triggers a full recalculation.
                if (!MergeDialogParameters.AreParametersChanged(
                    previousMergeTrackingValue, previousAncestor, bIsPrevManualStrategy,
                    mMergeDialogParameters))
                    return;

                mMergeViewLogic.Refresh();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void HelpButton_Click(object sender, EventArgs args)
        {
            mMergeViewLogic.ShowHelp();
        }

        /// <summary>
        /// Toggles all check boxes through the selection activator and then updates the summary and
        /// button text; does nothing before the first UpdateData.
        /// </summary>
        void CheckClearAll_Click(object sender, EventArgs args)
        {
            if (mMergeChangesTree == null)
                return;

            mSelectionActivator.OnCheckUncheckAllStateChanged();

            UpdateSummaryPanelAndProcessMergesButton(
                mSummaryPanel,
                mProcessMergesButton,
                mMergeChangesTree,
                mSolvedFileConflicts,
                mIsIncomingMerge,
                mIsMergeTo);
        }

        /// <summary>
        /// Decides whether the main button applies every merge or only checked ones: always all
        /// when filtering is off or no data exists yet, and, with filtering on, all only when
        /// "check all" is fully checked and the filter is empty.
        /// </summary>
        bool ShouldProcessAllMerges()
        {
            if (!mEnableFiltering)
                return true;

            if (mMergeChangesTree == null)
                return true;

            // IsChecked is a nullable bool on this three-state box, so an indeterminate state
            // (null) fails this test; a non-empty filter also fails it, since checked rows may
            // then be hidden.
            if (mCheckAllCheckbox.IsChecked == true && mFilterEntry.GetFilter().IsEmpty)
                return true;

            return false;
        }

        /// <summary>
        /// Passes null checked paths and an empty selection, meaning no restriction, together with
        /// the contributor from the options dialog; also reachable from the help panel action.
        /// </summary>
        void ProcessAllMerges()
        {
            ProcessMerges(
                new List<string>(),
                null,
                mToolLauncher,
                mMergeDialogParameters.Options.Contributor);
        }

        /// <summary>
        /// Single entry point to the logic object for applying merges; MergeSuccesfullyFinished is
        /// passed as the completion callback.
        /// </summary>
        void ProcessMerges(
            List<string> selectedPaths,
            List<string> checkedPaths,
            IToolLauncher toolLauncher,
            MergeContributorType contributorType)
        {
            mMergeViewLogic.ProcessMerges(
                mWindow.WorkspacePanel.WorkspaceView,
                mSwitcher,
                new PlasticGuiMessage(mWindow),
                selectedPaths,
                checkedPaths,
                contributorType,
                toolLauncher,
                mEnableFiltering,
                null,
                null,
                MergeSuccesfullyFinished);
        }

        /// <summary>
        /// For non-incoming merges the checked state of the pending changes view is reset for items
        /// the merge changed; for incoming merges a workspace-update notification is shown instead.
        /// </summary>
        void MergeSuccesfullyFinished()
        {
            if (!mIsIncomingMerge)
            {
                mPendingChangesViewCheckedStateManager.ResetStateForMergedChanges(
                    MergeDataStoreFactory.BuildChangedItemsMergesFinder(mWkInfo));

                return;
            }

            ShowWindowNotification.ForWorkspaceUpdateCompleted(
                mWindow.WindowNotificationControl);
        }

        /// <summary>
        /// For incoming merges the user's version is diffed against the incoming revision;
        /// otherwise the source and destination revisions of the file conflict are diffed at the
        /// same path.
        /// </summary>
        void DiffSourceWithDestinationForFileConflict(MergeChangeInfo info)
        {
            XDiffLauncher diffLauncher = new XDiffLauncher();

            // The launcher gets an action so a changeset picked from inside the diff opens in a
            // changeset diff window.
            diffLauncher.OpenChangesetAction = BuildOpenChangesetAction();

            if (mIsIncomingMerge)
            {
                DiffOperation.DiffYoursWithIncoming(
                    mWkInfo,
                    info.GetMount(),
                    info.GetRevision(),
                    info.GetPath(),
                    diffLauncher,
                    new ImageDiffLauncher());

                return;
            }

            FileConflict conflict = info.FileConflict;
            MountPointWithPath mount = info.GetMount();
            string cmPath = mount.GetFullCmPath(info.GetPath());

            DiffOperation.DiffRevisions(
                mWkInfo,
                mount.RepSpec,
                conflict.SrcDiff.RevInfo,
                conflict.DstDiff.RevInfo,
                cmPath,
                cmPath,
                false,
                diffLauncher,
                new ImageDiffLauncher());
        }

        /// <summary>
        /// The workspace view is read once when the action is built; the workspace, repository and
        /// updaters are read from fields each time the action runs.
        /// </summary>
        Action<long> BuildOpenChangesetAction()
        {
            WorkspaceView workspaceView = mWindow.WorkspacePanel.WorkspaceView;

            return delegate(long changesetId)
            {
                Views.Diff.DiffWindow.LaunchChangesetDiffs(
                    mWkInfo,
                    mRepSpec,
                    workspaceView,
                    workspaceView,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    workspaceView,
                    changesetId);
            };
        }

        /// <summary>
        /// Directory conflicts may have different source and destination paths, so each side uses
        /// its own full path.
        /// </summary>
        void DiffSourceWithDestinationForDirectoryConflict(MergeChangeInfo info)
        {
            DirectoryConflict directoryConflict = info.DirectoryConflict;
            MountPointWithPath mount = info.GetMount();

            DiffOperation.DiffRevisions(
                mWkInfo,
                mount.RepSpec,
                directoryConflict.SrcDiff.RevInfo,
                directoryConflict.DstDiff.RevInfo,
                mount.GetFullCmPath(directoryConflict.SrcDiff.Path),
                mount.GetFullCmPath(directoryConflict.DstDiff.Path),
                mIsIncomingMerge,
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        /// <summary>
        /// Diffs the destination side against its own base revision.
        /// </summary>
        void DiffDestinationWithAncestorForDirectoryConflict(MergeChangeInfo info)
        {
            DirectoryConflict directoryConflict = info.DirectoryConflict;
            MountPointWithPath mount = info.GetMount();

            DiffOperation.DiffRevisions(
                mWkInfo,
                mount.RepSpec,
                directoryConflict.DstDiff.Base,
                directoryConflict.DstDiff.RevInfo,
                mount.GetFullCmPath(directoryConflict.DstDiff.Path),
                mount.GetFullCmPath(directoryConflict.DstDiff.Path),
                mIsIncomingMerge,
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        /// <summary>
        /// Diffs the source side against its own base revision.
        /// </summary>
        void DiffSourceWithAncestorForDirectoryConflict(MergeChangeInfo info)
        {
            DirectoryConflict directoryConflict = info.DirectoryConflict;
            MountPointWithPath mount = info.GetMount();

            DiffOperation.DiffRevisions(
                mWkInfo,
                mount.RepSpec,
                directoryConflict.SrcDiff.Base,
                directoryConflict.SrcDiff.RevInfo,
                mount.GetFullCmPath(directoryConflict.SrcDiff.Path),
                mount.GetFullCmPath(directoryConflict.SrcDiff.Path),
                mIsIncomingMerge,
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        /// <summary>
        /// Creates the explanation panel the first time it is needed and adds it to mMainPanel next
        /// to the main grid; later calls only show it again.
        /// </summary>
        void OpenMergeExplanationPanel()
        {
            if (mMergeExplanationPanel == null)
            {
                mMergeExplanationPanel = new MergeExplanationPanel(
                    mRestApi,
                    mRepSpec,
                    mWkInfo,
                    mWindow,
                    mSwitcher,
                    mMergeViewLauncher,
                    mMergeController.ExplainMergeData,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows,
                    mMergeRequestWindowLauncher,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceModeNotificationUpdater);
                mMainPanel.Children.Add(mMergeExplanationPanel);
            }

            ShowMergeExplanationPanel();
        }

        /// <summary>
        /// Switches back to pending changes and then disables the merge view; the view does not
        /// dispose itself here.
        /// </summary>
        void CloseView()
        {
            mSwitcher.ShowPendingChanges();
            mSwitcher.DisableMergeView();
        }

        /// <summary>
        /// Shows the resolution panel only when the selection counts as a directory conflicts
        /// selection and the leading conflict is not yet resolved; every other case hides and
        /// disposes it.
        /// </summary>
        void UpdateDirectoryConflictsPanelVisibility(List<MergeChangeInfo> selection)
        {
            if (!MergeViewTreeSelection.IsDirectoryConflictsSelection(selection))
            {
                HideDirectoryConflictsPanel();
                return;
            }

            // The conflict returned here drives the panel; the rest of the selection only
            // contributes to the count of additional conflicts.
            MergeChangeInfo firstDirectoryConflict = MergeViewTreeSelection.GetSingleSelectedMergeChangeInfo(selection);

            if (firstDirectoryConflict.DirectoryConflict.IsResolved())
            {
                HideDirectoryConflictsPanel();
                return;
            }

            ShowDirectoryConflictsPanel(selection, firstDirectoryConflict);
        }

        /// <summary>
        /// Replaces any open panel with a new one for the current selection; only one panel is ever
        /// held in the container.
        /// </summary>
        void ShowDirectoryConflictsPanel(
            List<MergeChangeInfo> selection,
            MergeChangeInfo firstDirectoryConflict)
        {
            // The count minus one is the number of other pending conflicts; example: three
            // unresolved directory conflicts selected gives 2, so the panel can offer to apply its
            // action to those 2 as well.
            DirectoryConflictResolutionPanel newDirectoryConflictResolutionPanel =
                new DirectoryConflictResolutionPanel(
                    firstDirectoryConflict,
                    MergeViewTreeSelection.GetSelectedPendingConflictsCount(selection) - 1,
                    mMergeDialogParameters.CherryPicking,
                    this);

            // The old panel is disposed only after the new one exists, then the reference is
            // swapped.
            if (mCurrentDirectoryConflictResolutionPanel != null)
                mCurrentDirectoryConflictResolutionPanel.Dispose();

            mCurrentDirectoryConflictResolutionPanel = newDirectoryConflictResolutionPanel;

            mDirectoryConflictsContainer.Children.Clear();
            mDirectoryConflictsContainer.Children.Add(newDirectoryConflictResolutionPanel);

            mMainGrid.ShowDirectoryConflictsPanel();
        }

        /// <summary>
        /// Disposes and forgets the current panel so DirectoryConflictResolutionPanel and the
        /// enable/disable callbacks see null afterwards.
        /// </summary>
        void HideDirectoryConflictsPanel()
        {
            if (mCurrentDirectoryConflictResolutionPanel != null)
                mCurrentDirectoryConflictResolutionPanel.Dispose();

            mCurrentDirectoryConflictResolutionPanel = null;

            mDirectoryConflictsContainer.Children.Clear();

            mMainGrid.HideDirectoryConflictsPanel();
        }

        /// <summary>
        /// The header and main grid are hidden so the explanation panel, sharing mMainPanel with
        /// the grid, takes the space.
        /// </summary>
        void ShowMergeExplanationPanel()
        {
            mHeaderPanel.IsVisible = false;
            mMainGrid.IsVisible = false;
            mMergeExplanationPanel.IsVisible = true;
        }

        /// <summary>
        /// Places a new notice panel in row 2 of the container grid, the same row the inline
        /// message label uses.
        /// </summary>
        void ShowMergeAlreadyProcessedMessage()
        {
            mMergeAlreadyProcessedMessagePanel = new MergeAlreadyProcessedMessagePanel(
                mSwitcher);
            Grid.SetRow(mMergeAlreadyProcessedMessagePanel, 2);
            mViewContainerGrid.Children.Add(mMergeAlreadyProcessedMessagePanel);
        }

        /// <summary>
        /// Reverses ShowMergeExplanationPanel; the panel is kept for later reuse.
        /// </summary>
        void HideMergeExplanationPanel()
        {
            mMergeExplanationPanel.IsVisible = false;
            mHeaderPanel.IsVisible = true;
            mMainGrid.IsVisible = true;
        }

        /// <summary>
        /// Called from a row check box and from spacebar toggling: the selection is narrowed around
        /// the clicked node, the new state is applied to the nodes related to the selection, and
        /// the summary and button are refreshed.
        /// </summary>
        internal void OnCheckBoxClicked(IPlasticTreeNode node, bool isChecked)
        {
            mMergeViewTree.Tree.ClearSelectionIfSenderOutside(node);

            // GetRelatedChanges expands the selected nodes against the whole merge tree, so
            // checking one node can change several rows.
            mSelectionActivator.SetCheckBoxStates(
                GetRelatedChanges.ForNodes(
                    mMergeChangesTree,
                    mMergeViewTree.Tree.GetSelectedNodesOfType<IPlasticTreeNode>()),
                isChecked);

            UpdateSummaryPanelAndProcessMergesButton(
                mSummaryPanel,
                mProcessMergesButton,
                mMergeChangesTree,
                mSolvedFileConflicts,
                mIsIncomingMerge,
                mIsMergeTo);
        }

        /// <summary>
        /// Creates the selectable label on first use in row 2 of the container grid and reuses it
        /// afterwards; UpdateData hides it again.
        /// </summary>
        void ShowMessage(string message)
        {
            if (mMessageLabel == null)
            {
                mMessageLabel = TextBoxes.CreateSelectableMultilineLabel();
                mMessageLabel.VerticalAlignment = VerticalAlignment.Center;
                mMessageLabel.Margin = new Thickness(5, 5, 0, 5);
                Grid.SetRow(mMessageLabel, 2);
                mViewContainerGrid.Children.Add(mMessageLabel);
            }

            mMessageLabel.Text = message;
            // The foreground brush is reread from the theme each time so the text matches the
            // theme current when the message is shown.
            mMessageLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextLabelForeground);
            mMessageLabel.IsVisible = true;
        }

        /// <summary>
        /// Uses the first selected node as reference: an unchecked node leads to checking the
        /// selection, while a checked or indeterminate one leads to unchecking it.
        /// </summary>
        void ToggleSelectedMergeChanges()
        {
            if (!mMergeViewTree.HasSelectedRows())
                return;

            IPlasticTreeNode firstSelectedMergeChange = mMergeViewTree.GetAllSelection()[0];

            OnCheckBoxClicked(
                firstSelectedMergeChange,
                CheckableItems.GetIsCheckedValue(firstSelectedMergeChange) == false);
        }

        /// <summary>
        /// Used as the tree's callback when filtering is on; the activator recomputes the "check
        /// all" state itself.
        /// </summary>
        void UpdateCheckUncheckAllState(IEnumerable<IPlasticTreeNode> items)
        {
            mSelectionActivator.UpdateCheckUncheckAllState();
        }

        /// <summary>
        /// Returns null when there is no "check all" box, which is the case whenever filtering is
        /// disabled, so the logic object then gets no checked-path restriction.
        /// </summary>
        static List<string> GetCheckedPaths(
            CheckBox checkAllCheckbox,
            MergeChangesTree mergeChangesTree)
        {
            if (checkAllCheckbox == null)
                return null;

            return mergeChangesTree.GetCheckedPaths();
        }

        /// <summary>
        /// Refills the tree with the new data and the given filter, selecting the first node
        /// accepted by the default selection function, or nothing when no node matches.
        /// </summary>
        static void UpdateMergeChangesTree(
            MergeChangesTree mergeChangesTree,
            Filter currentFilter,
            PlasticTree<MergeChangeInfo> mergeViewTree,
            bool enableFiltering)
        {
            // A null merge tree leaves the displayed rows untouched.
            if (mergeChangesTree == null)
                return;

            IPlasticTreeNode firstItem = mergeViewTree.Tree.GetFirstItemThatMatches(
                MergeTreeDefinition.BuildDefaultSelectionFunction(enableFiltering));

            List<IPlasticTreeNode> newSelection = firstItem != null
                ? new List<IPlasticTreeNode>() { firstItem } : null;

            mergeViewTree.FillItemsAndSelectRows(
                mergeChangesTree, newSelection, currentFilter);
        }

        /// <summary>
        /// Recolors the text of the first cell of a directory-conflicts category row; other
        /// categories and rows without a realized cell are skipped.
        /// </summary>
        static void UpdateDirectoryConflictsCategoryStyle(
            MergeChangesCategory category,
            int categoryIndex,
            PlasticTree<MergeChangeInfo> mergeViewTree)
        {
            if (category.CategoryType != MergeChangesCategory.Type.DirectoryConflicts)
                return;

            Control cell = mergeViewTree.Tree.TryGetCell(0, categoryIndex);

            if (cell == null)
                return;

            // The cell is expected to contain a TextBlock; its foreground comes from the color
            // type computed for that category.
            TextBlock categoryTextBlock = cell.FindDescendantOfType<TextBlock>();

            categoryTextBlock.Foreground = PlasticTableCellBuilder.GetTextBlockForeground(
                PlasticTableCell.StyleType.Normal,
                MergeTreeDefinition.GetDirectoryConflictsCategoryColorType(category));
        }

        /// <summary>
        /// Recolors a file-conflicts category row according to how many of its conflicts the solved
        /// set covers, as MergeTreeDefinition computes it.
        /// </summary>
        static void UpdateFileConflictsCategoryStyle(
            MergeSolvedFileConflicts solvedFileConflicts,
            MergeChangesCategory category,
            int categoryIndex,
            PlasticTree<MergeChangeInfo> mergeViewTree)
        {
            if (category.CategoryType != MergeChangesCategory.Type.FileConflicts)
                return;

            Control cell = mergeViewTree.Tree.TryGetCell(0, categoryIndex);

            if (cell == null)
                return;

            TextBlock categoryTextBlock = cell.FindDescendantOfType<TextBlock>();

            categoryTextBlock.Foreground = PlasticTableCellBuilder.GetTextBlockForeground(
                PlasticTableCell.StyleType.Normal,
                MergeTreeDefinition.GetFileConflictsCategoryColorType(
                    solvedFileConflicts, category));
        }

        /// <summary>
        /// Changes the font weight of a file-conflict row's first cell according to whether the
        /// solved set includes that conflict; categoryIndex here is the row's own index.
        /// </summary>
        static void UpdateFileConflictInfoStyle(
            MergeSolvedFileConflicts solvedFileConflicts,
            MergeChangeInfo mergeChangeInfo,
            int categoryIndex,
            PlasticTree<MergeChangeInfo> mergeViewTree)
        {
            if (mergeChangeInfo.CategoryType != MergeChangesCategory.Type.FileConflicts)
                return;

            Control cell = mergeViewTree.Tree.TryGetCell(0, categoryIndex);

            if (cell == null)
                return;

            TextBlock categoryTextBlock = cell.FindDescendantOfType<TextBlock>();

            categoryTextBlock.FontWeight = PlasticTableCellBuilder.GetTextBlockFontWeight(
                MergeTreeDefinition.GetFileConflictInfoStyleType(
                    solvedFileConflicts, mergeChangeInfo));
        }

        /// <summary>
        /// Packs one conflict with its xlink, the mount it belongs to, the chosen action and the
        /// rename value into the data sent to the logic object.
        /// </summary>
        static void AddConflictResolution(
            MergeChangeInfo conflict,
            DirectoryConflictResolveActions resolveAction,
            string renameValue,
            List<DirectoryConflictResolutionData> conflictResolutions)
        {
            conflictResolutions.Add(new DirectoryConflictResolutionData(
                conflict.DirectoryConflict,
                conflict.Xlink,
                conflict.GetMount().Mount,
                resolveAction,
                renameValue));
        }

        /// <summary>
        /// Shared by every change of data, solved conflicts or check state: it refreshes the
        /// summary and rewrites the main button text.
        /// </summary>
        static void UpdateSummaryPanelAndProcessMergesButton(
            SummaryPanel summaryPanel,
            Button processMergesButton,
            MergeChangesTree mergeChangesTree,
            MergeSolvedFileConflicts solvedFileConflicts,
            bool isIncomingMerge,
            bool isMergeTo)
        {
            summaryPanel.UpdateData(
                mergeChangesTree,
                solvedFileConflicts,
                isIncomingMerge);

            // The text depends on three inputs: whether the tree has file conflicts, whether the
            // merge is incoming and whether it is a merge-to.
            UpdateProcessMergesButtonText(
                processMergesButton,
                MergeViewTexts.GetProcessMergesButtonText(
                    MergeChangesTreeParser.HasFileConflicts(mergeChangesTree), isIncomingMerge, isMergeTo));
        }

        static void UpdateProcessMergesButtonText(
            Button processMergesButton,
            string processMergesButtonText)
        {
            processMergesButton.Content = processMergesButtonText;
        }

        /// <summary>
        /// Maps the actions offered by the help panel to this view's own operations, so help links
        /// can apply merges, open the explanation or close the view.
        /// </summary>
        Dictionary<HelpAction, System.Action> BuildHelpActions()
        {
            return new Dictionary<HelpAction, System.Action>
            {
                { HelpAction.ProcessAllMerges, () => ProcessAllMerges() },
                { HelpAction.ExplainMerge, () => OpenMergeExplanationPanel() },
                { HelpAction.CloseMergeView, () => CloseView() },
            };
        }

        /// <summary>
        /// Creates the tree, its handlers, the grid layout and the progress controls; the header
        /// and title helpers it calls assign the button and label fields as a side effect.
        /// </summary>
        void BuildComponents(
            string wkPath,
            string title,
            IMergeController mergeController,
            bool isIncomingMerge,
            bool isMergeTo,
            bool enableFiltering,
            bool showDiscardChangesButton)
        {
            // BuildItemColumnHeaderPanel runs while these constructor arguments are evaluated,
            // which is what assigns mCheckAllCheckbox before the SelectionActivator below uses it.
            mMergeViewTree = new PlasticTree<MergeChangeInfo>(
                MergeTreeDefinition.BuildColumns(
                    enableFiltering ? BuildItemColumnHeaderPanel() : null),
                MergeTreeDefinition.BuildCellRenderFunction(wkPath, mergeController,
                    enableFiltering
                        ? new CheckablePlasticTableCell<IPlasticTreeNode>.OnCheckBoxClicked(OnCheckBoxClicked)
                        : null),
                MergeTreeDefinition.BuildSearchValueFunction(),
                MergeTreeDefinition.BuildExpandFunction(),
                MergeTreeDefinition.BuildDefaultSelectionFunction(
                    enableFiltering),
                MergeTreeDefinition.BuildDefaultSelectionFunction(
                    enableFiltering),
                new MergeTreeDefinition.EqualityComparer(),
                MergeTreeDefinition.BuildColumnComparers(),
                SelectionType.Multiple,
                PlasticLocalization.GetString(PlasticLocalization.Name.All),
                true,
                "MergeTree",
                new Thickness(0, 1, 0, 0),
                enableFiltering
                    ? new Action<IEnumerable<IPlasticTreeNode>>(UpdateCheckUncheckAllState)
                    : null,
                () => UpdateSummaryPanelAndProcessMergesButton(
                            mSummaryPanel,
                            mProcessMergesButton,
                            mMergeChangesTree,
                            mSolvedFileConflicts,
                            mIsIncomingMerge,
                            mIsMergeTo));

            // All tree handlers go through the exceptions catcher so Dispose can remove exactly
            // these registrations.
            mEventExceptionsCatcher.AddHandler(
                mMergeViewTree.Tree,
                ContextRequestedEvent,
                MergeViewTree_ContextRequested);

            mEventExceptionsCatcher.SetKeyDownEvent(
                mMergeViewTree.Tree,
                MergeViewTree_KeyDown);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mMergeViewTree.Tree.RowSelection,
                TreeSelection_SelectionChanged);

            // The activator links the tree's check boxes with the "check all" box and only exists
            // when filtering is enabled.
            if (enableFiltering)
            {
                mSelectionActivator = new SelectionActivator(
                    mMergeViewTree.Tree,
                    mCheckAllCheckbox,
                    BuildGetNodeNameFunction.ForMergeChangeInfo());
            }

            // Empty holder that ShowDirectoryConflictsPanel fills with at most one resolution
            // panel.
            mDirectoryConflictsContainer = new DockPanel();

            // The overlay covers the tree during progress and is shared by the main grid and the
            // progress controls.
            OverlayProgressControl mergeViewOverlayProgressControl =
                new OverlayProgressControl(mMergeViewTree.Tree);

            mMainGrid = new MergeViewGrid(
                mMergeViewTree.Tree,
                mergeViewOverlayProgressControl,
                mDirectoryConflictsContainer);

            // A plain Panel so the explanation panel added later can occupy the same area as the
            // main grid.
            mMainPanel = new Panel();
            mMainPanel.Children.Add(mMainGrid);

            Panel titlePanel = CreateTitlePanel(title, mMergeViewTree);

            mHeaderPanel = CreateHeaderPanel(showDiscardChangesButton);

            mHelpPanel = HelpPanel.BuildForPlastic(
                ViewType.MergeView,
                BuildHelpActions(),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeHelpLabelText));

            mMergeViewMenu = new MergeViewMenu(
                this,
                isIncomingMerge,
                isMergeTo);

            // Five rows: title, header, a row for the inline message or the already-processed
            // notice, the main panel taking the remaining height, and the help panel.
            mViewContainerGrid = new Grid();
            mViewContainerGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            mViewContainerGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            mViewContainerGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            mViewContainerGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            mViewContainerGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            Grid.SetRow(titlePanel, 0);
            Grid.SetRow(mHeaderPanel, 1);
            Grid.SetRow(mMainPanel, 3);
            Grid.SetRow(mHelpPanel, 4);

            mViewContainerGrid.Children.Add(titlePanel);
            mViewContainerGrid.Children.Add(mHeaderPanel);
            mViewContainerGrid.Children.Add(mMainPanel);
            mViewContainerGrid.Children.Add(mHelpPanel);

            MainView = mViewContainerGrid;

            // These buttons are handed to the progress controls; the cancel button and the
            // explanation toggle are not in the list, and the cancel button is driven by
            // ShowCancelButton and HideCancelButton instead.
            List<Control> progressControlButtonList = new List<Control>
            {
                mProcessMergesButton,
                mMergeOptionsButton,
                mCloseViewButton,
                mHelpButton
            };

            if (mDiscardChangesButton != null)
                progressControlButtonList.Add(mDiscardChangesButton);

            // Created here so the constructor can pass it to MergeViewLogic right after this
            // method returns.
            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar,
                mergeViewOverlayProgressControl,
                progressControlButtonList.ToArray());
        }

        /// <summary>
        /// Stacks the buttons row and the summary between separators; mSummaryPanel is assigned
        /// here, so it exists before any UpdateData call.
        /// </summary>
        Panel CreateHeaderPanel(bool showDiscardChangesButton)
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Vertical;

            mSummaryPanel = new SummaryPanel();

            result.Children.Add(CreateButtonsPanel(showDiscardChangesButton));
            result.Children.Add(Separators.CreateHorizontalSeparator());
            result.Children.Add(mSummaryPanel);
            result.Children.Add(Separators.CreateHorizontalSeparator());

            return result;
        }

        /// <summary>
        /// Docks the main button, the optional discard button and the cancel button in that order.
        /// </summary>
        Panel CreateButtonsPanel(bool showDiscardChangesButton)
        {
            DockPanel result = new DockPanel();
            result.Margin = new Thickness(5);

            mProcessMergesButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ApplySelectedMergesButton));
            mProcessMergesButton.Margin = new Thickness(0, 0, 5, 0);
            mEventExceptionsCatcher.SetClickEvent(mProcessMergesButton, ProcessMergesButton_Click);

            mCancelMergesButton = Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CancelMerge));

            // The cancel button starts hidden and disabled until the logic object calls
            // ShowCancelButton during a merge.
            mCancelMergesButton.IsEnabled = false;
            mCancelMergesButton.IsVisible = false;

            mEventExceptionsCatcher.SetClickEvent(mCancelMergesButton, CancelMergesButton_Click);

            // mDiscardChangesButton stays null unless requested, which is why Dispose and
            // BuildComponents check it.
            if (showDiscardChangesButton)
            {
                mDiscardChangesButton = Buttons.CreateButton(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.DiscardChanges));
                mDiscardChangesButton.Margin = new Thickness(0, 0, 5, 0);

                mEventExceptionsCatcher.SetClickEvent(mDiscardChangesButton, DiscardChangesButton_Click);
            }

            List<Control> dockButtons = new List<Control>();
            dockButtons.Add(mProcessMergesButton);
            if (showDiscardChangesButton)
                dockButtons.Add(mDiscardChangesButton);
            dockButtons.Add(mCancelMergesButton);

            result.AddChildren(
                null,
                dockButtons.ToArray());

            return result;
        }

        /// <summary>
        /// Builds the bold selectable title and the right-hand controls: explanation toggle,
        /// options, filter box, help and close.
        /// </summary>
        Panel CreateTitlePanel(string text, IFilterableTable filterableTable)
        {
            DockPanel result = new DockPanel();

            mTitleLabel = TextBoxes.CreateSelectableLabel();
            mTitleLabel.FontWeight = FontWeight.Bold;
            mTitleLabel.VerticalContentAlignment = VerticalAlignment.Center;
            mTitleLabel.Margin = new Thickness(10, 5);
            mTitleLabel.Text = text;
            TextBoxes.AddH5Class(mTitleLabel);

            mMergeExplanationToggleButton = Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ExplainMerge));
            mMergeExplanationToggleButton.Margin = new Thickness(0, 0, 5, 0);
            // Hidden until UpdateData finds explain-merge data for a non-incoming merge.
            mMergeExplanationToggleButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(mMergeExplanationToggleButton, MergeExplanationToggleButton_Click);

            mMergeOptionsButton = Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.ShowMergeOptionsCaption));
            mEventExceptionsCatcher.SetClickEvent(mMergeOptionsButton, MergeOptionsButton_Click);

            // The filter box drives the given table, which is the merge tree passed in by
            // BuildComponents.
            mFilterEntry = new FilterEntry(filterableTable, this);
            mFilterEntry.Margin = new Thickness(0, 5, 0, 5);

            mHelpButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.StatusHelp),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpLabelText),
                18.0);
            mEventExceptionsCatcher.SetClickEvent(mHelpButton, HelpButton_Click);

            mCloseViewButton = Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.GridRowDelete),
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseViewTooltip));
            mCloseViewButton.Margin = new Thickness(5);
            mEventExceptionsCatcher.SetClickEvent(mCloseViewButton, CloseViewButton_Click);

            Panel container = Separators.CreateHorizontalSeparator();

            result.AddChildren(
                null,
                new Control[] { mTitleLabel },
                null,
                new Control[] { mMergeExplanationToggleButton, mMergeOptionsButton, mFilterEntry, mHelpButton, mCloseViewButton },
                new Control[] { container });

            return result;
        }

        /// <summary>
        /// Column header with a three-state "check all" box, only built when filtering is enabled.
        /// </summary>
        StackPanel BuildItemColumnHeaderPanel()
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;

            // Three states let the box show checked, unchecked or mixed; ShouldProcessAllMerges
            // only treats the fully checked state as "apply all".
            mCheckAllCheckbox = Checkboxes.CreateThreeStateCheckBox(string.Empty);
            mCheckAllCheckbox.Classes.Add("embeddedInControl");
            mEventExceptionsCatcher.SetClickEvent(mCheckAllCheckbox, CheckClearAll_Click);

            TextBlock itemColumn = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.All));
            itemColumn.VerticalAlignment = VerticalAlignment.Center;

            result.Children.Add(mCheckAllCheckbox);
            result.Children.Add(itemColumn);

            return result;
        }

        /// <summary>
        /// Null until the first UpdateData; handlers that need it return early or pass it along
        /// unchecked.
        /// </summary>
        MergeChangesTree mMergeChangesTree;
        MergeSolvedFileConflicts mSolvedFileConflicts;
        /// <summary>
        /// Not readonly because UpdateData replaces the constructor's value with the one the logic
        /// object reports.
        /// </summary>
        bool mIsMergeTo;

        /// <summary>
        /// Null when filtering is disabled; GetCheckedPaths uses that null to mean "no checked-path
        /// restriction".
        /// </summary>
        CheckBox mCheckAllCheckbox;
        Button mProcessMergesButton;
        Button mMergeOptionsButton;
        /// <summary>
        /// Null unless the view was built with showDiscardChangesButton.
        /// </summary>
        Button mDiscardChangesButton;
        Button mCancelMergesButton;
        Button mCloseViewButton;
        Button mMergeExplanationToggleButton;
        Button mHelpButton;
        FilterEntry mFilterEntry;
        /// <summary>
        /// Created each time the already-processed message is shown and disposed in Dispose.
        /// </summary>
        MergeAlreadyProcessedMessagePanel mMergeAlreadyProcessedMessagePanel;
        SummaryPanel mSummaryPanel;
        /// <summary>
        /// Created lazily by ShowMessage.
        /// </summary>
        TextBox mMessageLabel;

        PlasticTree<MergeChangeInfo> mMergeViewTree;
        MergeViewMenu mMergeViewMenu;

        MergeExplanationPanel mMergeExplanationPanel;
        Panel mMainPanel;
        Panel mHeaderPanel;
        DockPanel mDirectoryConflictsContainer;

        MergeViewGrid mMainGrid;

        HelpPanel mHelpPanel;

        /// <summary>
        /// The only resolution panel currently shown, or null when hidden; replaced and disposed on
        /// each selection change.
        /// </summary>
        DirectoryConflictResolutionPanel mCurrentDirectoryConflictResolutionPanel;
        IProgressControls mProgressControls;

        /// <summary>
        /// Null when filtering is disabled, like the "check all" box it works with.
        /// </summary>
        SelectionActivator mSelectionActivator;

        Grid mViewContainerGrid;

        TextBox mTitleLabel;

        /// <summary>
        /// Same instance shared with the controller and edited in place by the options dialog.
        /// </summary>
        readonly MergeDialogParameters mMergeDialogParameters;
        readonly MergeViewLogic mMergeViewLogic;

        readonly bool mIsIncomingMerge;

        readonly NotifyStatusBar mNotifyStatusBar;

        readonly IViewSwitcher mSwitcher;
        readonly PlasticWindow mWindow;
        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly IPlasticWebRestApi mRestApi;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly ObjectInfo mObjectInfo;
        readonly IToolLauncher mToolLauncher;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;
        readonly MergeRequestWindowLauncher mMergeRequestWindowLauncher;
        readonly PendingChangesUpdater mPendingChangesUpdater;
        readonly IncomingChangesUpdater mIncomingChangesUpdater;
        readonly ShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly IMergeController mMergeController;
        readonly PendingChangesViewCheckedStateManager mPendingChangesViewCheckedStateManager;
        readonly IResolveChangeset mResolveChangeset = new ResolveChangeset();
        /// <summary>
        /// Every click, key, selection and context handler is attached through this object so
        /// Dispose can detach the same registrations.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        /// <summary>
        /// Fixed at construction from IMergeController.IsShelvesetMerge(); it decides whether check
        /// boxes and checked-path filtering exist at all.
        /// </summary>
        readonly bool mEnableFiltering;
    }
}
