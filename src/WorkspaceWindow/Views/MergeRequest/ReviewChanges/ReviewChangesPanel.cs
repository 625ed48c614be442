/*
 * Builds and runs a code review screen: a files tree on top, a diff viewer with a comments column
 * beside it, a revision navigation strip, a summary area, and a find-in-files results row that
 * starts hidden. The constructor stores its collaborators and hooks the key handler. It then
 * builds the layout through BuildComponents, CreateCodeReviewPanel and
 * CreateDiffReviewCommentsPanel, and starts loading differences: a branch review refreshes the
 * branch panel, while a changeset review fills data directly. Child controls call back through the
 * many interfaces the class implements. Diff results arrive in IShowDiffs.For, and once the viewer
 * has set its difference info, IRunAfterSetDifferencesInfo.Run applies any pending scroll,
 * highlight and comment action.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;

using AppUiFramework;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using Codice.Client.BaseCommands.Differences;
using Codice.Client.Commands;
using static Codice.Client.Common.GuiMessage;
using Codice.CM.Client.Differences.CodeReview;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.Client.Common;
using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.Diff.Annotate;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Diff.Type;
using PlasticGui.WorkspaceWindow.FindInFiles;
using PlasticGui.WorkspaceWindow.FindInFiles.GetFiles;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Summary;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Type;
using static PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Navigate;
using XDiffGui;

using DiffAvalonia.CodeReview;
using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.FindInFiles;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Comments;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Summary;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;
using ImagesAvalonia.ItemPreview.Factories;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges
{
    /// <summary>
    /// The class passes itself as the listener for many of these interfaces. It goes to the files
    /// panel, the diff viewer, the comments view, the summary panel, the find results panel,
    /// Navigate and the revision operations, so those controls drive selection, saving,
    /// find-in-files and diff display through this class.
    /// </summary>
    internal class ReviewChangesPanel : Panel,
        IDelayedSelectionDidChangeListener,
        IBeforeSelectionChangeListener,
        IAfterSaveChangesListener,
        DiffNewerRevisionsInBranchPanelOperations.IViewRevision,
        ChangeCommentTypePanelLogic.IChangeCodeReviewIconType,
        ICodeReviewWindow,
        IBeforeShowDiffs,
        IShowDiffs,
        ISelectedDiffViewEntryProvider,
        IFindInFilesListener,
        IGetDiffViewEntries,
        IRunAfterSetDifferencesInfo,
        PropertiesHeaderTitlePanel.ILaunchDiffs
    {
        /// <summary>
        /// These accessors return components that the constructor assigns once, through the out
        /// parameters of BuildComponents.
        /// </summary>
        internal FindInFilesResultsPanel FindInFilesResultsPanel { get { return mFindInFilesResultsPanel; } }
        internal IReviewChangesPanelOperations ReviewChangesPanelOperations { get { return mReviewChangesPanelOperations; } }

        internal ReviewCommentsContentView ReviewCommentsContentView { get { return mReviewCommentsContentView; } }
        internal SummaryContentPanel SummaryContentView { get { return mSummaryContentView; } }
        internal INavigate Navigate { get { return mNavigate; } }
        internal DiffViewer DiffViewer { get { return mDiffViewer; } }

        internal UpdateReviewComments UpdateReviewComments { get { return mUpdateReviewComments; } }
        internal FilesPanel FilesPanel { get { return mFilesPanel; } }

        internal ReviewChangesPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RepObjectInfo repObjectInfo,
            BranchResolver brResolver,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            Window parent,
            CodeReviewState codeReviewState,
            IGetDifferences getDifferences,
            IProgressControls progressControls,
            IReviewChangesPanelOperations reviewChangesPanelOperations,
            ICodeReviewIconsBarListener codeReviewIconsBarListener,
            IReviewCommentOperations reviewCommentOperations,
            IUpdateReviewCommentsOperations updateReviewCommentsOperations,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IDataProvider usersProvider,
            StatusPanel statusPanel)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mParent = parent;
            mReviewChangesPanelOperations = reviewChangesPanelOperations;
            mCodeReviewState = codeReviewState;
            mProgressControls = progressControls;
            mRefreshView = refreshView;
            mRegisterDiffWindows = registerDiffWindows;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;
            // The handler is registered through the exceptions catcher, and Dispose unregisters
            // the same method, so both calls must name MergeRequestWindow_KeyDown.
            mEventExceptionsCatcher.SetKeyDownEvent(this, MergeRequestWindow_KeyDown);

            // This object keeps the entry whose comments are current and one pending action, which
            // Run executes after the viewer has set the differences info.
            mUpdateReviewComments = new UpdateReviewComments(updateReviewCommentsOperations);

            // Any reviewed object that is not a ChangesetInfo counts as a branch review. This must
            // be set before BuildComponents, because CreateCodeReviewPanel reads the field when it
            // constructs Navigate. It also decides how diffs load here and in Update, and whether
            // IShowDiffs.For passes metadata to the branch panel.
            mIsBranchReview = !(repObjectInfo is ChangesetInfo);

            // The components come back as out parameters so that the readonly fields can be
            // assigned directly, which C# allows only inside the constructor.
            BuildComponents(
                wkInfo,
                repSpec,
                repObjectInfo,
                brResolver,
                codeReviewState,
                notifyStatusBar,
                overlappedView,
                parent,
                refreshView,
                registerDiffWindows,
                getDifferences,
                progressControls,
                codeReviewIconsBarListener,
                reviewCommentOperations,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                usersProvider,
                statusPanel,
                out mFindResultsSplitterRow,
                out mFindResultsRow,
                out mFindResultsSplitter,
                out mFindInFilesResultsPanel,
                out mRevisionNavigationRow,
                out mRevisionNavigationContainer,
                out mFilesPanel,
                out mDiffNewerRevisionsInBranchPanel,
                out mDiffViewLogic,
                out mNavigate,
                out mSummaryContentView,
                out mDiffViewer,
                out mScrollAndHighlight,
                out mReviewCommentsContentView);

            // This must follow BuildComponents, because the comments view is created there.
            mReviewChangesPanelOperations.SetCommentsView(mReviewCommentsContentView.ReviewCommentsView);

            // The differences logic is built only after the layout exists, since it needs the
            // files tree, the three files panel buttons, the filter entry and the viewer.
            mDifferencesLogic = DifferencesLogic.BuildForCodeReview(
                wkInfo,
                progressControls,
                "pending to integrate diff from code review",
                mFilesPanel.DiffTreeView,
                mDiffViewer,
                mFilesPanel.SkipMergeTrackingButton,
                mFilesPanel.PendingToIntegrateButton,
                mFilesPanel.FindInFilesButton,
                mFilesPanel.FilterEntry);

            // For a branch review, the branch panel is refreshed with a null descriptor, because
            // nothing is selected yet. The summary callbacks run before and after the branch diffs
            // are calculated. A changeset review fills its data at once, with a null third
            // argument.
            if (mIsBranchReview)
                mFilesPanel.ReviewBranchPanel.Refresh(
                    null,
                    mFilesPanel.IsEntireBranchModeSelected(),
                    mSummaryContentView.OnBeforeBranchDiffsCalculated,
                    mSummaryContentView.OnAfterBranchDiffsCalculated);
            else
                mDifferencesLogic.FillData(repSpec, repObjectInfo, null, getDifferences);
        }

        internal void ShowNoComments()
        {
            mReviewCommentsContentView.ShowNoReviewComments();
        }

        internal void ShowNoCommentsForFile()
        {
            mReviewCommentsContentView.ShowNoReviewCommentsForSelectedFile();
        }

        internal void ShowNoCommentsToShow()
        {
            mReviewCommentsContentView.ShowNoReviewCommentsToShow();
        }

        internal void ShowNoCommentsSupported(string reason)
        {
            mReviewCommentsContentView.ShowNoReviewCommentsSupported(reason);
        }

        /// <summary>
        /// The comments for one line are shown in the comments column, together with the server of
        /// the reviewed repository and the given comment id and SEID.
        /// </summary>
        internal void ShowLineComments(
            int line,
            long commentId,
            List<CodeReviewCommentIndented> comments,
            SEID currentSEID)
        {
            mReviewCommentsContentView.ShowReviewComments(
                mRepSpec.Server,
                line,
                commentId,
                comments,
                currentSEID);
        }

        internal void UpdateCurrentLineComments(List<CodeReviewCommentIndented> comments)
        {
            mReviewCommentsContentView.ReviewCommentsView.UpdateComments(
                mRepSpec.Server,
                comments);
        }

        /// <summary>
        /// Like the other icon methods, this does nothing when GetIconsBar returns null. The icons
        /// go to whichever bar GetIconsBar picks for the selected entry.
        /// </summary>
        internal void ShowIcons(LineIndexedCodeReviewIcons icons)
        {
            CodeReviewIconsBar iconsBar = GetIconsBar(GetCurrentDiffEntry());

            if (iconsBar == null)
                return;

            iconsBar.Logic.SetIcons(icons);
        }

        internal void SetIconAsSelected(int line)
        {
            CodeReviewIconsBar iconsBar = GetIconsBar(GetCurrentDiffEntry());

            if (iconsBar == null)
                return;

            iconsBar.Logic.SetCommentAsSelected(line);
        }

        internal void SelectComment(int line, long commentId)
        {
            CodeReviewIconsBar iconsBar = GetIconsBar(GetCurrentDiffEntry());

            if (iconsBar == null)
                return;

            iconsBar.Logic.SelectComment(line, commentId);
        }

        internal void CleanIcons()
        {
            CodeReviewIconsBar iconsBar = GetIconsBar(GetCurrentDiffEntry());

            if (iconsBar == null)
                return;

            iconsBar.Logic.CleanIcons();
        }

        internal void ShowCommentSummary(CommentSummaryData data)
        {
            mSummaryContentView.ShowCommentSummary(data, mIsBranchReview);
        }

        /// <summary>
        /// A null status leaves the files panel untouched. The int is cast to byte and then to
        /// CodeReviewStatus, so a value of 3, for example, becomes the enum member whose value is
        /// 3.
        /// </summary>
        internal void SetReviewStatus(int? reviewStatusId)
        {
            if (!reviewStatusId.HasValue)
                return;

            mFilesPanel.SetReviewStatus((CodeReviewStatus)(byte)reviewStatusId.Value);
        }

        /// <summary>
        /// The comments view sets cancel, for example when the user chooses to keep editing an
        /// unsaved comment.
        /// </summary>
        internal void HandleUnsavedComment(out bool cancel)
        {
            mReviewCommentsContentView.ReviewCommentsView.HandleUnsavedComment(out cancel);
        }

        internal void ShowIconsBar()
        {
            CodeReviewIconsBar iconsBar = GetIconsBar(GetCurrentDiffEntry());

            if (iconsBar == null)
                return;

            iconsBar.IsVisible = true;
        }

        internal void HideIconsBar()
        {
            CodeReviewIconsBar iconsBar = GetIconsBar(GetCurrentDiffEntry());

            if (iconsBar == null)
                return;

            iconsBar.IsVisible = false;
        }

        /// <summary>
        /// This is a plain internal method rather than IDisposable, so the owner must call it. It
        /// releases the files panel, the key handler, the viewer, the comments view, the summary,
        /// the find-in-files operation and panel, the revision panel and finally the differences
        /// logic.
        /// </summary>
        internal void Dispose()
        {
            mFilesPanel.Dispose();

            mEventExceptionsCatcher.UnsetKeyDownEvent(this, MergeRequestWindow_KeyDown);

            mDiffViewer.Dispose();
            mReviewCommentsContentView.Dispose();
            mSummaryContentView.Dispose();

            mFindInFilesOperation.Dispose();
            mFindInFilesResultsPanel.Dispose();

            mDiffNewerRevisionsInBranchPanel.Dispose();
            mDifferencesLogic.Dispose();
        }

        /// <summary>
        /// Saving and the unsaved-changes check both go only to the diff viewer. Unsaved comments
        /// are handled separately, in HandleUnsavedComment.
        /// </summary>
        internal void SaveChanges()
        {
            mDiffViewer.SaveChanges();
        }

        internal bool HasUnsavedChanges()
        {
            return mDiffViewer.HasUnsavedChanges();
        }

        internal void SelectCommentOnTextBoxAtLine(DiffViewEntry entry, int line, long commentId)
        {
            // Another file's comments are read once its diff shows; the comment is opened then.
            if (entry != mUpdateReviewComments.CurrentEntry)
            {
                mUpdateReviewComments.SetCurrentEntry(entry);
                mUpdateReviewComments.SetUpdateReviewCommentsAction(new UpdateReviewComments.UpdateReviewCommentsAction(
                    mDiffViewer, entry, line, commentId, ScrollMergeRequestWindowDiffViewer.EntryType.Right));
            }

            // The view also scrolls the right-hand side to the line right away. This is what moves
            // it when the entry was already the current one and no new pending action was stored.
            ScrollMergeRequestWindowDiffViewer.ToEntryLine(
                mDiffViewer, entry, line, ScrollMergeRequestWindowDiffViewer.EntryType.Right);

            // The comment is selected in the icons bar of the given entry, not the selected one.
            // The method stops if that bar is null.
            CodeReviewIconsBar iconsBar = GetIconsBar(entry);

            if (iconsBar == null)
                return;

            iconsBar.Logic.SelectComment(line, commentId);
        }

        /// <summary>
        /// The newly selected entry is recorded before the diff view logic reacts. The revision
        /// navigation strip is hidden on every selection change, so it stays visible only until the
        /// next one.
        /// </summary>
        void IDelayedSelectionDidChangeListener.OnDelayedSelectionDidChange()
        {
            mUpdateReviewComments.SetCurrentEntry(GetCurrentDiffEntry());

            HideRevisionNavigation();

            mDiffViewLogic.OnDelayedSelectionDidChange();
        }

        /// <summary>
        /// Unsaved edits in the diff viewer can veto a change of selection in the tree.
        /// </summary>
        void IBeforeSelectionChangeListener.OnBeforeSelectionChange(out bool cancel)
        {
            DiffUnsavedChangesHandler.HandleUnsavedChanges(mDiffViewer, out cancel);
        }

        /// <summary>
        /// After a file is saved, the tree and viewer are refreshed through the shared diff window
        /// helper.
        /// </summary>
        void IAfterSaveChangesListener.AfterSaveChanges(string file)
        {
            DiffWindowOperations.AfterSaveChanges(
                file, mFilesPanel.DiffTreeView, mDiffViewer);
        }

        /// <summary>
        /// A right-side action with the comment id is stored before ShowDiff, so Run can scroll to
        /// the comment once the diff is ready. For single-contributor entries,
        /// SelectCommentOnTextBoxAtLine is also called right away. Other entries rely only on the
        /// stored action.
        /// </summary>
        void DiffNewerRevisionsInBranchPanelOperations.IViewRevision.ViewRevisionWithComments(
            DiffViewEntry entry,
            int line,
            long commentId)
        {
            mUpdateReviewComments.SetUpdateReviewCommentsAction(new UpdateReviewComments.UpdateReviewCommentsAction(
                mDiffViewer,
                entry,
                line,
                commentId,
                ScrollMergeRequestWindowDiffViewer.EntryType.Right));

            mDiffViewLogic.ShowDiff(entry);

            if (!entry.IsSingleContributor())
                return;

            SelectCommentOnTextBoxAtLine(entry, line, commentId);
        }

        /// <summary>
        /// This works like ViewRevisionWithComments but targets the left side and passes -1 instead
        /// of a comment id. Nothing is selected right away.
        /// </summary>
        void DiffNewerRevisionsInBranchPanelOperations.IViewRevision.DiffWithHead(
            DiffViewEntry entry,
            int line)
        {
            mUpdateReviewComments.SetUpdateReviewCommentsAction(new UpdateReviewComments.UpdateReviewCommentsAction(
                mDiffViewer,
                entry,
                line,
                -1,
                ScrollMergeRequestWindowDiffViewer.EntryType.Left));

            mDiffViewLogic.ShowDiff(entry);
        }

        /// <summary>
        /// The same stored action is used as in DiffWithHead, but it scrolls the right side.
        /// </summary>
        void DiffNewerRevisionsInBranchPanelOperations.IViewRevision.ViewHead(
            DiffViewEntry entry,
            int line)
        {
            mUpdateReviewComments.SetUpdateReviewCommentsAction(new UpdateReviewComments.UpdateReviewCommentsAction(
                mDiffViewer,
                entry,
                line,
                -1,
                ScrollMergeRequestWindowDiffViewer.EntryType.Right));

            mDiffViewLogic.ShowDiff(entry);
        }

        void ICodeReviewWindow.SelectCommentOnTextBoxAtLine(DiffViewEntry entry, int line, long commentId)
        {
            SelectCommentOnTextBoxAtLine(entry, line, commentId);
        }

        /// <summary>
        /// Whether a refresh is needed for this repository and working branch is decided entirely
        /// by the operations object.
        /// </summary>
        internal bool NeedsToBeUpdated(RepositorySpec repSpec, long workingBrId)
        {
            return mReviewChangesPanelOperations.NeedsToBeUpdated(repSpec, workingBrId);
        }

        /// <summary>
        /// For a branch review, the cached branch diffs are cleared and the branch panel is
        /// refreshed. The refresh passes a descriptor of the currently selected entry, so the same
        /// file can be selected again afterwards. A changeset review reloads nothing here. Comments
        /// are reloaded only when areChangeRequestsApplied is true.
        /// </summary>
        internal void Update(bool areChangeRequestsApplied)
        {
            if (mIsBranchReview)
            {
                // Clear cache to ensure that we're computing a new list of branch diffs
                mDifferencesLogic.ClearBranchDiffsToIntegrate();

                mFilesPanel.ReviewBranchPanel.Refresh(
                    CodeReviewDiffSelection.GetSelectedEntryDescriptor(
                        GetCurrentDiffEntry()),
                    mFilesPanel.IsEntireBranchModeSelected(),
                    mSummaryContentView.OnBeforeBranchDiffsCalculated,
                    mSummaryContentView.OnAfterBranchDiffsCalculated);
            }

            if (!areChangeRequestsApplied)
                return;

            mReviewChangesPanelOperations.LoadComments();
        }

        /// <summary>
        /// The icon type on one line of the selected entry's bar is changed, and nothing happens
        /// when there is no bar.
        /// </summary>
        void ChangeCommentTypePanelLogic.IChangeCodeReviewIconType.Change(
            int line, CodeReviewIconType type)
        {
            CodeReviewIconsBar iconsBar = GetIconsBar(GetCurrentDiffEntry());

            if (iconsBar == null)
                return;

            iconsBar.Logic.ChangeIconType(line, type);
        }

        /// <summary>
        /// The Auto height lets the row size itself to the strip. HideRevisionNavigation shrinks
        /// the row again.
        /// </summary>
        void ICodeReviewWindow.ShowRevisionNavigation()
        {
            mRevisionNavigationRow.Height = new GridLength(1, GridUnitType.Auto);
            mRevisionNavigationContainer.IsVisible = true;
        }

        void ICodeReviewWindow.DisableAutomaticOutliningOnce()
        {
        }

        /// <summary>
        /// Unsaved diff edits are checked first. If the user cancels there, the unsaved comment
        /// check is skipped and true is returned. Otherwise the result is the comment view's
        /// decision.
        /// </summary>
        bool IBeforeShowDiffs.IsCanceledByUnsavedChanges()
        {
            DiffUnsavedChangesHandler.HandleUnsavedChanges(mDiffViewer, out bool cancel);

            if (cancel)
                return true;

            mReviewCommentsContentView.ReviewCommentsView.HandleUnsavedComment(out cancel);

            return cancel;
        }

        /// <summary>
        /// The progress controls show the localized computing-diff message until
        /// HideWaitingAnimation is called.
        /// </summary>
        void IShowDiffs.ShowWaitingAnimation()
        {
            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.ComputingDiff));
        }

        void IShowDiffs.HideWaitingAnimation()
        {
            mProgressControls.HideProgress();
        }

        /// <summary>
        /// The current changeset id is recorded from the metadata before the diffs are filled. The
        /// FillDiffs flag is true exactly when the code review state then reports -1 as its current
        /// changeset id. When selectItem is true, SelectItem runs after the diffs are filled and
        /// afterUpdateDiffs is not called at all.
        /// </summary>
        void IShowDiffs.For(
            ShowDiffsData showDiffsData,
            DiffViewEntryDescriptor selectedItem,
            bool selectItem,
            System.Action afterUpdateDiffs)
        {
            mCodeReviewState.SetCurrentChangesetId(showDiffsData.Metadata.RepObject);

            if (mIsBranchReview)
                mFilesPanel.ReviewBranchPanel.SetMetadata(showDiffsData.Metadata);

            mDifferencesLogic.FillDiffs(
                showDiffsData.Metadata.RepSpec,
                showDiffsData.Metadata.RepObject,
                showDiffsData.Diffs,
                showDiffsData.BranchResolver,
                mCodeReviewState.CurrentChangesetId == -1,
                selectItem ? () => SelectItem(
                    showDiffsData.Diffs, selectedItem) : afterUpdateDiffs);
        }

        DiffViewEntry ISelectedDiffViewEntryProvider.GetSelectedDiffViewEntry()
        {
            return GetCurrentDiffEntry();
        }

        /// <summary>
        /// An empty list is returned until some set of diffs has been shown. After that, each shown
        /// diff is cast to DiffViewEntry.
        /// </summary>
        List<DiffViewEntry> IGetDiffViewEntries.GetAllEntries()
        {
            if (mDifferencesLogic.ShownDiffsSet == null)
                return new List<DiffViewEntry>();

            return mDifferencesLogic.ShownDiffsSet.Cast<DiffViewEntry>().ToList();
        }

        /// <summary>
        /// Only the diffs currently in the tree are mapped to cached entries, so a tree filter
        /// narrows this list.
        /// </summary>
        List<DiffViewEntry> IGetDiffViewEntries.GetVisibleEntries()
        {
            return mDiffViewer.GetCachedDiffViewEntries(mFilesPanel.DiffTreeView.GetDiffs());
        }

        DiffViewEntry IGetDiffViewEntries.GetCurrentEntry()
        {
            return GetCurrentDiffEntry();
        }

        void IFindInFilesListener.OnFindInFilesButton()
        {
            OnFindInFilesButton();
        }

        /// <summary>
        /// FindInFilesLogic writes the results row height back into the field, so the next launch
        /// reopens the panel at the height it had when closed.
        /// </summary>
        void IFindInFilesListener.OnCloseResultsPanel()
        {
            FindInFilesLogic.CloseFindInFiles(
                mFindInFilesOperation,
                mFindInFilesResultsPanel,
                mFindResultsRow,
                mFindResultsSplitter,
                mFindResultsSplitterRow,
                out mFindInFilesResultsRowHeight);
        }

        /// <summary>
        /// A match on the From side targets the left view, and every other match targets the right.
        /// Both targets are stored before GoToEntry, so they can be applied at once or later by
        /// Run.
        /// </summary>
        void IFindInFilesListener.OnSelectSearchResult(FindInFileResult findResult)
        {
            ScrollMergeRequestWindowDiffViewer.EntryType viewType =
                findResult.Type == FindResultType.From ?
                    ScrollMergeRequestWindowDiffViewer.EntryType.Left :
                    ScrollMergeRequestWindowDiffViewer.EntryType.Right;

            mScrollAndHighlight.SetScrollTarget(findResult.Entry, findResult.Match.Line, viewType);
            mScrollAndHighlight.SetHighlightTarget(
                findResult.Entry,
                findResult.Match.Line,
                findResult.Match.StartColumn,
                findResult.Match.EndColumn,
                viewType);

            GoToEntry(findResult.Entry);
        }

        /// <summary>
        /// The work is posted at Render priority instead of running inline, so it happens after the
        /// current dispatcher work. The scroll and highlight targets are applied before the pending
        /// comment action runs.
        /// </summary>
        void IRunAfterSetDifferencesInfo.Run()
        {
            PlasticDispatcher.Post(() =>
                {
                    mScrollAndHighlight.ApplyScrollAndHighlightTargets();
                    mUpdateReviewComments.RunAction();
                },
               DispatcherPriority.Render);
        }

        /// <summary>
        /// Both launch methods open a separate diff window that shares this panel's workspace,
        /// repository and updaters. Only the branch or changeset differs between them.
        /// </summary>
        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchBranchDiffs(BranchInfo branchInfo)
        {
            DiffWindow.LaunchBranchDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                branchInfo);
        }

        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchChangesetDiffs(long changesetId)
        {
            DiffWindow.LaunchChangesetDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                changesetId);
        }

        /// <summary>
        /// When no diff matches the descriptor, nothing is selected. Otherwise the cached viewer
        /// entry for the diff's mount and diff is selected.
        /// </summary>
        void SelectItem(List<ClientDiff> diffs, DiffViewEntryDescriptor selectedItem)
        {
            ClientDiff diffToSelect = CodeReviewDiffSelection.FindChangeToSelect(diffs, selectedItem);

            if (diffToSelect == null)
                return;

            ((IDiffViewLogic)mDiffViewLogic).SelectDiffViewEntry(
                mDiffViewer.GetCachedDiffViewEntry(diffToSelect.Mount.Mount, diffToSelect.Diff));
        }

        /// <summary>
        /// If the entry is not on screen, it is only selected, and the stored targets wait for Run
        /// once its diff info is set. If it is already shown, the targets are applied at once.
        /// </summary>
        void GoToEntry(DiffViewEntry entry)
        {
            if (!IsCurrentlyShownEntry(entry))
            {
                SelectEntry(entry);
                return;
            }

            mScrollAndHighlight.ApplyScrollAndHighlightTargets();
        }

        /// <summary>
        /// The entry may be hidden by the tree filter. When the first attempt finds no node, the
        /// filter is cleared immediately and the selection is tried once more. The result of that
        /// second attempt is not checked.
        /// </summary>
        void SelectEntry(DiffViewEntry entry)
        {
            DiffViewEntryDescriptor itemToSelect =
                DiffViewEntryUtils.GetItemDescriptorFromEntry(entry);

            IPlasticTreeNode node = DiffTreeSelection.SelectEntry(
                mFilesPanel.DiffTreeView.DiffTree.Tree,
                itemToSelect);

            if (node != null)
                return;

            mFilesPanel.FilterEntry.ClearFilterAndApplyImmediately();

            DiffTreeSelection.SelectEntry(
                mFilesPanel.DiffTreeView.DiffTree.Tree,
                itemToSelect);
        }

        /// <summary>
        /// The button and the keyboard shortcut launch find-in-files with the same arguments,
        /// including the remembered results row height.
        /// </summary>
        void OnFindInFilesButton()
        {
            FindInFilesLogic.LaunchFindInFiles(
                mParent,
                mFindInFilesOperation,
                this,
                mDiffViewer.DiffViewManager,
                mWkInfo,
                mFindInFilesResultsPanel,
                mFindResultsRow,
                mFindResultsSplitter,
                mFindResultsSplitterRow,
                mFindInFilesResultsRowHeight);
        }

        /// <summary>
        /// Entries are compared by Path, not by reference. With no current entry the result is
        /// false, which makes GoToEntry select the entry.
        /// </summary>
        bool IsCurrentlyShownEntry(DiffViewEntry diffViewEntry)
        {
            DiffViewEntry currentEntry = GetCurrentDiffEntry();

            if (currentEntry == null)
                return false;

            return currentEntry.Path == diffViewEntry.Path;
        }

        /// <summary>
        /// The event is marked handled only when the find-in-files shortcut matches, and all other
        /// keys pass through.
        /// </summary>
        void MergeRequestWindow_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (GetPlasticShortcut.ForFindInFiles().Matches(keyEvent))
            {
                keyEvent.Handled = true;

                FindInFilesLogic.LaunchFindInFiles(
                    mParent,
                    mFindInFilesOperation,
                    this,
                    mDiffViewer.DiffViewManager,
                    mWkInfo,
                    mFindInFilesResultsPanel,
                    mFindResultsRow,
                    mFindResultsSplitter,
                    mFindResultsSplitterRow,
                    mFindInFilesResultsRowHeight);
            }
        }

        /// <summary>
        /// The container is hidden first, and then the row is animated down to its minimum.
        /// </summary>
        void HideRevisionNavigation()
        {
            mRevisionNavigationContainer.IsVisible = false;
            ControlAnimation.ForGrid.MinimizeRow(
                mRevisionNavigationRow, this, null, null);
        }

        /// <summary>
        /// This can return null, and IsCurrentlyShownEntry checks for that case.
        /// </summary>
        DiffViewEntry GetCurrentDiffEntry()
        {
            return SelectedDiffViewEntry.GetSingle(
                mFilesPanel.DiffTreeView,
                mDiffViewer);
        }

        /// <summary>
        /// Entries that GetDiffViewerType classes as content, given the preview generator, use the
        /// content control's icons bar. All others use the diff control's bar.
        /// </summary>
        CodeReviewIconsBar GetIconsBar(DiffViewEntry entry)
        {
            if (GetDiffViewerType.IsContentType(
                    entry,
                    PreviewGeneratorFactory.Get()))
                return mDiffViewer.ContentControl.CodeReviewIconsBar;

            return mDiffViewer.DiffControl.CodeReviewIconsBar;
        }

        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RepObjectInfo reviewedObject,
            BranchResolver brResolver,
            CodeReviewState codeReviewState,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            Window parent,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IGetDifferences getDifferences,
            IProgressControls progressControls,
            ICodeReviewIconsBarListener codeReviewIconsBarListener,
            IReviewCommentOperations reviewCommentOperations,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IDataProvider usersProvider,
            StatusPanel statusPanel,
            out RowDefinition findResultsSplitterRow,
            out RowDefinition findResultsRow,
            out GridSplitter findResultsSplitter,
            out FindInFilesResultsPanel findInFilesResultsPanel,
            out RowDefinition revisionNavigationRow,
            out Panel revisionNavigationContainer,
            out FilesPanel filesPanel,
            out DiffNewerRevisionsInBranchPanel diffNewerRevisionsInBranchPanel,
            out DiffViewLogic diffViewLogic,
            out INavigate navigate,
            out SummaryContentPanel summaryContentView,
            out DiffViewer diffViewer,
            out ScrollAndHighlightInDiffViewer scrollAndHighlight,
            out ReviewCommentsContentView reviewCommentsContentView)
        {
            // Five rows are laid out: files header, splitter, diff and comments, find splitter,
            // and find results. The header is 0.42 star and the diff row keeps the default weight
            // of 1 star, so the header gets 0.42 / 1.42, about 30 percent, of the free height.
            // Each has a minimum of 150.
            Grid contentArea = new Grid();
            RowDefinition header = new RowDefinition();
            RowDefinition headerSplitter = new RowDefinition();
            RowDefinition diffAndComments = new RowDefinition();

            findResultsSplitterRow = new RowDefinition();
            findResultsRow = new RowDefinition();

            header.Height = new GridLength(HEADER_FILES_HEIGHT_PERCENT, GridUnitType.Star);
            header.MinHeight = 150;
            headerSplitter.Height = GridLength.Auto;
            diffAndComments.MinHeight = 150;

            // Both find-in-files rows start at zero height. FindInFilesLogic resizes them when the
            // panel opens or closes.
            findResultsSplitterRow.Height = new GridLength(0);
            findResultsRow.MinHeight = 0;
            findResultsRow.Height = new GridLength(0);

            contentArea.RowDefinitions.Add(header);
            contentArea.RowDefinitions.Add(headerSplitter);
            contentArea.RowDefinitions.Add(diffAndComments);
            contentArea.RowDefinitions.Add(findResultsSplitterRow);
            contentArea.RowDefinitions.Add(findResultsRow);

            // This panel is passed as several of the files panel's listener arguments, so tree and
            // toolbar events come back here.
            filesPanel = new FilesPanel(
                wkInfo,
                repSpec,
                reviewedObject,
                notifyStatusBar,
                overlappedView,
                statusPanel,
                parent,
                progressControls,
                this,
                workspaceWindow,
                this,
                this,
                getDifferences,
                this,
                this,
                refreshView,
                registerDiffWindows,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                this);

            GridSplitter splitter = ControlBuilder.Splitters.CreateHorizontalSplitter();

            // The annotate loader is built from the reviewed object, so annotations follow the
            // same branch or changeset.
            Panel diffAndCommentsPanel = CreateCodeReviewPanel(
                wkInfo,
                repSpec,
                brResolver,
                filesPanel,
                codeReviewState,
                parent,
                BuildDiffAnnotateLoader.FromObjectInfo(
                    repSpec,
                    reviewedObject),
                codeReviewIconsBarListener,
                reviewCommentOperations,
                usersProvider,
                out revisionNavigationRow,
                out revisionNavigationContainer,
                out diffNewerRevisionsInBranchPanel,
                out diffViewLogic,
                out navigate,
                out summaryContentView,
                out diffViewer,
                out scrollAndHighlight,
                out reviewCommentsContentView);

            // The find splitter and results panel start hidden. Clipping keeps the results inside
            // their row while the row height is small.
            findResultsSplitter = ControlBuilder.Splitters.CreateHorizontalSplitter();
            findResultsSplitter.IsVisible = false;

            findInFilesResultsPanel = new FindInFilesResultsPanel(this);
            findInFilesResultsPanel.IsVisible = false;
            findInFilesResultsPanel.ClipToBounds = true;

            // These row indices must match the order in which the RowDefinitions were added above.
            Grid.SetRow(filesPanel, 0);
            Grid.SetRow(splitter, 1);
            Grid.SetRow(diffAndCommentsPanel, 2);
            Grid.SetRow(findResultsSplitter, 3);
            Grid.SetRow(findInFilesResultsPanel, 4);

            contentArea.Children.Add(filesPanel);
            contentArea.Children.Add(splitter);
            contentArea.Children.Add(diffAndCommentsPanel);
            contentArea.Children.Add(findResultsSplitter);
            contentArea.Children.Add(findInFilesResultsPanel);

            Children.Add(contentArea);
        }

        Panel CreateCodeReviewPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchResolver brResolver,
            FilesPanel filesPanel,
            CodeReviewState codeReviewState,
            Window parent,
            IDiffAnnotateLoader<DiffAnnotation> annotateLoader,
            ICodeReviewIconsBarListener codeReviewIconsBarListener,
            IReviewCommentOperations reviewCommentOperations,
            IDataProvider usersProvider,
            out RowDefinition revisionNavigationRow,
            out Panel revisionNavigationContainer,
            out DiffNewerRevisionsInBranchPanel diffNewerRevisionsInBranchPanel,
            out DiffViewLogic diffViewLogic,
            out INavigate navigate,
            out SummaryContentPanel summaryContentView,
            out DiffViewer diffViewer,
            out ScrollAndHighlightInDiffViewer scrollAndHighlight,
            out ReviewCommentsContentView reviewCommentsContentView)
        {
            // The revision strip's row starts at zero pixels, so the strip stays invisible until
            // ShowRevisionNavigation sets it to Auto.
            Grid contentArea = new Grid();
            revisionNavigationRow = new RowDefinition();
            RowDefinition diffAndCommentsRow = new RowDefinition();
            RowDefinition summaryControlSplitterRow = new RowDefinition();
            RowDefinition summaryControlRow = new RowDefinition();

            revisionNavigationRow.Height = new GridLength(0, GridUnitType.Pixel);
            summaryControlSplitterRow.Height = GridLength.Auto;

            contentArea.RowDefinitions.Add(revisionNavigationRow);
            contentArea.RowDefinitions.Add(diffAndCommentsRow);
            contentArea.RowDefinitions.Add(summaryControlSplitterRow);
            contentArea.RowDefinitions.Add(summaryControlRow);

            revisionNavigationContainer = CreateDiffNewerRevisionsInBranchPanel(
                out diffNewerRevisionsInBranchPanel);

            // The operations get this panel as their IViewRevision and are then handed back to the
            // revision panel. This two-way link lets the strip's actions reach
            // ViewRevisionWithComments, DiffWithHead and ViewHead.
            DiffNewerRevisionsInBranchPanelOperations diffNewerRevisionsInBranchPanelOperations =
                new DiffNewerRevisionsInBranchPanelOperations(
                    brResolver, this, diffNewerRevisionsInBranchPanel);
            diffNewerRevisionsInBranchPanel.SetPanelOperations(diffNewerRevisionsInBranchPanelOperations);

            Panel diffAndCommentsPanel = CreateDiffReviewCommentsPanel(
                wkInfo,
                brResolver,
                parent,
                annotateLoader,
                codeReviewIconsBarListener,
                reviewCommentOperations,
                usersProvider,
                out diffViewer,
                out scrollAndHighlight,
                out reviewCommentsContentView);

            diffAndCommentsPanel.ClipToBounds = true;

            GridSplitter splitter = ControlBuilder.Splitters.CreateHorizontalSplitter();

            // The diff view logic and the tree logic inside Navigate work on the same tree and
            // viewer, so navigation and selection stay in step.
            diffViewLogic = new DiffViewLogic(
                filesPanel.DiffTreeView,
                diffViewer);

            // Navigate reads mIsBranchReview, which the constructor sets before it calls
            // BuildComponents.
            navigate = new Navigate(
                    this,
                    filesPanel,
                    new ItemsTreeLogic(
                        filesPanel.DiffTreeView,
                        diffViewer),
                    diffNewerRevisionsInBranchPanelOperations,
                    diffViewLogic,
                    mIsBranchReview,
                    codeReviewState,
                    new PlasticGuiMessage(parent));

            // The summary panel gets its own row, its splitter row and the splitter, so it can
            // resize its area itself.
            summaryContentView = new SummaryContentPanel(
                summaryControlRow,
                summaryControlSplitterRow,
                splitter,
                repSpec,
                this,
                navigate);

            summaryContentView.ClipToBounds = true;

            Grid.SetRow(revisionNavigationContainer, 0);
            Grid.SetRow(diffAndCommentsPanel, 1);
            Grid.SetRow(splitter, 2);
            Grid.SetRow(summaryContentView, 3);

            contentArea.Children.Add(revisionNavigationContainer);
            contentArea.Children.Add(diffAndCommentsPanel);
            contentArea.Children.Add(splitter);
            contentArea.Children.Add(summaryContentView);

            return contentArea;
        }

        Panel CreateDiffReviewCommentsPanel(
            WorkspaceInfo wkInfo,
            BranchResolver brResolver,
            Window parent,
            IDiffAnnotateLoader<DiffAnnotation> annotateLoader,
            ICodeReviewIconsBarListener codeReviewIconsBarListener,
            IReviewCommentOperations reviewCommentOperations,
            IDataProvider usersProvider,
            out DiffViewer diffViewer,
            out ScrollAndHighlightInDiffViewer scrollAndHighlight,
            out ReviewCommentsContentView reviewCommentsContentView)
        {
            Grid contentArea = new Grid();
            ColumnDefinition diffColumn = new ColumnDefinition();
            ColumnDefinition splitterColumn = new ColumnDefinition();
            ColumnDefinition commentsColumn = new ColumnDefinition();

            // The columns are the viewer at 0.9 star, an Auto splitter column, and comments at 1 -
            // 0.9 = 0.1 star. This gives roughly 90 and 10 percent of the width left after the
            // splitter.
            diffColumn.Width = new GridLength(DIFF_VIEWER_WIDTH_PERCENT, GridUnitType.Star);
            splitterColumn.Width = GridLength.Auto;
            commentsColumn.Width = new GridLength(1 - DIFF_VIEWER_WIDTH_PERCENT, GridUnitType.Star);

            contentArea.ColumnDefinitions.Add(diffColumn);
            contentArea.ColumnDefinitions.Add(splitterColumn);
            contentArea.ColumnDefinitions.Add(commentsColumn);

            diffViewer = new DiffViewer(
                wkInfo,
                brResolver,
                parent,
                this,
                codeReviewIconsBarListener,
                annotateLoader,
                null,
                null,
                true,
                null);
            // Registering this panel here is what routes
            // IAfterSaveChangesListener.AfterSaveChanges and IRunAfterSetDifferencesInfo.Run from
            // the viewer.
            diffViewer.SetAfterSaveChangesListener(this);
            diffViewer.SetRunAfterSetDifferencesInfo(this);

            GridSplitter splitter = ControlBuilder.Splitters.CreateVerticalSplitter();

            // This object holds the scroll and highlight targets set by find-in-files until
            // ApplyScrollAndHighlightTargets runs.
            scrollAndHighlight = new ScrollAndHighlightInDiffViewer(diffViewer);

            // The comments view gets its own column, the splitter column and the splitter, so it
            // can resize the comments area.
            reviewCommentsContentView = new ReviewCommentsContentView(
                parent,
                commentsColumn,
                splitterColumn,
                splitter,
                reviewCommentOperations,
                this,
                usersProvider);

            Grid.SetColumn(diffViewer, 0);
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(reviewCommentsContentView, 2);

            contentArea.Children.Add(diffViewer);
            contentArea.Children.Add(splitter);
            contentArea.Children.Add(reviewCommentsContentView);

            return contentArea;
        }

        /// <summary>
        /// In the DockPanel, the separator is docked to the bottom first and the revision panel
        /// docks above it. The labels panel, added last, fills the remaining space at the top.
        /// </summary>
        static Panel CreateDiffNewerRevisionsInBranchPanel(
            out DiffNewerRevisionsInBranchPanel diffNewerRevisionsInBranchPanel)
        {
            DockPanel contentArea = new DockPanel();

            Panel headerSeparator = ControlBuilder.Separators.CreateHorizontalSeparator();

            diffNewerRevisionsInBranchPanel = new DiffNewerRevisionsInBranchPanel();
            diffNewerRevisionsInBranchPanel.Margin = new Thickness(5, 5, 5, 10);

            Panel labelsPanel = CreateDiffNewerRevisionsInBranchLabelsPanel();

            DockPanel.SetDock(diffNewerRevisionsInBranchPanel, Dock.Bottom);
            DockPanel.SetDock(headerSeparator, Dock.Bottom);

            contentArea.Children.Add(headerSeparator);
            contentArea.Children.Add(diffNewerRevisionsInBranchPanel);
            contentArea.Children.Add(labelsPanel);

            return contentArea;
        }

        /// <summary>
        /// The bold title is docked to the top. The wrapped description fills the rest below it.
        /// </summary>
        static Panel CreateDiffNewerRevisionsInBranchLabelsPanel()
        {
            DockPanel contentArea = new DockPanel();
            contentArea.Margin = new Thickness(5);

            TextBlock titleLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffRevisionsInBranchPanelTitle));
            titleLabel.FontWeight = FontWeight.Bold;

            TextBlock descriptionLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffRevisionsInBranchPanelDescription));
            descriptionLabel.Margin = new Thickness(0, 3, 0, 0);
            descriptionLabel.TextWrapping = TextWrapping.Wrap;

            DockPanel.SetDock(titleLabel, Dock.Top);

            contentArea.Children.Add(titleLabel);
            contentArea.Children.Add(descriptionLabel);

            return contentArea;
        }

        /// <summary>
        /// The remembered height of the find results row starts at 200 pixels and is updated each
        /// time the results panel closes.
        /// </summary>
        double mFindInFilesResultsRowHeight = 200;
        /// <summary>
        /// A single operation is reused for every find-in-files launch and is released in Dispose.
        /// </summary>
        readonly FindInFilesOperation mFindInFilesOperation = new FindInFilesOperation();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly bool mIsBranchReview;
        readonly DifferencesLogic mDifferencesLogic;
        readonly FilesPanel mFilesPanel;
        readonly DiffViewer mDiffViewer;
        readonly Panel mRevisionNavigationContainer;
        readonly DiffNewerRevisionsInBranchPanel mDiffNewerRevisionsInBranchPanel;
        readonly ReviewCommentsContentView mReviewCommentsContentView;
        readonly RowDefinition mRevisionNavigationRow;
        readonly SummaryContentPanel mSummaryContentView;
        readonly UpdateReviewComments mUpdateReviewComments;
        readonly ScrollAndHighlightInDiffViewer mScrollAndHighlight;
        readonly DiffViewLogic mDiffViewLogic;
        readonly INavigate mNavigate;
        readonly FindInFilesResultsPanel mFindInFilesResultsPanel;
        readonly RowDefinition mFindResultsSplitterRow;
        readonly RowDefinition mFindResultsRow;
        readonly GridSplitter mFindResultsSplitter;
        readonly RepositorySpec mRepSpec;
        readonly WorkspaceInfo mWkInfo;
        readonly Window mParent;
        readonly IReviewChangesPanelOperations mReviewChangesPanelOperations;
        readonly CodeReviewState mCodeReviewState;
        readonly IProgressControls mProgressControls;
        readonly IRefreshView mRefreshView;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
        /// <summary>
        /// These are star weights, not true percentages. Each is read against the other rows or
        /// columns of its grid.
        /// </summary>
        const double HEADER_FILES_HEIGHT_PERCENT = 0.42;
        const double DIFF_VIEWER_WIDTH_PERCENT = 0.9;
    }
}
