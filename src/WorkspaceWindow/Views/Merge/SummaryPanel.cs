/*
 * Displays a one-line merge summary that shows a loading message until the first UpdateData call,
 * then directory conflicts, file conflicts and the changes to apply. UpdateData hides the loading
 * text and fills each group from counts that MergeChangesTreeParser computes over the merge
 * changes tree. Pending conflicts appear as pending/total, coloured by whether any remain.
 * UpdateDirectoryConflictsProgress is a lighter refresh that rewrites only the directory
 * pending/total text. It leaves that text's colour, the caption and visibility as the last
 * UpdateData set them.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.BaseCommands.Merge;
using Codice.Client.Common;

using AppUiFramework;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Merge;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    /// <summary>
    /// Children are laid out left to right in the order BuildComponents adds them.
    /// </summary>
    internal class SummaryPanel : StackPanel
    {
        internal TextBlock PendingDirectoryConflictsTextBlock { get { return mPendingDirectoryConflictsTextBlock; } }
        internal TextBlock DirectoryConflictsTextBlock { get { return mDirectoryConflictsTextBlock; } }

        internal TextBlock PendingFileConflictsTextBlock { get { return mPendingFileConflictsTextBlock; } }
        internal TextBlock FileConflictsTextBlock { get { return mFileConflictsTextBlock; } }

        internal TextBlock ChangesToApplyTextBlock { get { return mChangesToApplyTextBlock; } }

        internal SummaryPanel()
        {
            BuildComponents();
        }

        internal void UpdateData(
            MergeChangesTree mergeChangesTree,
            MergeSolvedFileConflicts solvedFileConflicts,
            bool isIncomingMerge)
        {
            // Nothing in this class shows the loading text again once it is hidden, so later calls
            // only refresh the counts.
            mLoadingTextBlock.IsVisible = false;

            SetDirectoryConflictsData(mergeChangesTree);
            SetFileConflictsData(mergeChangesTree, solvedFileConflicts, isIncomingMerge);
            SetChangesToApplyData(mergeChangesTree);
        }

        /// <summary>
        /// With 1 of 4 directory conflicts unsolved the text reads 1/4. The brush, the caption and
        /// the visibility keep the values set by the last UpdateData.
        /// </summary>
        internal void UpdateDirectoryConflictsProgress(MergeChangesTree mergeChangesTree)
        {
            int directoryConflicts = MergeChangesTreeParser.GetDirectoryConflictsCount(
                mergeChangesTree);
            int pendingDirectoryConflicts = MergeChangesTreeParser.GetUnsolvedDirectoryConflictsCount(
                 mergeChangesTree);

            mPendingDirectoryConflictsTextBlock.Text = string.Format("{0}/{1}",
                pendingDirectoryConflicts, directoryConflicts);
        }

        void SetDirectoryConflictsData(
            MergeChangesTree mergeChangesTree)
        {
            int conflictsCount = MergeChangesTreeParser.GetDirectoryConflictsCount(
                mergeChangesTree);
            int pendingConflictsCount = MergeChangesTreeParser.GetUnsolvedDirectoryConflictsCount(
                 mergeChangesTree);

            bool hasDirectoryConflictsCategory = MergeChangesTreeParser.HasDirectoryConflictsCategory(
                mergeChangesTree);

            // Visibility is set before the early return, so a tree without a directory-conflicts
            // category hides both blocks even if an earlier update had shown them.
            mDirectoryConflictsTextBlock.IsVisible = hasDirectoryConflictsCategory;
            mPendingDirectoryConflictsTextBlock.IsVisible = hasDirectoryConflictsCategory;

            if (!hasDirectoryConflictsCategory)
                return;

            // The pending count comes first and the total second, so 2 unsolved of 5 shows 2/5.
            mPendingDirectoryConflictsTextBlock.Text = string.Format("{0}/{1}",
                pendingConflictsCount, conflictsCount);
            mPendingDirectoryConflictsTextBlock.Foreground = GetForegroundBrush(pendingConflictsCount);

            mDirectoryConflictsTextBlock.Text = MergeViewTexts.GetDirectoryConflictsUnsolvedCaption(
                conflictsCount);
        }

        /// <summary>
        /// File conflicts are always shown, unlike directory conflicts. The unsolved file count
        /// also takes solvedFileConflicts into account, and the caption text depends on
        /// isIncomingMerge.
        /// </summary>
        void SetFileConflictsData(
            MergeChangesTree mergeChangesTree,
            MergeSolvedFileConflicts solvedFileConflicts,
            bool isIncomingMerge)
        {
            int conflictsCount = MergeChangesTreeParser.GetFileConflictsCount(mergeChangesTree);
            int pendingConflictsCount = MergeChangesTreeParser.GetUnsolvedFileConflictsCount(
                mergeChangesTree, solvedFileConflicts);

            mPendingFileConflictsTextBlock.Text = string.Format("{0}/{1}",
                pendingConflictsCount, conflictsCount);
            mPendingFileConflictsTextBlock.Foreground = GetForegroundBrush(pendingConflictsCount);

            mFileConflictsTextBlock.Text =
                MergeViewTexts.GetFileConflictsCaption(conflictsCount, isIncomingMerge);
        }

        void SetChangesToApplyData(
            MergeChangesTree mergeChangesTree)
        {
            mChangesToApplyTextBlock.Text =
                MergeViewTexts.GetChangesToApplyCaption(
                    MergeChangesTreeParser.GetChangesToApplySummary(mergeChangesTree));
        }

        /// <summary>
        /// Any pending count above zero picks the MergeSummaryConflict brush, and zero picks
        /// MergeSummaryNoConflict; 3 pending gives the conflict brush, 0 gives the no-conflict
        /// brush.
        /// </summary>
        static IBrush GetForegroundBrush(int pendingConflicts)
        {
            return pendingConflicts > 0 ?
                AppUiFramework.Theme.ThemeBrushes.GetBrush(AppUiFramework.Theme.ThemeBrushes.Name.MergeSummaryConflict) :
                AppUiFramework.Theme.ThemeBrushes.GetBrush(AppUiFramework.Theme.ThemeBrushes.Name.MergeSummaryNoConflict);
        }

        /// <summary>
        /// Pending-count blocks carry a left margin and caption blocks do not. Each count is
        /// therefore set apart from the group before it, while sitting next to its own caption with
        /// only the panel's 5-unit spacing.
        /// </summary>
        void BuildComponents()
        {
            this.Orientation = Orientation.Horizontal;
            this.Spacing = 5d;

            this.Margin = new Avalonia.Thickness(0, 5);

            mLoadingTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingMergeSummary));
            mLoadingTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mLoadingTextBlock.Margin = ControlBuilder.Margin.DefaultLeft;
            mLoadingTextBlock.FontWeight = FontWeight.Bold;

            mPendingDirectoryConflictsTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mPendingDirectoryConflictsTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mPendingDirectoryConflictsTextBlock.FontWeight = FontWeight.Bold;
            mPendingDirectoryConflictsTextBlock.Margin = ControlBuilder.Margin.DefaultLeft;

            mDirectoryConflictsTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mDirectoryConflictsTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mDirectoryConflictsTextBlock.FontWeight = FontWeight.Bold;

            mPendingFileConflictsTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mPendingFileConflictsTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mPendingFileConflictsTextBlock.FontWeight = FontWeight.Bold;
            mPendingFileConflictsTextBlock.Margin = ControlBuilder.Margin.DefaultLeft;

            mFileConflictsTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mFileConflictsTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mFileConflictsTextBlock.FontWeight = FontWeight.Bold;

            mChangesToApplyTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mChangesToApplyTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mChangesToApplyTextBlock.Margin = ControlBuilder.Margin.DefaultLeft;

            this.Children.Add(mLoadingTextBlock);
            this.Children.Add(mPendingDirectoryConflictsTextBlock);
            this.Children.Add(mDirectoryConflictsTextBlock);
            this.Children.Add(mPendingFileConflictsTextBlock);
            this.Children.Add(mFileConflictsTextBlock);
            this.Children.Add(mChangesToApplyTextBlock);
        }

        TextBlock mLoadingTextBlock;
        TextBlock mPendingDirectoryConflictsTextBlock;
        TextBlock mDirectoryConflictsTextBlock;
        TextBlock mPendingFileConflictsTextBlock;
        TextBlock mFileConflictsTextBlock;
        TextBlock mChangesToApplyTextBlock;
    }
}
