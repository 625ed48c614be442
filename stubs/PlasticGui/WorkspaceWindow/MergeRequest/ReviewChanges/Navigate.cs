// Stand-in for the GUI library's navigation of a review's changes: to a comment's revision and line
// (in its changeset, in the entire branch, or through the newer revisions panel when the branch
// changed the item since), and to the changeset that applied a change request.
using System;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui.Diff;

namespace PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges
{
    public class Navigate : INavigate
    {
        public interface ICodeReviewWindow
        {
            void SelectCommentOnTextBoxAtLine(DiffViewEntry entry, int line, long commentId);
            void ShowRevisionNavigation();
            void DisableAutomaticOutliningOnce();
        }

        public interface IReviewBranchPanel
        {
            void ShowChangesetByChangesetTab(long changesetId, DiffViewEntryDescriptor selectedItem);
            void ShowEntireBranchTab(Action afterUpdateDiffs);
            bool IsEntireBranchTabSelected();
        }

        public interface IItemsTree
        {
            bool RevisionExists(RepId repId, long revisionId);
            bool ItemExists(DiffViewEntryDescriptor descriptor);
            bool SelectVisibleItemWithoutFiringSelectionEvent(DiffViewEntryDescriptor itemToSelect);
            DiffViewEntry GetCurrentDiffEntry();
            DiffViewEntry GetDiffEntryFromDescriptor(DiffViewEntryDescriptor descriptor);
        }

        public interface IDiffViewLogic
        {
            DiffViewEntry GetSelectedDiffViewEntry();
            void CleanFilter();
            void SelectDiffViewEntry(DiffViewEntry entry);
        }

        public Navigate(
            ICodeReviewWindow codeReviewWindow,
            IReviewBranchPanel reviewBranchPanel,
            IItemsTree itemsTree,
            DiffNewerRevisionsInBranchPanelOperations newerRevisionsOperations,
            IDiffViewLogic diffViewLogic,
            bool bIsBranchReview,
            CodeReviewState codeReviewState,
            GuiMessage.IGuiMessage guiMessage)
        {
            mCodeReviewWindow = codeReviewWindow;
            mReviewBranchPanel = reviewBranchPanel;
            mItemsTree = itemsTree;
            mNewerRevisionsOperations = newerRevisionsOperations;
            mDiffViewLogic = diffViewLogic;
            mbIsBranchReview = bIsBranchReview;
            mCodeReviewState = codeReviewState;
            mGuiMessage = guiMessage;
        }

        public void ToComment(
            RepId repId,
            long itemId,
            long revisionId,
            long changesetId,
            long commentId,
            int line)
        {
            DiffViewEntryDescriptor item = new DiffViewEntryDescriptor(itemId, null);

            if (!mbIsBranchReview || IsShown(changesetId, item))
            {
                SelectCommentInShownDiffs(item, repId, revisionId, commentId, line);
                return;
            }

            if (mReviewBranchPanel.IsEntireBranchTabSelected())
            {
                SelectCommentInShownDiffs(item, repId, revisionId, commentId, line);
                return;
            }

            mReviewBranchPanel.ShowChangesetByChangesetTab(changesetId, item);
        }

        public void ToAppliedChangeset(RepId repId, long changesetId)
        {
            if (!mbIsBranchReview)
            {
                if (mCodeReviewState.CurrentChangesetId != changesetId)
                    ShowNotInReview();
                return;
            }

            mReviewBranchPanel.ShowChangesetByChangesetTab(changesetId, null);
        }

        bool IsShown(long changesetId, DiffViewEntryDescriptor item)
        {
            return mCodeReviewState.CurrentChangesetId == changesetId && mItemsTree.ItemExists(item);
        }

        // The item's row is selected; a comment on an older revision than the one shown opens the
        // newer revisions panel on the commented one.
        void SelectCommentInShownDiffs(
            DiffViewEntryDescriptor item, RepId repId, long revisionId, long commentId, int line)
        {
            if (!mItemsTree.ItemExists(item))
                mDiffViewLogic.CleanFilter();

            DiffViewEntry entry = mItemsTree.GetDiffEntryFromDescriptor(item);

            if (entry == null)
            {
                ShowNotInReview();
                return;
            }

            mDiffViewLogic.SelectDiffViewEntry(entry);

            if (mItemsTree.RevisionExists(repId, revisionId))
            {
                mCodeReviewWindow.SelectCommentOnTextBoxAtLine(entry, line, commentId);
                return;
            }

            RevisionInfo commented = Plastic.API.GetRevisionInfo(entry.RepSpec, revisionId);

            if (commented == null)
                return;

            mNewerRevisionsOperations.SetRevisions(entry, commented, line, commentId);
            mCodeReviewWindow.ShowRevisionNavigation();
            mNewerRevisionsOperations.ViewRevisionWithComments();
        }

        void ShowNotInReview()
        {
            mGuiMessage.ShowMessage(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewButton),
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewItemNotInReview),
                GuiMessage.GuiMessageType.Informational);
        }

        readonly ICodeReviewWindow mCodeReviewWindow;
        readonly IReviewBranchPanel mReviewBranchPanel;
        readonly IItemsTree mItemsTree;
        readonly DiffNewerRevisionsInBranchPanelOperations mNewerRevisionsOperations;
        readonly IDiffViewLogic mDiffViewLogic;
        readonly bool mbIsBranchReview;
        readonly CodeReviewState mCodeReviewState;
        readonly GuiMessage.IGuiMessage mGuiMessage;
    }
}
