/*
 * Builds and coordinates the code review panel. Its layout has a header with the reviewed
 * changeset or branch next to a filterable diff tree, a diff viewer with a comments column, a
 * summary strip, a revision navigation strip and a find-in-files results area that starts
 * collapsed. The constructor builds every control through BuildComponents, whose out parameters
 * write straight into the readonly fields. It then hands those controls to DifferencesLogic and
 * loads differences, either through the branch panel or directly. Later, tree selection,
 * IShowDiffs.For and IRunAfterSetDifferencesInfo.Run move data into the viewer. Many steps branch
 * on IsBranchReview, which is true only when a branch panel was built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlAnimation;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.GuiMessage;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.CM.Client.Differences.CodeReview;

using DiffAvalonia.CodeReview;

using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.FindInFiles;
using PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Comments;
using PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Type;
using PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Summary;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;

using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.Diff.Annotate;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.OpenedCodeReviewWindows;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments.ChangeCommentTypePanelLogic;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments.CommentViewOperations;
using static PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Navigate;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Summary;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Type;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.FindInFiles;
using PlasticGui.WorkspaceWindow.FindInFiles.GetFiles;

using XDiffGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges
{
    /// <summary>
    /// The panel is the single object behind many listener and provider interfaces, so the child
    /// controls it builds all receive this same instance as their callback target.
    /// </summary>
    internal class ReviewChangesPanel : Panel,
        IDelayedSelectionDidChangeListener,
        IBeforeSelectionChangeListener,
        IAfterSaveChangesListener,
        DiffNewerRevisionsInBranchPanelOperations.IViewRevision,
        IRefreshableCodeReviewWindow,
        IChangeCodeReviewIconType,
        ICodeReviewWindow,
        IBeforeShowDiffs,
        IShowDiffs,
        DiffViewer.IContainer,
        ISelectedDiffViewEntryProvider,
        IFindInFilesListener,
        IGetDiffViewEntries,
        IRunAfterSetDifferencesInfo
    {
        /// <summary>
        /// Read-only accessors that expose the child controls and helpers built in the constructor;
        /// each returns the field that BuildComponents filled.
        /// </summary>
        internal DiffTreeView DiffTreeView { get { return mDiffTreeView; } }
        internal ToggleButton SkipMergeTrackingButton { get { return mSkipMergeTrackingButton; } }
        internal ToggleButton PendingToIntegrateButton { get { return mPendingToIntegrateButton; } }
        internal ReviewBranchPanel ReviewBranchPanel { get { return mReviewBranchPanel; } }
        internal Button FindInFilesButton { get { return mFindInFilesButton; } }
        internal FindInFilesResultsPanel FindInFilesResultsPanel { get { return mFindInFilesResultsPanel; } }
        internal IReviewChangesPanelOperations ReviewChangesPanelOperations { get { return mReviewChangesPanelOperations; } }
        internal ReviewCommentsContentView ReviewCommentsContentView { get { return mReviewCommentsContentView; } }
        internal SummaryContentPanel SummaryContentView { get { return mSummaryContentView; } }
        internal INavigate Navigate { get { return mNavigate; } }
        internal DiffViewer DiffViewer { get { return mDiffViewer; } }
        internal UpdateReviewComments UpdateReviewComments { get { return mUpdateReviewComments; } }

        /// <summary>
        /// The order here matters: fields used by callbacks are stored first, the controls are
        /// built, then differences logic is created from those controls, and only then is data
        /// loaded.
        /// </summary>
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
            INewIncomingChangesUpdater newIncomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IDataProvider usersProvider)
        {
            // These are stored before BuildComponents because the methods it reaches, such as the
            // find-in-files launch and ShowLineComments, read them once the child controls call
            // back into this panel.
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mParent = parent;
            mReviewChangesPanelOperations = reviewChangesPanelOperations;
            mCodeReviewState = codeReviewState;
            mProgressControls = progressControls;

            // mEventsTranslator is a field initializer, so it already exists here. The same
            // translator and handler are passed to UnsetKeyDownEvent in Dispose to detach this
            // subscription.
            EventExceptionsCatcher.SetKeyDownEvent(
                this, CodeReviewWindow_KeyDown, mEventsTranslator);

            mUpdateReviewComments = new UpdateReviewComments(updateReviewCommentsOperations);

            // Readonly fields can be passed as out arguments only inside a constructor, so every
            // control that BuildComponents creates is assigned here in a single call. Because out
            // arguments alias the fields, a field such as mReviewBranchPanel is already set while
            // BuildComponents is still running.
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
                newIncomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                usersProvider,
                out mFindResultsSplitterRow,
                out mFindResultsRow,
                out mFindResultsSplitter,
                out mFindInFilesResultsPanel,
                out mRevisionNavigationRow,
                out mRevisionNavigationContainer,
                out mDiffNewerRevisionsInBranchPanel,
                out mDiffViewLogic,
                out mNavigate,
                out mSummaryContentView,
                out mDiffViewer,
                out mScrollAndHighlight,
                out mDiffPanel,
                out mReviewCommentsContentView,
                out mReviewChangesetPanel,
                out mReviewBranchPanel,
                out mDiffTreeView,
                out mFindInFilesButton,
                out mFilterEntry,
                out mSkipMergeTrackingButton,
                out mPendingToIntegrateButton);

            // The comments view exists only after BuildComponents returns, so the operations
            // object can be linked to it only at this point.
            mReviewChangesPanelOperations.SetCommentsView(
                mReviewCommentsContentView.ReviewCommentsView);

            // DifferencesLogic takes the already built tree, viewer, toggle buttons, find button
            // and filter entry, so it must be created after BuildComponents.
            mDifferencesLogic = DifferencesLogic.BuildForCodeReview(
                wkInfo,
                progressControls,
                "pending to integrate diff from code review",
                mDiffTreeView,
                mDiffViewer,
                mSkipMergeTrackingButton,
                mPendingToIntegrateButton,
                mFindInFilesButton,
                mFilterEntry);

            // For a branch review, the branch panel computes the differences itself. The null
            // descriptor means there is no earlier selection to restore, and the summary view's
            // callbacks bracket the calculation. The early return skips FillData, so differences
            // are never loaded twice.
            if (IsBranchReview())
            {
                mReviewBranchPanel.Refresh(
                    null,
                    mSummaryContentView.OnBeforeBranchDiffsCalculated,
                    mSummaryContentView.OnAfterBranchDiffsCalculated);

                return;
            }

            // This path runs only for a changeset review, where the differences for the reviewed
            // object are loaded directly through getDifferences.
            mDifferencesLogic.FillData(
                repSpec,
                repObjectInfo,
                null,
                getDifferences);
        }

        /// <summary>
        /// These four methods only switch the comments view to one of its empty-state messages.
        /// ShowNoCommentsSupported also passes along the reason text.
        /// </summary>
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
        /// The comments view also receives the repository server taken from mRepSpec, along with
        /// the line, the comment id to focus and the indented comment list.
        /// </summary>
        internal void ShowLineComments(
            int line,
            long commentId,
            List<CodeReviewCommentIndented> comments,
            SEID currentSEID)
        {
            mReviewCommentsContentView.ShowReviewComments(
                mRepSpec.Server, line, commentId, comments, currentSEID);
        }

        /// <summary>
        /// Replaces the comments currently displayed without changing the selected line. The server
        /// again comes from mRepSpec.
        /// </summary>
        internal void UpdateCurrentLineComments(
            List<CodeReviewCommentIndented> comments)
        {
            mReviewCommentsContentView.ReviewCommentsView.UpdateComments(
                mRepSpec.Server, comments);
        }

        /// <summary>
        /// Icons go to the icons bar of whichever viewer shows the current entry, content or diff
        /// (see GetIconsBar). If that bar is null, the call does nothing.
        /// </summary>
        internal void ShowIcons(LineIndexedCodeReviewIcons icons)
        {
            CodeReviewIconsBar iconsBar = GetIconsBar(GetCurrentDiffEntry());

            if (iconsBar == null)
                return;

            iconsBar.Logic.SetIcons(icons);
        }

        /// <summary>
        /// Marks the icon on the given line as selected in the current entry's icons bar. It does
        /// nothing when there is no bar.
        /// </summary>
        internal void SetIconAsSelected(int line)
        {
            CodeReviewIconsBar iconsBar = GetIconsBar(GetCurrentDiffEntry());

            if (iconsBar == null)
                return;

            iconsBar.Logic.SetCommentAsSelected(line);
        }

        /// <summary>
        /// Unlike SetIconAsSelected, this also passes the comment id, so the icons bar can pick one
        /// comment out of several on the same line.
        /// </summary>
        internal void SelectComment(int line, long commentId)
        {
            CodeReviewIconsBar iconsBar = GetIconsBar(GetCurrentDiffEntry());

            if (iconsBar == null)
                return;

            iconsBar.Logic.SelectComment(line, commentId);
        }

        /// <summary>
        /// Clears every icon from the current entry's icons bar. If no bar is found, the icons stay
        /// as they are.
        /// </summary>
        internal void CleanIcons()
        {
            CodeReviewIconsBar iconsBar = GetIconsBar(GetCurrentDiffEntry());

            if (iconsBar == null)
                return;

            iconsBar.Logic.CleanIcons();
        }

        /// <summary>
        /// Whether the review is a branch review is passed along, because the summary view receives
        /// that flag with each summary.
        /// </summary>
        internal void ShowCommentSummary(
            CommentSummaryData data)
        {
            mSummaryContentView.ShowCommentSummary(data, IsBranchReview());
        }

        /// <summary>
        /// Sets cancel from the comments view's handling of a comment that is still being edited.
        /// IBeforeShowDiffs runs the same check after the diff viewer's check.
        /// </summary>
        internal void HandleUnsavedComment(out bool cancel)
        {
            mReviewCommentsContentView.ReviewCommentsView.HandleUnsavedComment(out cancel);
        }

        /// <summary>
        /// ShowIconsBar and HideIconsBar only toggle the visibility of the current entry's icons
        /// bar. They keep its icons, so a later ShowIconsBar shows the same state again.
        /// </summary>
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
        /// Handlers are detached with the same translator and delegates used to attach them: the
        /// key handler from the constructor and the click handler from CreateDiffTreeViewPanel. The
        /// child controls are then disposed.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetKeyDownEvent(
                this, CodeReviewWindow_KeyDown, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mFindInFilesButton,
                FindInFilesButton_Click, mEventsTranslator);

            mDiffTreeView.Dispose();
            mDiffViewer.Dispose();
            mReviewCommentsContentView.Dispose();
            mSummaryContentView.Dispose();
            mFindInFilesOperation.Dispose();
            mFindInFilesResultsPanel.Dispose();
            mDiffNewerRevisionsInBranchPanel.Dispose();
            mFilterEntry.Dispose();
            mDifferencesLogic.Dispose();

            // Only one of the two reviewed-object panels was ever created, so only that one is
            // disposed. The other field is null.
            if (IsBranchReview())
            {
                mReviewBranchPanel.Dispose();
                return;
            }

            mReviewChangesetPanel.Dispose();
        }

        /// <summary>
        /// Saving and the unsaved-changes check both go straight to the diff viewer, which holds
        /// any edits made in the diff.
        /// </summary>
        internal void SaveChanges()
        {
            mDiffViewer.SaveChanges();
        }

        internal bool HasUnsavedChanges()
        {
            return mDiffViewer.HasUnsavedChanges();
        }

        /// <summary>
        /// The right-hand side of the viewer is scrolled to the line first, then the comment is
        /// selected in that entry's icons bar. The entry passed in is used here, not the currently
        /// selected one.
        /// </summary>
        internal void SelectCommentOnTextBoxAtLine(
            DiffViewEntry entry,
            int line,
            long commentId)
        {
            ScrollCodeReviewWindowDiffViewer.ToEntryLine(
                mDiffViewer, entry, line,
                ScrollCodeReviewWindowDiffViewer.EntryType.Right);

            CodeReviewIconsBar iconsBar = GetIconsBar(entry);

            if (iconsBar == null)
                return;

            iconsBar.Logic.SelectComment(line, commentId);
        }

        /// <summary>
        /// The comments updater gets the new entry first. Then the revision navigation strip is
        /// hidden, so it only appears again after ICodeReviewWindow.ShowRevisionNavigation. Last,
        /// the diff view logic reacts to the selection.
        /// </summary>
        void IDelayedSelectionDidChangeListener.OnDelayedSelectionDidChange()
        {
            mUpdateReviewComments.SetCurrentEntry(GetCurrentDiffEntry());

            HideRevisionNavigation();

            mDiffViewLogic.OnDelayedSelectionDidChange();
        }

        /// <summary>
        /// Runs before the tree selection moves. If the diff has unsaved edits, the handler decides
        /// whether to cancel, and cancel blocks the selection change.
        /// </summary>
        void IBeforeSelectionChangeListener.OnBeforeSelectionChange(out bool cancel)
        {
            DiffUnsavedChangesHandler.HandleUnsavedChanges(
                mDiffViewer, out cancel);
        }

        /// <summary>
        /// After a file is saved from the viewer, shared diff window logic updates the tree and the
        /// viewer for that file.
        /// </summary>
        void IAfterSaveChangesListener.AfterSaveChanges(string file)
        {
            DiffWindowOperations.AfterSaveChanges(
                file, mDiffTreeView, mDiffViewer);
        }

        /// <summary>
        /// The pending action is registered before ShowDiff, so IRunAfterSetDifferencesInfo.Run can
        /// scroll to the line on the right side and select the comment once the viewer has loaded
        /// the entry. When the entry is single contributor, the comment is also selected right away
        /// through SelectCommentOnTextBoxAtLine.
        /// </summary>
        void DiffNewerRevisionsInBranchPanelOperations.IViewRevision.
            ViewRevisionWithComments(DiffViewEntry entry, int line, long commentId)
        {
            mUpdateReviewComments.SetUpdateReviewCommentsAction(
                new UpdateReviewComments.UpdateReviewCommentsAction(
                    mDiffViewer, entry, line, commentId,
                    ScrollCodeReviewWindowDiffViewer.EntryType.Right));

            mDiffViewLogic.ShowDiff(entry);

            if (!entry.IsSingleContributor())
                return;

            SelectCommentOnTextBoxAtLine(entry, line, commentId);
        }

        /// <summary>
        /// Same flow as ViewRevisionWithComments, but the action targets the left side and uses -1
        /// as the comment id. There is no immediate selection step.
        /// </summary>
        void DiffNewerRevisionsInBranchPanelOperations.IViewRevision.
            DiffWithHead(DiffViewEntry entry, int line)
        {
            mUpdateReviewComments.SetUpdateReviewCommentsAction(
                new UpdateReviewComments.UpdateReviewCommentsAction(
                    mDiffViewer, entry, line, -1,
                    ScrollCodeReviewWindowDiffViewer.EntryType.Left));

            mDiffViewLogic.ShowDiff(entry);
        }

        /// <summary>
        /// Same as DiffWithHead except that the pending action scrolls the right side.
        /// </summary>
        void DiffNewerRevisionsInBranchPanelOperations.IViewRevision.
            ViewHead(DiffViewEntry entry, int line)
        {
            mUpdateReviewComments.SetUpdateReviewCommentsAction(
                new UpdateReviewComments.UpdateReviewCommentsAction(
                    mDiffViewer, entry, line, -1,
                    ScrollCodeReviewWindowDiffViewer.EntryType.Right));

            mDiffViewLogic.ShowDiff(entry);
        }

        void ICodeReviewWindow.SelectCommentOnTextBoxAtLine(DiffViewEntry entry, int line, long commentId)
        {
            SelectCommentOnTextBoxAtLine(entry, line, commentId);
        }

        /// <summary>
        /// The decision is left to the operations object, based on the repository and the working
        /// branch id.
        /// </summary>
        bool IRefreshableCodeReviewWindow.NeedsToBeUpdated(
            RepositorySpec repSpec,
            long workingBrId)
        {
            return mReviewChangesPanelOperations.NeedsToBeUpdated(
                repSpec, workingBrId);
        }

        /// <summary>
        /// Changes the type of the icon on one line in the current entry's icons bar. It does
        /// nothing if there is no bar.
        /// </summary>
        void IChangeCodeReviewIconType.Change(int line, CodeReviewIconType type)
        {
            CodeReviewIconsBar iconsBar = GetIconsBar(GetCurrentDiffEntry());

            if (iconsBar == null)
                return;

            iconsBar.Logic.ChangeIconType(line, type);
        }

        /// <summary>
        /// A branch review recalculates its differences and passes the descriptor of the current
        /// entry, so the same file can be selected again afterwards. A changeset review skips that
        /// step. In both cases comments are reloaded only when change requests were applied.
        /// </summary>
        void IRefreshableCodeReviewWindow.Update(bool areChangeRequestsApplied)
        {
            if (IsBranchReview())
            {
                mReviewBranchPanel.Refresh(
                    CodeReviewDiffSelection.GetSelectedEntryDescriptor(
                        GetCurrentDiffEntry()),
                    mSummaryContentView.OnBeforeBranchDiffsCalculated,
                    mSummaryContentView.OnAfterBranchDiffsCalculated);
            }

            if (!areChangeRequestsApplied)
                return;

            mReviewChangesPanelOperations.LoadComments();
        }

        /// <summary>
        /// Restores the row to automatic height and shows the strip. This undoes
        /// HideRevisionNavigation, which sets the container invisible and minimizes the row.
        /// </summary>
        void ICodeReviewWindow.ShowRevisionNavigation()
        {
            mRevisionNavigationRow.Height = new GridLength(1, GridUnitType.Auto);
            mRevisionNavigationContainer.IsVisible = true;
        }

        /// <summary>
        /// Intentionally empty; this window has nothing to do for this request.
        /// </summary>
        void ICodeReviewWindow.DisableAutomaticOutliningOnce() { }

        /// <summary>
        /// Returns true when the user cancels at either prompt. The diff viewer's unsaved edits are
        /// checked first, and the unsaved comment is checked only if that first check did not
        /// cancel.
        /// </summary>
        bool IBeforeShowDiffs.IsCanceledByUnsavedChanges()
        {
            bool cancel;

            DiffUnsavedChangesHandler.HandleUnsavedChanges(
                mDiffViewer, out cancel);

            if (cancel)
                return true;

            mReviewCommentsContentView.ReviewCommentsView.HandleUnsavedComment(out cancel);
            return cancel;
        }

        /// <summary>
        /// The waiting animation is the shared progress control, showing the localized
        /// calculating-diffs message.
        /// </summary>
        void IShowDiffs.ShowWaitingAnimation()
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.CalculatingDiffs));
        }

        void IShowDiffs.HideWaitingAnimation()
        {
            mProgressControls.HideProgress();
        }

        /// <summary>
        /// The changeset id in the review state is updated from the metadata before the diffs are
        /// filled, because the fill reads CurrentChangesetId. For a branch review, the branch panel
        /// also receives the metadata.
        /// </summary>
        void IShowDiffs.For(
            ShowDiffsData showDiffsData,
            DiffViewEntryDescriptor selectedItem,
            bool selectItem,
            System.Action afterUpdateDiffs)
        {
            mCodeReviewState.SetCurrentChangesetId(showDiffsData.Metadata.RepObject);

            if (IsBranchReview())
            {
                mReviewBranchPanel.SetMetadata(showDiffsData.Metadata);
            }

            // The fifth argument is whether CurrentChangesetId equals -1. When selectItem is true,
            // the callback selects the matching item and afterUpdateDiffs is not run. Otherwise
            // afterUpdateDiffs is passed through unchanged.
            mDifferencesLogic.FillDiffs(
                showDiffsData.Metadata.RepSpec,
                showDiffsData.Metadata.RepObject,
                showDiffsData.Diffs,
                showDiffsData.BranchResolver,
                mCodeReviewState.CurrentChangesetId == -1,
                selectItem ?
                    () => SelectItem(showDiffsData.Diffs, selectedItem) :
                    afterUpdateDiffs);
        }

        /// <summary>
        /// The diff viewer calls this to swap the panel it shows inside mDiffPanel. The old panel
        /// is removed before the new one is added, so only one is a child at a time.
        /// </summary>
        void DiffViewer.IContainer.ReplaceView(Panel currentPanel, Panel newPanel)
        {
            mDiffPanel.Children.Remove(currentPanel);
            mDiffPanel.Children.Add(newPanel);
        }

        DiffViewEntry ISelectedDiffViewEntryProvider.GetSelectedDiffViewEntry()
        {
            return GetCurrentDiffEntry();
        }

        /// <summary>
        /// Before any diffs are shown, ShownDiffsSet is null and an empty list is returned instead.
        /// Otherwise every shown item is cast to DiffViewEntry.
        /// </summary>
        List<DiffViewEntry> IGetDiffViewEntries.GetAllEntries()
        {
            if (mDifferencesLogic.ShownDiffsSet == null)
                return new List<DiffViewEntry>();

            return mDifferencesLogic.ShownDiffsSet
                .Cast<DiffViewEntry>()
                .ToList();
        }

        /// <summary>
        /// Only the entries the tree currently lists are returned, after filtering. Each one is
        /// mapped through the viewer's cache of diff view entries.
        /// </summary>
        List<DiffViewEntry> IGetDiffViewEntries.GetVisibleEntries()
        {
            return mDiffViewer.GetCachedDiffViewEntries(
                mDiffTreeView.GetDiffs());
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
        /// Closing the results panel writes the current row height back through the out argument.
        /// The next launch from the key handler or the button then reopens the panel at that
        /// height.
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
        /// A result marked Left scrolls the left side, and any other type scrolls the right side.
        /// The scroll and highlight targets are stored before GoToEntry, so they are ready for
        /// whichever path applies them.
        /// </summary>
        void IFindInFilesListener.OnSelectSearchResult(FindInFileResult findResult)
        {
            ScrollCodeReviewWindowDiffViewer.EntryType entryType =
                findResult.Type == FindResultType.Left ?
                    ScrollCodeReviewWindowDiffViewer.EntryType.Left :
                    ScrollCodeReviewWindowDiffViewer.EntryType.Right;

            mScrollAndHighlight.SetScrollTarget(
                findResult.Entry,
                findResult.Match.Line,
                entryType);

            mScrollAndHighlight.SetHighlightTarget(
                findResult.Entry,
                findResult.Match.Line,
                findResult.Match.StartColumn,
                findResult.Match.EndColumn,
                entryType);

            GoToEntry(findResult.Entry);
        }

        /// <summary>
        /// Work is posted at Render priority, so it runs later on the dispatcher instead of inside
        /// the viewer's call. Pending scroll and highlight targets are applied first, then any
        /// pending comment action registered by the IViewRevision methods.
        /// </summary>
        void IRunAfterSetDifferencesInfo.Run()
        {
            PlasticDispatcher.Post(() =>
            {
                mScrollAndHighlight.ApplyScrollAndHighlightTargets();
                mUpdateReviewComments.RunAction();
            }, Avalonia.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// If no change matches the descriptor, nothing is selected. The match is turned into the
        /// viewer's cached entry for its mount and diff, and selection goes through the
        /// IDiffViewLogic interface.
        /// </summary>
        void SelectItem(
            List<ClientDiff> diffs,
            DiffViewEntryDescriptor selectedItem)
        {
            ClientDiff item = CodeReviewDiffSelection.FindChangeToSelect(diffs, selectedItem);

            if (item == null)
                return;

            ((IDiffViewLogic)mDiffViewLogic).SelectDiffViewEntry(
                mDiffViewer.GetCachedDiffViewEntry(item.Mount.Mount, item.Diff));
        }

        /// <summary>
        /// If the entry is already shown, its targets can be applied immediately. Otherwise the
        /// entry is selected in the tree and the stored targets stay in place for the
        /// ApplyScrollAndHighlightTargets call in Run.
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
        /// The first attempt can return null, for example when the filter hides the entry. In that
        /// case the filter is cleared immediately and the selection is tried once more, and the
        /// result of the second attempt is not checked.
        /// </summary>
        void SelectEntry(DiffViewEntry entry)
        {
            DiffViewEntryDescriptor item =
                DiffViewEntryUtils.GetItemDescriptorFromEntry(entry);

            if (DiffTreeSelection.SelectEntry(
                mDiffTreeView.DiffTree.Tree, item) != null)
                return;

            mFilterEntry.ClearFilterAndApplyImmediately();

            DiffTreeSelection.SelectEntry(mDiffTreeView.DiffTree.Tree, item);
        }

        /// <summary>
        /// Entries are compared by Path only. With no current entry, it returns false, so GoToEntry
        /// will select the entry.
        /// </summary>
        bool IsCurrentlyShownEntry(DiffViewEntry diffViewEntry)
        {
            DiffViewEntry currentEntry = GetCurrentDiffEntry();

            if (currentEntry == null)
                return false;

            return currentEntry.Path == diffViewEntry.Path;
        }

        /// <summary>
        /// Only the find-in-files shortcut is handled, and every other key passes through. Handled
        /// is set so the key goes no further, then the same launch as OnFindInFilesButton runs with
        /// the remembered results row height.
        /// </summary>
        void CodeReviewWindow_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (!GetPlasticShortcut.ForFindInFiles().Matches(keyEvent))
                return;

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

        /// <summary>
        /// The button click and IFindInFilesListener.OnFindInFilesButton both arrive here. The
        /// launch uses mFindInFilesResultsRowHeight, which is 200 until a close stores the actual
        /// height.
        /// </summary>
        void FindInFilesButton_Click(object sender, EventArgs e)
        {
            OnFindInFilesButton();
        }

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
        /// The container is hidden and its row is minimized, so the diff and comments row takes
        /// back the space.
        /// </summary>
        void HideRevisionNavigation()
        {
            mRevisionNavigationContainer.IsVisible = false;
            ForGrid.MinimizeRow(mRevisionNavigationRow, this);
        }

        /// <summary>
        /// The current entry is the single entry that SelectedDiffViewEntry.GetSingle resolves from
        /// the tree and the viewer. Every icons-bar method and IsCurrentlyShownEntry depend on it.
        /// </summary>
        DiffViewEntry GetCurrentDiffEntry()
        {
            return SelectedDiffViewEntry.GetSingle(
                mDiffTreeView, mDiffViewer);
        }

        /// <summary>
        /// Entries that the preview generator factory treats as content type use the content
        /// control's icons bar. All other entries use the diff control's bar.
        /// </summary>
        CodeReviewIconsBar GetIconsBar(DiffViewEntry entry)
        {
            if (GetDiffViewerType.IsContentType(entry,
                ImagesAvalonia.ItemPreview.Factories.PreviewGeneratorFactory.Get()))
                return mDiffViewer.ContentControl.CodeReviewIconsBar;

            return mDiffViewer.DiffControl.CodeReviewIconsBar;
        }

        /// <summary>
        /// CreateReviewedObjectPanel builds a branch panel for any reviewed object that is not a
        /// ChangesetInfo. Since the out argument aliases this field, the check already works inside
        /// BuildComponents once the files panel exists.
        /// </summary>
        bool IsBranchReview()
        {
            return mReviewBranchPanel != null;
        }

        /// <summary>
        /// The layout has five rows, from top to bottom: the header with files, a splitter, the
        /// main review area, a splitter for find results and the find results panel.
        /// </summary>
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
            INewIncomingChangesUpdater newIncomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IDataProvider usersProvider,
            out RowDefinition findResultsSplitterRow,
            out RowDefinition findResultsRow,
            out GridSplitter findResultsSplitter,
            out FindInFilesResultsPanel findInFilesResultsPanel,
            out RowDefinition revisionNavigationRow,
            out Panel revisionNavigationContainer,
            out DiffNewerRevisionsInBranchPanel diffNewerRevisionsInBranchPanel,
            out DiffViewLogic diffViewLogic,
            out INavigate navigate,
            out SummaryContentPanel summaryContentView,
            out DiffViewer diffViewer,
            out ScrollAndHighlightInDiffViewer scrollAndHighlight,
            out Panel diffPanel,
            out ReviewCommentsContentView reviewCommentsContentView,
            out ReviewChangesetPanel reviewChangesetPanel,
            out ReviewBranchPanel reviewBranchPanel,
            out DiffTreeView diffTreeView,
            out Button findInFilesButton,
            out FilterEntry filterEntry,
            out ToggleButton skipMergeTrackingButton,
            out ToggleButton pendingToIntegrateButton)
        {
            Grid view = new Grid();

            // Three of these rows are created with their default star height. Only the two
            // find-results rows are exposed, because the find-in-files logic resizes them.
            RowDefinition filesRow = new RowDefinition();
            RowDefinition containerSplitterRow = new RowDefinition();
            RowDefinition mainContainerRow = new RowDefinition();
            findResultsSplitterRow = new RowDefinition();
            findResultsRow = new RowDefinition();

            // The main container row keeps its default 1-star height, so the header gets 0.42 /
            // 1.42 of the space left over. For example, 1000 spare pixels give the header about
            // 296 and the main row about 704, subject to the 150-pixel minimums.
            filesRow.Height = new GridLength(HEADER_FILES_HEIGHT_PERCENT, GridUnitType.Star);
            filesRow.MinHeight = 150;

            containerSplitterRow.Height = GridLength.Auto;

            mainContainerRow.MinHeight = 150;

            // Both find-results rows start at zero height, so the results area takes no space
            // until find in files is launched.
            findResultsSplitterRow.Height = new GridLength(0);
            findResultsRow.MinHeight = 0;
            findResultsRow.Height = new GridLength(0);

            view.RowDefinitions.Add(filesRow);
            view.RowDefinitions.Add(containerSplitterRow);
            view.RowDefinitions.Add(mainContainerRow);
            view.RowDefinitions.Add(findResultsSplitterRow);
            view.RowDefinitions.Add(findResultsRow);

            // The files panel must be built before the code review panel, because it creates the
            // tree view and the branch panel that are passed in below. It also writes
            // mReviewBranchPanel, which IsBranchReview reads when Navigate is built.
            Panel filesPanel = CreateFilesPanel(
                wkInfo,
                repSpec,
                reviewedObject,
                notifyStatusBar,
                overlappedView,
                parent,
                progressControls,
                refreshView,
                registerDiffWindows,
                getDifferences,
                newIncomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                out reviewChangesetPanel,
                out reviewBranchPanel,
                out diffTreeView,
                out findInFilesButton,
                out filterEntry,
                out skipMergeTrackingButton,
                out pendingToIntegrateButton);

            GridSplitter containerSplitter =
                ControlBuilder.Splitters.CreateHorizontalSplitter();

            // The annotate loader is built from the reviewed object, so annotations follow the
            // changeset or branch under review.
            Panel codeReviewPanel = CreateCodeReviewPanel(
                wkInfo,
                repSpec,
                brResolver,
                diffTreeView,
                reviewBranchPanel,
                codeReviewState,
                parent,
                BuildDiffAnnotateLoader.FromObjectInfo(repSpec, reviewedObject),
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
                out diffPanel,
                out reviewCommentsContentView);

            // The results splitter and panel start hidden, and their rows are zero height. The
            // find-in-files logic receives both and controls their visibility.
            findResultsSplitter =
                ControlBuilder.Splitters.CreateHorizontalSplitter();

            findResultsSplitter.IsVisible = false;

            // The results panel gets this panel, so its actions come back here.
            findInFilesResultsPanel = new FindInFilesResultsPanel(this);
            findInFilesResultsPanel.IsVisible = false;
            findInFilesResultsPanel.ClipToBounds = true;

            // These row indexes match the order in which the row definitions were added above.
            Grid.SetRow(filesPanel, 0);
            Grid.SetRow(containerSplitter, 1);
            Grid.SetRow(codeReviewPanel, 2);
            Grid.SetRow(findResultsSplitter, 3);
            Grid.SetRow(findInFilesResultsPanel, 4);

            view.Children.Add(filesPanel);
            view.Children.Add(containerSplitter);
            view.Children.Add(codeReviewPanel);
            view.Children.Add(findResultsSplitter);
            view.Children.Add(findInFilesResultsPanel);

            // The whole layout grid is added as a child of this panel.
            Children.Add(view);
        }

        /// <summary>
        /// Forwards every argument unchanged to CreateHeaderFilesPanel.
        /// </summary>
        Panel CreateFilesPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RepObjectInfo reviewedObject,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            Window parent,
            IProgressControls progressControls,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IGetDifferences getDifferences,
            INewIncomingChangesUpdater newIncomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            out ReviewChangesetPanel reviewChangesetPanel,
            out ReviewBranchPanel reviewBranchPanel,
            out DiffTreeView diffTreeView,
            out Button findInFilesButton,
            out FilterEntry filterEntry,
            out ToggleButton skipMergeTrackingButton,
            out ToggleButton pendingToIntegrateButton)
        {
            return CreateHeaderFilesPanel(
                wkInfo,
                repSpec,
                reviewedObject,
                notifyStatusBar,
                overlappedView,
                parent,
                progressControls,
                refreshView,
                registerDiffWindows,
                getDifferences,
                newIncomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                out reviewChangesetPanel,
                out reviewBranchPanel,
                out diffTreeView,
                out findInFilesButton,
                out filterEntry,
                out skipMergeTrackingButton,
                out pendingToIntegrateButton);
        }

        /// <summary>
        /// The layout has four rows, from top to bottom: revision navigation, the diff with its
        /// comments, a splitter and the summary information.
        /// </summary>
        Panel CreateCodeReviewPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchResolver brResolver,
            DiffTreeView diffTreeView,
            ReviewBranchPanel reviewBranchPanel,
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
            out Panel diffPanel,
            out ReviewCommentsContentView reviewCommentsContentView)
        {
            Grid view = new Grid();

            revisionNavigationRow = new RowDefinition();
            RowDefinition diffAndCommentsRow = new RowDefinition();
            RowDefinition containerSplitterRow = new RowDefinition();
            RowDefinition summaryInfoRow = new RowDefinition();

            // The revision navigation row starts at zero pixels and only gets automatic height
            // from ICodeReviewWindow.ShowRevisionNavigation. The summary row sizes to its content.
            revisionNavigationRow.Height = new GridLength(0, GridUnitType.Pixel);
            summaryInfoRow.Height = GridLength.Auto;

            view.RowDefinitions.Add(revisionNavigationRow);
            view.RowDefinitions.Add(diffAndCommentsRow);
            view.RowDefinitions.Add(containerSplitterRow);
            view.RowDefinitions.Add(summaryInfoRow);

            revisionNavigationContainer = CreateDiffNewerRevisionsInBranchPanel(
                out diffNewerRevisionsInBranchPanel);

            // The operations object gets this panel as its revision viewer and is then set on the
            // panel it drives. This two-way link routes the panel's actions to the IViewRevision
            // methods here.
            DiffNewerRevisionsInBranchPanelOperations
                diffNewerRevisionsInBranchPanelOperations =
                    new DiffNewerRevisionsInBranchPanelOperations(
                        brResolver, this, diffNewerRevisionsInBranchPanel);

            diffNewerRevisionsInBranchPanel.SetPanelOperations(
                diffNewerRevisionsInBranchPanelOperations);

            Panel diffReviewCommentsPanel = CreateDiffReviewCommentsPanel(
                wkInfo,
                brResolver,
                parent,
                annotateLoader,
                codeReviewIconsBarListener,
                reviewCommentOperations,
                usersProvider,
                out diffViewer,
                out scrollAndHighlight,
                out diffPanel,
                out reviewCommentsContentView);

            diffReviewCommentsPanel.ClipToBounds = true;

            GridSplitter containerSplitter =
                ControlBuilder.Splitters.CreateHorizontalSplitter();

            // The diff view logic needs both the tree and the viewer, so it can only be created
            // after CreateDiffReviewCommentsPanel has produced the viewer.
            diffViewLogic = new DiffViewLogic(diffTreeView, diffViewer);

            // Navigation gets the branch panel, which is null for a changeset review, and
            // IsBranchReview. Both already hold their final values here because the files panel
            // was built first.
            navigate = new Navigate(
                this,
                reviewBranchPanel,
                new ItemsTreeLogic(diffTreeView, diffViewer),
                diffNewerRevisionsInBranchPanelOperations,
                diffViewLogic,
                IsBranchReview(),
                codeReviewState,
                new PlasticGuiMessage(parent));

            // The summary view receives its own row, the splitter row and the splitter, so it can
            // size or collapse its part of the layout.
            summaryContentView = new SummaryContentPanel(
                summaryInfoRow,
                containerSplitterRow,
                containerSplitter,
                repSpec,
                this,
                navigate);

            summaryContentView.ClipToBounds = true;

            Grid.SetRow(revisionNavigationContainer, 0);
            Grid.SetRow(diffReviewCommentsPanel, 1);
            Grid.SetRow(containerSplitter, 2);
            Grid.SetRow(summaryContentView, 3);

            view.Children.Add(revisionNavigationContainer);
            view.Children.Add(diffReviewCommentsPanel);
            view.Children.Add(containerSplitter);
            view.Children.Add(summaryContentView);

            return view;
        }

        /// <summary>
        /// The layout has three columns: the reviewed object, a splitter and the diff tree.
        /// </summary>
        Panel CreateHeaderFilesPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RepObjectInfo reviewedObject,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            Window parent,
            IProgressControls progressControls,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IGetDifferences getDifferences,
            INewIncomingChangesUpdater newIncomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            out ReviewChangesetPanel reviewChangesetPanel,
            out ReviewBranchPanel reviewBranchPanel,
            out DiffTreeView diffTreeView,
            out Button findInFilesButton,
            out FilterEntry filterEntry,
            out ToggleButton skipMergeTrackingButton,
            out ToggleButton pendingToIntegrateButton)
        {
            Grid view = new Grid();

            ColumnDefinition reviewedObjectColumn = new ColumnDefinition();
            ColumnDefinition containerSplitterColumn = new ColumnDefinition();
            ColumnDefinition diffTreeViewColumn = new ColumnDefinition();

            // Both content columns use the same star weight, so the header starts split evenly.
            // For 800 spare pixels, each side gets 400.
            reviewedObjectColumn.Width = new GridLength(CODE_REVIEW_MODE_WIDTH_PERCENT, GridUnitType.Star);
            containerSplitterColumn.Width = GridLength.Auto;
            diffTreeViewColumn.Width = new GridLength(CODE_REVIEW_MODE_WIDTH_PERCENT, GridUnitType.Star);

            view.ColumnDefinitions.Add(reviewedObjectColumn);
            view.ColumnDefinitions.Add(containerSplitterColumn);
            view.ColumnDefinitions.Add(diffTreeViewColumn);

            Control reviewedObjectPanel = CreateReviewedObjectPanel(
                repSpec,
                reviewedObject,
                progressControls,
                getDifferences,
                out reviewChangesetPanel,
                out reviewBranchPanel);

            GridSplitter containerSplitter =
                ControlBuilder.Splitters.CreateVerticalSplitter();

            // This panel is passed twice, once as the delayed-selection listener and once as the
            // before-change listener, so the tree reaches OnDelayedSelectionDidChange and
            // OnBeforeSelectionChange here.
            Control diffTreeViewPanel = CreateDiffTreeViewPanel(
                wkInfo,
                overlappedView,
                parent,
                notifyStatusBar,
                this, this,
                progressControls,
                refreshView,
                registerDiffWindows,
                newIncomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                out diffTreeView,
                out findInFilesButton,
                out filterEntry,
                out skipMergeTrackingButton,
                out pendingToIntegrateButton);

            Grid.SetColumn(reviewedObjectPanel, 0);
            Grid.SetColumn(containerSplitter, 1);
            Grid.SetColumn(diffTreeViewPanel, 2);

            view.Children.Add(reviewedObjectPanel);
            view.Children.Add(containerSplitter);
            view.Children.Add(diffTreeViewPanel);

            return view;
        }

        Control CreateDiffTreeViewPanel(
            WorkspaceInfo wkInfo,
            OverlappedView overlappedView,
            Window parent,
            NotifyStatusBar notifyStatusBar,
            IDelayedSelectionDidChangeListener listener,
            IBeforeSelectionChangeListener beforeSelectionChangeListener,
            IProgressControls progressControls,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            INewIncomingChangesUpdater newIncomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            out DiffTreeView diffTreeView,
            out Button findInFilesButton,
            out FilterEntry filterEntry,
            out ToggleButton skipMergeTrackingButton,
            out ToggleButton pendingToIntegrateButton)
        {
            DockPanel view = new DockPanel();

            diffTreeView = new DiffTreeView(
                wkInfo,
                overlappedView,
                parent,
                notifyStatusBar,
                listener,
                beforeSelectionChangeListener,
                progressControls,
                refreshView,
                registerDiffWindows,
                newIncomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow);

            DockPanel filterPanel = new DockPanel();

            findInFilesButton = ControlBuilder.Buttons.CreateImageAndTextButton(
                PlasticImages.GetImage(PlasticImages.Name.LupaButtonNormal),
                PlasticLocalization.GetString(PlasticLocalization.Name.FindInFiles),
                18, false);

            // The button starts disabled, and it is one of the controls handed to DifferencesLogic
            // in the constructor.
            findInFilesButton.IsEnabled = false;

            // The click subscription is made with the shared translator and removed in Dispose
            // with the same translator and handler.
            EventExceptionsCatcher.SetClickEvent(findInFilesButton,
                FindInFilesButton_Click, mEventsTranslator);

            // The filter works on the tree's DiffTree. SelectEntry clears it when a selection
            // target is hidden.
            filterEntry = new FilterEntry(diffTreeView.DiffTree, this);
            filterEntry.Margin = new Thickness(0, 5);

            skipMergeTrackingButton = ControlBuilder.Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SkipMergeTracking));

            skipMergeTrackingButton.Margin = ControlBuilder.Margin.DefaultRight;
            // Both toggle buttons start hidden and, like the find button, are handed to
            // DifferencesLogic in the constructor.
            skipMergeTrackingButton.IsVisible = false;

            ToolTip.SetTip(skipMergeTrackingButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.SkipMergeTrackingMessage));

            pendingToIntegrateButton = ControlBuilder.Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.PendingToIntegrate));

            pendingToIntegrateButton.Margin = ControlBuilder.Margin.DefaultRight;
            pendingToIntegrateButton.IsVisible = false;

            ToolTip.SetTip(pendingToIntegrateButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.PendingToIntegrateMessage));

            filterPanel.AddChildren<Control>(
                null,
                null,
                null,
                new Control[] {
                    skipMergeTrackingButton,
                    pendingToIntegrateButton,
                    findInFilesButton,
                    filterEntry });

            view.AddChildren(filterPanel, null, diffTreeView);

            return ControlBuilder.Borders.CreateBorder(view, new Thickness(0));
        }

        /// <summary>
        /// Exactly one of the two out panels is created and the other is set to null. Any object
        /// that is not a ChangesetInfo is cast to BranchInfo, and that cast throws for any other
        /// type.
        /// </summary>
        Control CreateReviewedObjectPanel(
            RepositorySpec repSpec,
            RepObjectInfo reviewedObject,
            IProgressControls progressControls,
            IGetDifferences getDifferences,
            out ReviewChangesetPanel reviewChangesetPanel,
            out ReviewBranchPanel reviewBranchPanel)
        {
            if (reviewedObject is ChangesetInfo)
            {
                reviewChangesetPanel = new ReviewChangesetPanel(
                    repSpec, (ChangesetInfo)reviewedObject,
                    progressControls);
                reviewBranchPanel = null;
                return reviewChangesetPanel;
            }

            // The branch panel receives this panel twice, as two of its collaborators, together
            // with getDifferences, which it uses when the constructor or Update calls Refresh.
            reviewBranchPanel = new ReviewBranchPanel(
                repSpec, (BranchInfo)reviewedObject,
                progressControls, this, this, getDifferences);
            reviewChangesetPanel = null;
            return reviewBranchPanel;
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
            out Panel diffPanel,
            out ReviewCommentsContentView reviewCommentsContentView)
        {
            Grid view = new Grid();

            ColumnDefinition diffColumn = new ColumnDefinition();
            ColumnDefinition splitterColumn = new ColumnDefinition();
            ColumnDefinition reviewCommentColumn = new ColumnDefinition();

            // The comments column gets the remaining 1 - 0.9 weight, which is about 0.1. For 1000
            // spare pixels, the diff gets about 900 and the comments about 100, with the splitter
            // sized automatically.
            diffColumn.Width = new GridLength(DIFF_VIEWER_WIDTH_PERCENT, GridUnitType.Star);
            splitterColumn.Width = GridLength.Auto;
            reviewCommentColumn.Width = new GridLength(
                1 - DIFF_VIEWER_WIDTH_PERCENT, GridUnitType.Star);

            view.ColumnDefinitions.Add(diffColumn);
            view.ColumnDefinitions.Add(splitterColumn);
            view.ColumnDefinitions.Add(reviewCommentColumn);

            GridSplitter detailsSplitter =
                ControlBuilder.Splitters.CreateVerticalSplitter();

            // The viewer receives this panel twice among its collaborators; one of them makes
            // ReplaceView reachable. It is also flagged as the code review viewer.
            diffViewer = new DiffViewer(
                wkInfo,
                brResolver,
                parent, this, this,
                codeReviewIconsBarListener,
                annotateLoader,
                diffInViewerProvider: null,
                diffWindowStateWatcher: null,
                isCodeReviewWindow: true);
            // Both registrations point back to this panel, so saved files reach AfterSaveChanges,
            // and finished difference loads reach Run.
            diffViewer.SetAfterSaveChangesListener(this);
            diffViewer.SetRunAfterSetDifferencesInfo(this);

            // Scroll and highlight targets wrap this viewer. OnSelectSearchResult sets them, and
            // GoToEntry or Run applies them.
            scrollAndHighlight = new ScrollAndHighlightInDiffViewer(diffViewer);

            // The diff panel starts empty. The viewer fills it through ReplaceView.
            diffPanel = new DockPanel();

            // The comments view receives its own column, the splitter column and the splitter, so
            // it can resize or collapse the comments area itself.
            reviewCommentsContentView = new ReviewCommentsContentView(
                parent,
                reviewCommentColumn,
                splitterColumn,
                detailsSplitter,
                reviewCommentOperations,
                this,
                usersProvider);

            Grid.SetColumn(diffPanel, 0);
            Grid.SetColumn(detailsSplitter, 1);
            Grid.SetColumn(reviewCommentsContentView, 2);

            view.Children.Add(diffPanel);
            view.Children.Add(detailsSplitter);
            view.Children.Add(reviewCommentsContentView);

            return view;
        }

        /// <summary>
        /// Docked children take the outer edges in the order they are added. The separator sits at
        /// the very bottom, the revisions panel sits above it, and the label panel, added last,
        /// fills the space left.
        /// </summary>
        static Panel CreateDiffNewerRevisionsInBranchPanel(
            out DiffNewerRevisionsInBranchPanel diffNewerRevisionsInBranchPanel)
        {
            DockPanel container = new DockPanel();

            Panel separator = ControlBuilder.Separators.CreateHorizontalSeparator();

            diffNewerRevisionsInBranchPanel = new DiffNewerRevisionsInBranchPanel();
            diffNewerRevisionsInBranchPanel.Margin = new Thickness(
                5, 5, 5, 10);

            Panel panelLabel = CreateDiffNewerRevisionsInBranchLabelsPanel();

            DockPanel.SetDock(diffNewerRevisionsInBranchPanel, Dock.Bottom);
            DockPanel.SetDock(separator, Dock.Bottom);

            container.Children.Add(separator);
            container.Children.Add(diffNewerRevisionsInBranchPanel);
            container.Children.Add(panelLabel);

            return container;
        }

        /// <summary>
        /// The bold title is docked at the top, and the wrapped explanation fills the space below
        /// it.
        /// </summary>
        static Panel CreateDiffNewerRevisionsInBranchLabelsPanel()
        {
            DockPanel container = new DockPanel();
            container.Margin = new Thickness(5);

            TextBlock diffRevisionTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CodeReviewInfoDiffRevisionLabel));

            diffRevisionTextBlock.FontWeight = FontWeight.Bold;

            TextBlock diffRevisionExplanationTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CodeReviewInfoDiffRevisionLabelExplanation));

            diffRevisionExplanationTextBlock.Margin = new Thickness(0, 3, 0, 0);
            diffRevisionExplanationTextBlock.TextWrapping = TextWrapping.Wrap;

            DockPanel.SetDock(diffRevisionTextBlock, Dock.Top);

            container.Children.Add(diffRevisionTextBlock);
            container.Children.Add(diffRevisionExplanationTextBlock);

            return container;
        }

        /// <summary>
        /// These readonly fields are all assigned in the constructor, most of them through
        /// BuildComponents out arguments.
        /// </summary>
        readonly DifferencesLogic mDifferencesLogic;
        /// <summary>
        /// This field is null for a changeset review. IsBranchReview is based on it.
        /// </summary>
        readonly ReviewBranchPanel mReviewBranchPanel;
        readonly FilterEntry mFilterEntry;
        readonly ToggleButton mSkipMergeTrackingButton;
        readonly ToggleButton mPendingToIntegrateButton;
        /// <summary>
        /// This field is null for a branch review, since only one reviewed-object panel is built.
        /// </summary>
        readonly ReviewChangesetPanel mReviewChangesetPanel;
        readonly DiffViewer mDiffViewer;
        readonly Panel mDiffPanel;
        readonly Button mFindInFilesButton;
        readonly DiffTreeView mDiffTreeView;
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

        /// <summary>
        /// This field holds the results row height to reopen find in files with. CloseFindInFiles
        /// updates it, and it starts at 200.
        /// </summary>
        double mFindInFilesResultsRowHeight = 200;
        /// <summary>
        /// Find-in-files operation state shared by every launch and close. It is disposed in
        /// Dispose.
        /// </summary>
        readonly FindInFilesOperation mFindInFilesOperation = new FindInFilesOperation();
        /// <summary>
        /// The same translator is used to attach and detach the key and click handlers, so the
        /// unset calls in Dispose match the set calls.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        /// <summary>
        /// These are star weights, not true percentages. The header's 0.42 is weighed against the
        /// main row's default of 1, and the diff's 0.9 against the comments' remaining share.
        /// </summary>
        const double HEADER_FILES_HEIGHT_PERCENT = 0.42;
        const double CODE_REVIEW_MODE_WIDTH_PERCENT = 0.5;
        const double DIFF_VIEWER_WIDTH_PERCENT = 0.9;
    }
}
