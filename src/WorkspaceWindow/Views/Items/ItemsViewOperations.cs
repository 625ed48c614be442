/*
 * Implements the actions behind the workspace items tree menus. Each action reads the current
 * selection from the items view and passes it to a static operation class or a dialog, together
 * with the shared updaters, progress controls and workspace info held in fields. The actions that
 * open a dialog are async void and catch every exception, sending it to ExceptionsHandler, because
 * no caller awaits them. Copying links resolves the working branch and changeset on a thread pool
 * thread, then posts the clipboard write back to the UI dispatcher. Cut and ClearCut change the
 * cut set kept by MoveOperation, which a later Paste consumes, and then redraw the item icons.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Avalonia.Controls;
using Avalonia.VisualTree;
using ImagesAvalonia.ImageDiff;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.FsNodeReaders;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.Client.BaseCommands.XLinkCmdImpl;

using AppUiFramework;
using AppUiFramework.Help;
using AppUiFramework.Threading;
using PlasticAvalonia.Diff;
using static PlasticAvalonia.Preferences.PreferencesWindow;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.Items;
using PlasticAvalonia.WorkspaceWindow.Security;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.Items.AddOperation;
using PlasticGui.WorkspaceWindow.Items.LockRules;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.Help;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items
{
    /// <summary>
    /// One object serves all four menu interfaces, so the items menu, the filter patterns menu, the
    /// external tools menu and the open menu all act on the same items view selection and the same
    /// injected collaborators.
    /// </summary>
    internal class ItemsViewOperations :
        IItemsViewMenuOperations,
        IFilesFilterPatternsMenuOperations,
        IExternalToolsMenuOperations,
        IOpenMenuOperations
    {
        /// <summary>
        /// Stores the references it is given without checking them for null. A missing collaborator
        /// therefore goes unnoticed until an action that uses it, or forwards it, actually runs.
        /// </summary>
        internal ItemsViewOperations(
            IPlasticWebRestApi restApi,
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            PlasticWindow plasticWindow,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            ItemsView itemsView,
            LockStatusCache lockStatusCache,
            IProgressControls progressControls,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            INewChangesInWk newChangesInWk,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            IUpdatePendingChanges updatePendingChanges,
            HelpPanel helpPanel,
            PlasticAvalonia.Ui.NotifyStatusBar notifyStatusBar,
            Action checkoutOperationEnd,
            IWindowHandler preferencesWindowHandler)
        {
            mRestApi = restApi;
            mGlobalConfig = globalConfig;
            mWkInfo = wkInfo;
            mPlasticWindow = plasticWindow;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            mItemsView = itemsView;
            mLockStatusCache = lockStatusCache;
            mProgressControls = progressControls;
            mGuiHelpEvents = guiHelpEvents;
            mOpenedCodeReviewWindows = openedCodeReviewWindows;
            mNewChangesInWk = newChangesInWk;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
            mUpdatePendingChanges = updatePendingChanges;
            mHelpPanel = helpPanel;
            mNotifyStatusBar = notifyStatusBar;
            mCheckoutOperationEnd = checkoutOperationEnd;
            mPreferencesWindowHandler = preferencesWindowHandler;
        }

        /// <summary>
        /// The items view owns the selection; this class keeps no copy of it, so every call
        /// reflects the selection at that moment.
        /// </summary>
        public SelectedPathsGroupInfo GetSelectedPathsGroupInfo()
        {
            return mItemsView.GetSelectedPathsGroupInfo();
        }

        public void Open()
        {
            OpenOperation.Open(
                mItemsView.GetSelectedPaths());
        }

        /// <summary>
        /// The method is async void, so an exception escaping the await would have no caller to
        /// receive it; the try/catch routes every failure to ExceptionsHandler instead.
        /// </summary>
        public async void OpenWith()
        {
            try
            {
                string selectedPath = await FileSystemOperation.GetExePath(
                    mPlasticWindow,
                    null,
                    "",
                    false);
                // When the picker returns no executable, the action ends without opening anything.
                if (selectedPath == null)
                    return;
                OpenOperation.OpenWith(
                    selectedPath,
                    mItemsView.GetSelectedPaths());
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Unlike OpenWith, this variant asks no questions: the executable and its argument string
        /// come from the caller and are passed through unchanged.
        /// </summary>
        public void OpenWithCustom(string exePath, string args)
        {
            OpenOperation.OpenWith(
                exePath, mItemsView.GetSelectedPaths(), args);
        }

        /// <summary>
        /// Makes one OpenInExplorer call per selected path, so selecting three items makes three
        /// calls.
        /// </summary>
        public void OpenInExplorer()
        {
            foreach (string selectedPath in mItemsView.GetSelectedPaths())
                FileSystemOperation.OpenInExplorer(selectedPath);
        }

        public void DiffWithPrevious()
        {
            // New diff launchers are created for each call, so no launcher state carries over from
            // one diff to the next.
            DiffOperation.DiffWithPrevious(
                mItemsView.GetSelectedDiffInfoForDiffWithPrevious(),
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        /// <summary>
        /// Add and AddRecursive differ only in the boolean that follows the selected paths: false
        /// here, true in AddRecursive. A new ShowDynamicPendingChangesView is built on every call
        /// from the same set of fields.
        /// </summary>
        public void Add()
        {
            AddOperation.Run(
                mWkInfo,
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                mProgressControls,
                mItemsView, new ShowDynamicPendingChangesView(
                    mWkInfo,
                    mPlasticWindow,
                    mSwitcher,
                    mMergeViewLauncher,
                    mItemsView,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows,
                    mNewChangesInWk,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceModeNotificationUpdater,
                    mUpdatePendingChanges,
                    mHelpPanel,
                    mNotifyStatusBar,
                    mPreferencesWindowHandler),
                mItemsView.GetSelectedPaths(true),
                false,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                null);
        }

        /// <summary>
        /// Same call as Add, except that the flag after the selected paths is true.
        /// </summary>
        public void AddRecursive()
        {
            AddOperation.Run(
                mWkInfo,
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                mProgressControls,
                mItemsView, new ShowDynamicPendingChangesView(
                    mWkInfo,
                    mPlasticWindow,
                    mSwitcher,
                    mMergeViewLauncher,
                    mItemsView,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows,
                    mNewChangesInWk,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceModeNotificationUpdater,
                    mUpdatePendingChanges,
                    mHelpPanel,
                    mNotifyStatusBar,
                    mPreferencesWindowHandler),
                mItemsView.GetSelectedPaths(true),
                true,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                null);
        }

        /// <summary>
        /// The pending changes view must be shown first, because CheckChanges is then called on
        /// that returned view to check the selected items there. Swapping the two steps would leave
        /// nothing to call it on.
        /// </summary>
        public void Checkin()
        {
            PendingChangesView pendingChangesView =
                DynamicViewHandler.ShowDynamicPendingChangesView(
                    mWkInfo,
                    mPlasticWindow,
                    mSwitcher,
                    mMergeViewLauncher,
                    mItemsView,
                    "ItemsSplitView",
                    true,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows,
                    mNewChangesInWk,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceModeNotificationUpdater,
                    mUpdatePendingChanges,
                    mHelpPanel,
                    mNotifyStatusBar,
                    mPreferencesWindowHandler);

            pendingChangesView.CheckChanges(mItemsView.GetSelectedPaths());
        }

        public void Checkout()
        {
            // Records the checkout help event with local time before the checkout starts.
            mGuiHelpEvents.AddGuiEvent("items-checkout", DateTime.Now);

            // Passes mCheckoutOperationEnd to the operation; Checkout is the only action that uses
            // it.
            CheckoutOperation.Checkout(
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                mItemsView,
                mProgressControls,
                mItemsView.GetSelectedPaths(),
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mCheckoutOperationEnd,
                mWkInfo);
        }

        /// <summary>
        /// Works on only the first selected path. With an empty selection, GetSelectedPath yields
        /// null and that null is passed on as it is.
        /// </summary>
        public void LockAndCheckout()
        {
            CheckoutOperation.AddLockRuleAndCheckout(
                mWkInfo,
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                mItemsView,
                mProgressControls,
                new GetLockRuleDataDialog(mPlasticWindow),
                new PlasticGuiMessage(mPlasticWindow),
                GetSelectedPath(),
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater);
        }

        public void UndoCheckout()
        {
            UndoCheckoutOperation.Run(
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                mItemsView,
                mProgressControls,
                mItemsView.GetSelectedPaths(),
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                null);
        }

        /// <summary>
        /// ChangeRevisionTypeToBin and ChangeRevisionTypeToText differ only in the EnumRevisionType
        /// they pass for the selected paths.
        /// </summary>
        public void ChangeRevisionTypeToBin()
        {
            ChangeRevisionTypeOperation.Run(
                mWkInfo,
                mItemsView,
                mProgressControls,
                EnumRevisionType.enBinaryFile,
                mItemsView.GetSelectedPaths());
        }

        public void ChangeRevisionTypeToText()
        {
            ChangeRevisionTypeOperation.Run(
                mWkInfo,
                mItemsView,
                mProgressControls,
                EnumRevisionType.enTextFile,
                mItemsView.GetSelectedPaths());
        }

        public void CopyFilePath(bool relativePath)
        {
            // If the window has no clipboard, the null-conditional call skips the copy. The
            // returned task is not awaited. mWkInfo.ClientPath is the base the operation receives
            // alongside the relativePath flag.
            mPlasticWindow.Clipboard?.SetTextAsync(
                GetFilePathList.FromSelectedPaths(
                    mItemsView.GetSelectedPaths(),
                    relativePath,
                    mWkInfo.ClientPath));
        }

        public void CopyLink(CopyLinkMode mode)
        {
            List<string> selectedPaths = mItemsView.GetSelectedPaths();
            // The repository spec is read from the selection before the empty check, and the
            // closure below reuses it for every path.
            RepositorySpec repSpec = mItemsView.GetSelectedRepositorySpec();

            // Returns before tracking, so an empty selection sends no feature-use event and starts
            // no background work.
            if (selectedPaths.Count == 0)
                return;

            TrackFeatureUseEvent.For(repSpec, GetFeatureNameFromMode(mode));

            var builder = new System.Text.StringBuilder();

            // The server lookups run on a thread pool thread. The captured selectedPaths list and
            // repSpec are the values read before the work was queued.
            PlasticThreadPool.Run(o =>
            {
                // The working branch and changeset are fetched once for the whole batch, not once
                // per path, and every link is built from the same pair.
                BranchInfo workingBranchInfo = Plastic.API.GetWorkingBranch(mWkInfo);
                long? workingChangesetId = Plastic.API.GetWorkingChangeset(
                    repSpec, mWkInfo);

                foreach (string selectedPath in selectedPaths)
                {
                    string plasticLink = GetFilePlasticLinkForMode(
                        mode,
                        repSpec,
                        mWkInfo,
                        selectedPath,
                        workingBranchInfo,
                        workingChangesetId);

                    // A null link, for example AtWorkingBranch with no working branch, is skipped.
                    // If every path is skipped, the clipboard receives an empty string.
                    if (plasticLink == null)
                        continue;

                    // Each link ends with a line break. For three paths in AtWorkingChangeset mode
                    // with changeset 42, the clipboard gets three lines, each built with "42".
                    builder.AppendLine(plasticLink);
                }

                // The clipboard is written on the UI thread through Post, after the loop has
                // finished filling the builder, so the builder is never read while it is still
                // being appended to.
                PlasticDispatcher.Post(() =>
                {
                    mPlasticWindow.Clipboard?.SetTextAsync(builder.ToString());
                });
            });
        }

        /// <summary>
        /// Marks the selection as cut in MoveOperation, then redraws only the item icon column of
        /// rows the tree has realized so that the cut state shows.
        /// </summary>
        public void Cut()
        {
            MoveOperation.Cut(mItemsView.GetSelectedPaths());
            RedrawColumnInRealizedRows.ForItemIcon(
                mItemsView.Tree,
                mLockStatusCache,
                mWkInfo);
        }

        /// <summary>
        /// Internal and not required by the menu interfaces; it empties the cut set and redraws the
        /// same icon column so that the cut marks disappear.
        /// </summary>
        internal void ClearCut()
        {
            MoveOperation.ClearCut();
            RedrawColumnInRealizedRows.ForItemIcon(
                mItemsView.Tree,
                mLockStatusCache,
                mWkInfo);
        }

        /// <summary>
        /// The source paths are not passed here; they are the ones the earlier Cut handed to
        /// MoveOperation. Only the destination comes from the current selection.
        /// </summary>
        public void Paste()
        {
            string destinationPath = mItemsView.GetDestinationPath();

            // A null or empty destination ends Paste without touching the cut set.
            if (string.IsNullOrEmpty(destinationPath))
                return;

            MoveOperation.Paste(
                mWkInfo,
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                mItemsView,
                mProgressControls,
                destinationPath,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater);
        }

        public async void Rename()
        {
            try
            {
                string selectedPath =
                    mItemsView.GetSelectedPathToRename(
                        out bool isDirectory,
                        out bool isControlled);

                // A null or empty path means nothing renameable is selected, so no dialog opens.
                if (string.IsNullOrEmpty(selectedPath))
                    return;

                // GetWorkspaceItemDirectory returns the parent directory and fills currentName
                // through the ref argument; the dialog needs both values.
                string currentName = null;
                string parentDirectory = WorkspacePath.GetWorkspaceItemDirectory(
                    selectedPath,
                    null,
                    ref currentName);

                string newName = await NewNameDialog.NewNameAsync(
                    mPlasticWindow,
                    parentDirectory,
                    currentName,
                    false,
                    isDirectory);

                // The metafile setting is read when the rename runs, not when this object is
                // built, so a preference change applies to the next rename.
                bool handleMetaFiles =
                    PlasticGuiConfig.Get().Configuration.HandleMetaFiles;

                RenameOperation.Rename(
                    mWkInfo,
                    mPlasticWindow.WorkspacePanel.WorkspaceView,
                    mItemsView,
                    mProgressControls,
                    isControlled,
                    isDirectory,
                    selectedPath,
                    newName,
                    handleMetaFiles,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public void Delete()
        {
            // GetSelectedPathsToDelete splits the selection into private paths to delete, private
            // files to undo and controlled paths. A false result ends the action before anything
            // is computed or deleted.
            if (!mItemsView.GetSelectedPathsToDelete(
                out List<string> privatePathsToDelete,
                out List<string> privateFilesToUndo,
                out List<string> controlledPathsToCheckedin))
                return;

            // The path of an unselected sibling or parent is taken before the delete runs, while
            // the tree still holds the selected nodes. It is then passed to the operation as a
            // one-item list.
            string unselectedItemPosition = mItemsView.ExpandedTree.GetFullPath(
                ItemsSelection.FindUnselectedSibilingOrParent(mItemsView.Tree));

            DeleteOperation.Delete(
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                mItemsView,
                mProgressControls,
                mWkInfo,
                privatePathsToDelete,
                privateFilesToUndo,
                controlledPathsToCheckedin,
                new List<string> { unselectedItemPosition },
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                null);
        }

        public async void NewFile()
        {
            try
            {
                // The first selected path is used as the parent directory; with an empty selection
                // it is null.
                string parentDirectory = GetSelectedPath();
                // Proposes a free name in that directory, starting from the localized new text
                // file name. The false flag marks a file, and NewDirectory passes true.
                string availableName = PlasticGui.WorkspaceWindow.Items.NewOperation.GetAvailableName(parentDirectory,
                    PlasticLocalization.GetString(PlasticLocalization.Name.NewTextFile),
                    false);

                // Passes true as the fourth argument where Rename passes false, and false as
                // isDirectory because the new item is a file.
                string newPath = await NewNameDialog.NewNameAsync(
                    mPlasticWindow,
                    parentDirectory,
                    availableName,
                    true,
                    false);

                PlasticGui.WorkspaceWindow.Items.NewOperation.NewFile(
                    mPlasticWindow.WorkspacePanel.WorkspaceView,
                    mItemsView,
                    newPath,
                    mPendingChangesUpdater);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public async void NewDirectory()
        {
            try
            {
                string parentDirectory = GetSelectedPath();

                // Same flow as NewFile, but with the localized new directory name, true as the
                // directory flag for the available name, and true as isDirectory in the dialog.
                string availableName = PlasticGui.WorkspaceWindow.Items.NewOperation.GetAvailableName(
                    parentDirectory,
                    PlasticLocalization.GetString(PlasticLocalization.Name.NewDirectory),
                    true);

                string newPath = await NewNameDialog.NewNameAsync(
                    mPlasticWindow,
                    parentDirectory,
                    availableName,
                    true,
                    true);

                PlasticGui.WorkspaceWindow.Items.NewOperation.NewDirectory(
                    mPlasticWindow.WorkspacePanel.WorkspaceView,
                    mItemsView,
                    newPath,
                    mPendingChangesUpdater);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public async void CreateXlink()
        {
            try
            {
                // The xlink is created under the first selected path, using the repository spec of
                // the current selection as its source.
                string xlinkParentPath = GetSelectedPath();
                RepositorySpec sourceRepSpec = mItemsView.GetSelectedRepositorySpec();

                XlinkParams xlinkParams = await CreateXlinkDialog.CreateXlinkAsync(
                     mRestApi,
                     mWkInfo,
                     sourceRepSpec,
                     xlinkParentPath,
                     mPlasticWindow,
                     mGuiHelpEvents);

                // A null result from the dialog ends the action without creating anything.
                if (xlinkParams == null)
                    return;

                XlinkOperations.CreateXlink(
                    mPlasticWindow.WorkspacePanel.WorkspaceView,
                    mItemsView,
                    xlinkParams,
                    mPendingChangesUpdater);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public async void EditXlink()
        {
            try
            {
                // The out path is discarded here; the target directory is worked out below from
                // the node and the first selected path.
                WorkspaceTreeNode node = mItemsView.GetSelectedControlled(
                    out string _);
                if (node == null)
                    return;

                // When the parent node has an empty name it counts as the root, and the workspace
                // client path is used. Otherwise the directory of the first selected path is used;
                // for a selected "/ws/src/lib" that is "/ws/src".
                string xlinkParentPath = IsRootNode(node.Parent) ?
                    mWkInfo.ClientPath : Path.GetDirectoryName(GetSelectedPath());

                // The repository spec comes from the parent node, not from the xlink node, and the
                // current xlink read from the node fills in the dialog.
                XlinkParams xlinkParams = await CreateXlinkDialog.EditXlinkAsync(
                    mRestApi,
                    mWkInfo,
                    node.Parent.RepSpec,
                    xlinkParentPath,
                    XlinkWorkspaceTreeNode.GetXlink(node),
                    mPlasticWindow,
                    mGuiHelpEvents);

                if (xlinkParams == null)
                    return;

                XlinkOperations.EditXlink(
                    mPlasticWindow.WorkspacePanel.WorkspaceView,
                    mItemsView,
                    xlinkParams,
                    mPendingChangesUpdater);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        public void ShowHistory()
        {
            WorkspaceTreeNode selectedNode = mItemsView.GetSelectedControlled(
                out string selectedPath);

            // Only controlled items have history, so an uncontrolled or empty selection does
            // nothing.
            if (selectedNode == null)
                return;

            // The workspace root comes back as an empty path, and the history view receives "/"
            // for it instead.
            if (selectedPath == string.Empty)
                selectedPath = "/";

            // The workspace view fills three separate parameters of the history view.
            DynamicViewHandler.ShowHistoryDynamicView(
                mWkInfo,
                selectedNode.RepSpec,
                mPlasticWindow,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                mItemsView,
                selectedNode.RevInfo,
                selectedNode.Name,
                selectedPath,
                mNotifyStatusBar);
        }

        public void ShowAnnotate()
        {
            WorkspaceTreeNode selectedNode = mItemsView.GetSelectedControlled(
                out string selectedPath);

            if (selectedNode == null)
                return;

            // The item is checked before any view opens. An empty string is passed where a path
            // could go, and the extension is taken from the node name, so "a.png" gives ".png".
            bool bCanBeAnnotated = AnnotateItemCheck.CanBeAnnotated(
                mGlobalConfig,
                mWkInfo,
                string.Empty,
                selectedNode.Name,
                Path.GetExtension(selectedNode.Name),
                selectedNode.RevInfo);

            if (!bCanBeAnnotated)
            {
                // Shows the alert and stops, so no annotate view opens for an item that cannot be
                // annotated.
                AnnotateItemCheck.ShowCantAnnotateAlert();
                return;
            }

            DynamicViewHandler.ShowAnnotateDynamicView(
                mWkInfo,
                selectedNode.RepSpec,
                mPlasticWindow,
                mItemsView,
                "ItemsSplitView",
                selectedNode.RevInfo,
                selectedPath,
                mNotifyStatusBar,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                mPlasticWindow.WorkspacePanel.WorkspaceView);
        }

        public void ViewPathPermissions()
        {
            WorkspaceTreeNode selectedNode = mItemsView.GetSelectedControlled(
                out string selectedPath);

            if (selectedNode == null)
                return;

            // The selected workspace path is converted with WorkspacePath.ToCMFormat before the
            // permissions dialog receives it.
            PermissionsDialog.ShowPathPermissions(
                mWkInfo,
                selectedNode.RepSpec,
                WorkspacePath.ToCMFormat(selectedPath),
                mGuiHelpEvents,
                mPlasticWindow,
                new PlasticGuiMessage(mPlasticWindow));
        }

        public void AddFilesFilterPatterns(
            FilterTypes type,
            FilterActions action,
            FilterOperationType operation)
        {
            // Builds rules from every selected path relative to the workspace client path, using
            // the requested action and operation.
            string[] rules = FilterRulesGenerator.GenerateRules(
                GetSelectedPaths(),
                mWkInfo.ClientPath,
                action,
                operation);

            // The confirmation dialog may offer removing rules only when rules are being added.
            bool bCanRemove = operation == FilterOperationType.Add;

            FilterRulesConfirmationData confirmationData =
                FilterRulesConfirmationDialog.AskForConfirmation(
                    mPlasticWindow,
                    rules,
                    bCanRemove,
                    true);

            // The confirmation data is forwarded as returned, and
            // AddFilesFilterPatternsOperation.Run receives it without any check here.
            AddFilesFilterPatternsOperation.Run(
                mWkInfo,
                mPlasticWindow.WorkspacePanel.WorkspaceView,
                type,
                operation,
                confirmationData,
                mPendingChangesUpdater);
        }

        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool)
        {
            List<string> selectedPaths = GetSelectedPaths();
            List<RepositorySpec> repositorySpecs = mItemsView.GetSelectedRepositorySpecs();

            // The path list and the repository spec list are read by the same index, so the spec
            // at position i belongs to path i.
            for (int i = 0; i < selectedPaths.Count; i++)
            {
                // A selected item without a repository spec is given an empty string instead of
                // null.
                string repositorySpec = repositorySpecs[i] != null
                    ? repositorySpecs[i].ToString() : string.Empty;

                // The first failed run stops the loop. With three paths where the second fails,
                // the third is never launched.
                if (!LaunchExternalToolOperation.Run(
                    tool,
                    selectedPaths[i], repositorySpec, mWkInfo.ClientPath))
                    return;
            }
        }

        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            // External tools offered from this menu are the ones that target items.
            return ExternalTool.ExternalToolTarget.Items;
        }

        /// <summary>
        /// Returns the first selected path, or null for an empty selection. Callers such as NewFile
        /// and LockAndCheckout pass that null on.
        /// </summary>
        string GetSelectedPath()
        {
            List<string> selectedPaths = GetSelectedPaths();
            if (selectedPaths.Count == 0)
                return null;
            return selectedPaths[0];
        }

        List<string> GetSelectedPaths()
        {
            return mItemsView.GetSelectedPaths();
        }

        bool IsRootNode(WorkspaceTreeNode node)
        {
            // A node with a null or empty name is treated as the workspace root.
            return string.IsNullOrEmpty(node.Name);
        }

        /// <summary>
        /// A static method that builds one link per path. It returns null when the mode needs a
        /// working branch or changeset that could not be resolved, or when the mode is not
        /// recognized.
        /// </summary>
        static string GetFilePlasticLinkForMode(
            CopyLinkMode mode,
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            string selectedPath,
            BranchInfo workingBranchInfo,
            long? workingChangesetId)
        {
            switch (mode)
            {
                case CopyLinkMode.FromSelectedView:
                    return GetFilePlasticLink.FromPath(
                        wkInfo.ClientPath,
                        repSpec,
                        selectedPath);
                case CopyLinkMode.AtWorkingBranch:
                    return workingBranchInfo == null ? null :
                        GetFilePlasticLink.FromPathOnBranch(
                            wkInfo.ClientPath,
                            repSpec,
                            workingBranchInfo.Name,
                            selectedPath);
                case CopyLinkMode.AtWorkingChangeset:
                    // The changeset id is formatted as a decimal string, so 42 becomes "42".
                    return workingChangesetId == null ? null :
                        GetFilePlasticLink.FromPathOnChangeset(
                            wkInfo.ClientPath,
                            repSpec,
                            workingChangesetId.Value.ToString(),
                            selectedPath);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps each copy-link mode to the fixed feature name sent to TrackFeatureUseEvent. An
        /// unrecognized mode yields an empty name.
        /// </summary>
        string GetFeatureNameFromMode(CopyLinkMode mode)
        {
            switch (mode)
            {
                case CopyLinkMode.FromSelectedView:
                    return "copy file plastic link";
                case CopyLinkMode.AtWorkingBranch:
                    return "copy file plastic link on branch";
                case CopyLinkMode.AtWorkingChangeset:
                    return "copy file plastic link on changeset";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// These references are shared by all actions and never reassigned. Several, such as
        /// mSwitcher and mHelpPanel, are used only to forward to pending changes view construction.
        /// </summary>
        readonly PlasticWindow mPlasticWindow;
        readonly IViewSwitcher mSwitcher;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly ItemsView mItemsView;
        readonly IProgressControls mProgressControls;

        /// <summary>
        /// mGlobalConfig is used only by the annotate check.
        /// </summary>
        readonly IGlobalConfig mGlobalConfig;
        readonly WorkspaceInfo mWkInfo;

        readonly GuiHelpEvents mGuiHelpEvents;
        readonly HelpPanel mHelpPanel;

        readonly INewChangesInWk mNewChangesInWk;
        readonly PendingChangesUpdater mPendingChangesUpdater;
        readonly IncomingChangesUpdater mIncomingChangesUpdater;
        readonly ShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly IUpdatePendingChanges mUpdatePendingChanges;
        /// <summary>
        /// Used only by Cut and ClearCut when they redraw the item icons.
        /// </summary>
        readonly LockStatusCache mLockStatusCache;

        readonly OpenedCodeReviewWindows mOpenedCodeReviewWindows;

        /// <summary>
        /// Used only by the create and edit xlink dialogs.
        /// </summary>
        readonly IPlasticWebRestApi mRestApi;

        readonly PlasticAvalonia.Ui.NotifyStatusBar mNotifyStatusBar;
        readonly Action mCheckoutOperationEnd;
        readonly IWindowHandler mPreferencesWindowHandler;
    }
}
