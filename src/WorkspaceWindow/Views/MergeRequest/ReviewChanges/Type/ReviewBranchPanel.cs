/*
 * A bordered container that holds two review modes for a branch, changeset by changeset and the
 * entire branch, and shows one of them at a time in a single content Panel. Both mode panels are
 * created once, up front, and kept alive. Switching modes removes one from the content panel and
 * adds the other, so each keeps its state while hidden. The panel starts in changeset-by-changeset
 * mode. Refresh updates both modes whichever is showing, and Dispose disposes both. Only the
 * changeset mode receives the progress controls and the before-show-diffs hook.
 */
using System;

using Avalonia.Controls;

using AppUiFramework.Theme;

using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;
using PlasticGui;
using static PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Navigate;
using PlasticGui.WorkspaceWindow.Diff.Type;
using Diffs = PlasticGui.Diff;
using ReviewChangesetByChangesetPanel = PlasticAvalonia.WorkspaceWindow.Views.Diff.Type.ReviewChangesetByChangesetPanel;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Type
{
    internal class ReviewBranchPanel : Border
    {
        /// <summary>
        /// Exposes the mode panels even while they are hidden, so callers can work with either one.
        /// </summary>
        internal ReviewChangesetByChangesetPanel ReviewChangesetByChangesetModePanel
        { 
            get { return mReviewChangesetByChangesetModePanel; }
        }

        internal ReviewEntireBranchPanel ReviewEntireBranchModePanel
        { 
            get { return mReviewEntireBranchModePanel; }
        }

        internal ReviewBranchPanel(
            Codice.CM.Common.RepositorySpec repSpec,
            Codice.CM.Common.BranchInfo reviewedBranch,
            IProgressControls progressControls,
            IBeforeShowDiffs beforeShowDiffs,
            IShowDiffs showDiffs,
            Diffs.IGetDifferences getDifferences,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow)
        {
            // The fields are readonly, so BuildComponents hands the controls back through out
            // parameters for the constructor to assign.
            BuildComponents(
                repSpec,
                reviewedBranch,
                progressControls,
                beforeShowDiffs,
                showDiffs,
                getDifferences,
                launchDiffs,
                workspaceWindow,
                out mContentPanel,
                out mReviewChangesetByChangesetModePanel,
                out mReviewEntireBranchModePanel);

            // The default mode. This call is also what first puts a mode panel into the content
            // panel.
            ShowChangesetByChangesetView();
        }

        internal void Dispose()
        {
            mReviewChangesetByChangesetModePanel.Dispose();
            mReviewEntireBranchModePanel.Dispose();
        }

        /// <summary>
        /// Both modes are refreshed, including the hidden one. The entire-branch panel also
        /// receives the flag that says whether its mode is selected, along with the before and
        /// after callbacks for the branch diff calculation.
        /// </summary>
        internal void Refresh(
            Diffs.DiffViewEntryDescriptor selectedItem,
            bool isEntireBranchModeSelected,
            Action beforeCalculateBranchDiffs,
            Action afterCalculateBranchDiffs)
        {
            mReviewChangesetByChangesetModePanel.Refresh();

            mReviewEntireBranchModePanel.Refresh(
                selectedItem,
                isEntireBranchModeSelected,
                beforeCalculateBranchDiffs,
                afterCalculateBranchDiffs);
        }

        internal void SetMetadata(Diffs.DiffViewObjectMetadata metadata)
        {
            // Only branch metadata reaches the entire-branch panel; metadata for any other object
            // is ignored.
            if (metadata.RepObject is Codice.CM.Common.BranchInfo)
                mReviewEntireBranchModePanel.SetMetadata(metadata);
        }

        internal void ShowChangesetByChangesetView()
        {
            // Clears the previous selection on every switch to this mode, even when the panel is
            // already showing.
            mReviewChangesetByChangesetModePanel.CleanPreviousSelection();

            // Removing a control that is not a child has no effect, so this is harmless when the
            // entire-branch panel is not showing.
            mContentPanel.Children.Remove(mReviewEntireBranchModePanel);

            // This check stops the same panel being added twice when the mode is already showing.
            if (mContentPanel.Children.Contains(mReviewChangesetByChangesetModePanel))
                return;

            mContentPanel.Children.Add(mReviewChangesetByChangesetModePanel);
        }

        internal void ShowEntireBranchView()
        {
            // Mirrors ShowChangesetByChangesetView but does not clear any selection.
            mContentPanel.Children.Remove(mReviewChangesetByChangesetModePanel);

            if (mContentPanel.Children.Contains(mReviewEntireBranchModePanel))
                return;

            mContentPanel.Children.Add(mReviewEntireBranchModePanel);
        }

        void BuildComponents(
            Codice.CM.Common.RepositorySpec repSpec,
            Codice.CM.Common.BranchInfo reviewedBranch,
            IProgressControls progressControls,
            IBeforeShowDiffs beforeShowDiffs,
            IShowDiffs showDiffs,
            Diffs.IGetDifferences getDifferences,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow,
            out Panel contentPanel,
            out ReviewChangesetByChangesetPanel reviewChangesetByChangesetPanel,
            out ReviewEntireBranchPanel reviewEntireBranchPanel)
        {
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.BranchView_BorderSelectedNode);

            // A plain Panel overlays its children. Only one mode panel is ever a child here, so
            // only one is visible.
            contentPanel = new Panel();

            reviewChangesetByChangesetPanel =
                new ReviewChangesetByChangesetPanel(
                    repSpec,
                    reviewedBranch,
                    progressControls,
                    beforeShowDiffs,
                    showDiffs,
                    getDifferences,
                    launchDiffs,
                    workspaceWindow);

            reviewEntireBranchPanel =
                new ReviewEntireBranchPanel(
                    repSpec,
                    reviewedBranch,
                    showDiffs,
                    getDifferences,
                    launchDiffs,
                    workspaceWindow);

            // Neither mode panel is added here; the caller decides which one to show.
            Child = contentPanel;
        }

        readonly Panel mContentPanel;
        readonly ReviewChangesetByChangesetPanel mReviewChangesetByChangesetModePanel;
        readonly ReviewEntireBranchPanel mReviewEntireBranchModePanel;
    }
}
